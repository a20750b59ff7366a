using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using KNmPadesBD;
using Xunit;

/// <summary>
/// Starts the app server stand-in with mono on a free port of localhost, and ends it.
/// </summary>
public sealed class Servidor : IDisposable
{
    public const string Usuario = "prueba", Clave = "clave-prueba";
    public readonly string Puerto;
    private readonly List<string> lineas = new List<string>();
    private Process proceso;

    public Servidor()
    {
        var libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
        libre.Stop();
        Iniciar();
    }

    public void Iniciar()
    {
        var exe = typeof(Servidor).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "Servidor").Value;
        proceso = new Process { StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" {Puerto} {Usuario} {Clave}") { RedirectStandardInput = true, RedirectStandardOutput = true } };
        var listo = new TaskCompletionSource();
        proceso.OutputDataReceived += (s, e) => { if (e.Data == null) return; lock (lineas) lineas.Add(e.Data); listo.TrySetResult(); };
        proceso.Start();
        proceso.BeginOutputReadLine();
        Assert.True(listo.Task.Wait(30000), "the stand-in did not start");
    }

    /// <summary>
    /// A client as the calling program makes it: Set_Appserver, then a login that succeeds.
    /// </summary>
    public KNmPades Cliente()
    {
        var kn = new KNmPades();
        kn.Set_Appserver("localhost", Puerto);
        Assert.Equal(0, kn.ProgramLogin(new object[] { Usuario, Clave }, out _, out _));
        return kn;
    }

    /// <summary>
    /// Whether the stand-in printed this line, waiting a little for its output to arrive.
    /// </summary>
    public bool Imprimio(string linea)
    {
        for (int i = 0; i < 50; i++, Thread.Sleep(100))
            lock (lineas)
                if (lineas.Contains(linea)) return true;
        return false;
    }

    /// <summary>
    /// Makes each later reply of the stand-in wait this many milliseconds.
    /// </summary>
    public void Demorar(int milisegundos)
    {
        proceso.StandardInput.WriteLine(milisegundos);
        Assert.True(Imprimio("Demora " + milisegundos));
    }

    public void Dispose()
    {
        proceso.StandardInput.Close();
        proceso.WaitForExit();
    }
}
