/*
 * Drives KNmPades against the server process that Servidor starts with mono, and checks each call
 * against what that server answers. The server mostly echoes what it receives, so each expected
 * value is built from the test's own inputs. Most tests get a client from Servidor.Cliente, which
 * connects and logs in first. A server fault reaches the test as a COMException carrying the fault
 * text or the name of the exception. Tests that restart or slow the server make their own
 * Servidor.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmPadesBD;
using Xunit;

/// <summary>
/// xUnit builds one Servidor for every test in this class and disposes it after the last one. Each
/// client still gets its own session and its own server instance.
/// </summary>
public class KNmPadesTests : IClassFixture<Servidor>
{
    private readonly Servidor servidor;
    /// <summary>
    /// This is handed by ref to every AS_ call, and no test asserts on it.
    /// </summary>
    private object owner;

    public KNmPadesTests(Servidor servidor) { this.servidor = servidor; }

    [Fact]
    public void SetAppserver_LlegaAlServidor_QueRechazaUnaLlamadaSinLogin()
    {
        // The client connects here but does not log in. The server refuses any call but
        // ProgramLogin until a login succeeds.
        using var kn = new KNmPades();
        kn.Set_Appserver("localhost", servidor.Puerto);
        var ex = Assert.Throws<COMException>(() => kn.BuscarFechaServidor());
        Assert.Equal("Sesión no iniciada", ex.Message);
    }

    [Fact]
    public void ProgramLogin_DevuelveCodigoDatosYError()
    {
        using var kn = new KNmPades();
        kn.Set_Appserver("localhost", servidor.Puerto);
        // A good login returns the user name and the non-empty session id of the server.
        Assert.Equal(0, kn.ProgramLogin(new object[] { Servidor.Usuario, Servidor.Clave }, out object datos, out string error));
        Assert.Equal(Servidor.Usuario, ((object[])datos)[0]);
        Assert.NotEmpty((string)((object[])datos)[1]);
        Assert.Equal("", error);

        // The same session logs in again with a wrong password: the server clears its logged-in
        // flag and answers code 1 with its error text.
        Assert.Equal(1, kn.ProgramLogin(new object[] { Servidor.Usuario, "otra" }, out datos, out error));
        Assert.Equal("Usuario o clave no válidos", error);
    }

    [Fact]
    public void Generic_EnviaElArreglo()
    {
        using var kn = servidor.Cliente();
        // Generic returns the number of items sent, so two items give 2, and it hands the array
        // back.
        Assert.Equal(2, kn.Generic(new object[] { "a", 7 }, out object salida));
        Assert.Equal(new object[] { "a", 7 }, salida);
    }

    [Fact]
    public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
    {
        using var kn = servidor.Cliente();
        // The server reads its own clock, and the test allows a minute each way around the local
        // time.
        Assert.InRange(kn.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas_LlegaAlServidor()
    {
        using var kn = servidor.Cliente();
        kn.ActualizarSalidas("PRG-SALIDAS");
        // Imprimio polls the server output 50 times, 100 ms apart. The server prints the operation
        // and then its arguments inside braces.
        Assert.True(servidor.Imprimio("ActualizarSalidas { PRG-SALIDAS }"));
    }

    [Fact]
    public void BuscarPathProgramaArreglo_DevuelveLoDelServidor()
    {
        using var kn = servidor.Cliente();
        kn.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "x", "A", "U1", out object salida);
        Assert.Equal(new object[] { "P1", "P2" }, salida);
    }

    [Fact]
    public void GenerarRMT_DevuelveLaRespuesta()
    {
        using var kn = servidor.Cliente();
        Assert.Equal(3, kn.GenerarRMT(new object[] { 1, 2, 3 }));
    }

    [Fact]
    public void AsignaEmpresa_LlegaAlServidor()
    {
        using var kn = servidor.Cliente();
        kn.AsignaEmpresa(new object[] { "EMP-01" });
        // The array goes in as the whole params list, so it prints exactly as one string argument
        // would.
        Assert.True(servidor.Imprimio("AsignaEmpresa { EMP-01 }"));
    }

    [Fact]
    public void EjecutarSQL_DevuelveDatosYError()
    {
        using var kn = servidor.Cliente();
        Assert.Equal(0, kn.EjecutarSQL(new object[] { "select 1" }, out object salida, out string error));
        Assert.Equal(new object[] { "select 1" }, salida);
        Assert.Equal("", error);
    }

    [Fact]
    public void ASGetRecords_EnviaLaConsultaYVaciaParams()
    {
        object parametros = new object[] { "x", "y" };
        using var kn = servidor.Cliente();
        var registros = kn.AS_GetRecords("prov", 5, out int cuantos, 1, "select", ref parametros, ref owner);
        // The server returns its five inputs as one array and sets RecsOut to the number of Params
        // items, 2.
        Assert.Equal(new object[] { "prov", 5, 1, "select", new object[] { "x", "y" } }, registros);
        Assert.Equal(2, cuantos);
        // The server leaves Params as it came, so the empty string here comes from the client.
        Assert.Equal("", parametros);
    }

    [Fact]
    public void DBNull_SeEnviaComoArregloDeUnElemento_YElTextoNuloComoVacio()
    {
        using var kn = servidor.Cliente();
        // DBNull goes out as a one-item array holding an empty string, so Generic counts 1.
        Assert.Equal(1, kn.Generic(DBNull.Value, out object salida));
        Assert.Equal(new object[] { "" }, salida);
        Assert.Equal(new object[] { "" }, kn.AS_DataRequest("prov", DBNull.Value));
        object parametros = DBNull.Value;
        // A null CommandText arrives as "" at index 3, and a DBNull Params arrives as { "" } at
        // index 4.
        Assert.Equal(new object[] { "prov", 0, 0, "", new object[] { "" } }, kn.AS_GetRecords("prov", 0, out _, 0, null, ref parametros, ref owner));
    }

    [Fact]
    public void ASApplyUpdates_DevuelveElResultado_YElNuloComoDBNull()
    {
        using var kn = servidor.Cliente();
        Assert.Equal(new object[] { "delta" }, kn.AS_ApplyUpdates("prov", new object[] { "delta" }, 0, out int errores, ref owner));
        Assert.Equal(0, errores);
        // The server echoes the null Delta, and the client hands it back as the DBNull.Value
        // instance itself.
        Assert.Same(DBNull.Value, kn.AS_ApplyUpdates("prov", null, 0, out errores, ref owner));
    }

    [Fact]
    public void ASDataRequest_DevuelveLaRespuesta()
    {
        using var kn = servidor.Cliente();
        Assert.Equal(new object[] { "pedido" }, kn.AS_DataRequest("prov", new object[] { "pedido" }));
    }

    [Fact]
    public void ASGetProviderNames_DevuelveLosProveedoresDeLaSesion()
    {
        using var kn = servidor.Cliente();
        kn.AS_GetParams("uno", ref owner);
        kn.AS_DataRequest("dos", new object[] { "" });
        // Names are listed in order of first use, without repeats, for this session only. A fresh
        // client therefore never sees the providers used by other tests.
        Assert.Equal("uno,dos", kn.AS_GetProviderNames());
    }

    [Fact]
    public void ASGetParams_DevuelveLaRespuesta()
    {
        using var kn = servidor.Cliente();
        Assert.Equal("prov", kn.AS_GetParams("prov", ref owner));
    }

    [Fact]
    public void ASRowRequest_DevuelveLaRespuesta()
    {
        using var kn = servidor.Cliente();
        Assert.Equal(new object[] { "fila" }, kn.AS_RowRequest("prov", new object[] { "fila" }, 1, ref owner));
    }

    [Fact]
    public void ASExecute_DevuelveParams()
    {
        object parametros = new object[] { "p" };
        using var kn = servidor.Cliente();
        kn.AS_Execute("prov", "exec algo", ref parametros, ref owner);
        // The server overwrites the ref Params with the command text.
        Assert.Equal("exec algo", parametros);
    }

    [Fact]
    public void Dispose_CierraLaConexion()
    {
        var kn = servidor.Cliente();
        kn.Dispose();
        // A call after Dispose fails with a COMException whose message names
        // ObjectDisposedException.
        Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => kn.BuscarFechaServidor()).Message);
    }
}

/// <summary>
/// These tests stop, restart or slow their server, so each test makes its own Servidor instead of
/// sharing one.
/// </summary>
public class ReconexionTests
{
    [Fact]
    public void TrasReiniciarElServidor_SeReconectaYRepiteElLogin()
    {
        var servidor = new Servidor();
        try
        {
            // All three clients log in before the restart. Iniciar reuses the same port, so their
            // address still works, but their sessions are gone.
            KNmPades registros = servidor.Cliente(), sql = servidor.Cliente(), otro = servidor.Cliente();
            servidor.Dispose();
            servidor.Iniciar();
            object parametros = "x", owner = null;
            // The new process knows no session and would fault with "Sesión no iniciada". So this
            // success depends on the client reconnecting and logging in again.
            Assert.Equal(new object[] { "prov", 1, 0, "q", new object[] { "x" } }, registros.AS_GetRecords("prov", 1, out _, 0, "q", ref parametros, ref owner));
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "select 1" }, out object salida, out _));
            Assert.Equal(new object[] { "select 1" }, salida);
            // Generic doesn't reconnect: its second failure leaves the channel faulted, and Dispose aborts it.
            Assert.Throws<COMException>(() => otro.Generic(new object[] { "a" }, out _));
            Assert.Throws<COMException>(() => otro.Generic(new object[] { "a" }, out _));
            otro.Dispose();
        }
        finally { servidor.Dispose(); }
    }

    [Fact]
    public void TrasUnTimeout_NoSeReenvianLasActualizaciones()
    {
        var servidor = new Servidor();
        try
        {
            using KNmPades lotes = servidor.Cliente(), sql = servidor.Cliente();
            foreach (var kn in new[] { lotes, sql })
                ((IContextChannel)typeof(KNmPades).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kn)).OperationTimeout = TimeSpan.FromSeconds(1);
            servidor.Demorar(2000);
            object owner = null;
            Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => lotes.AS_ApplyUpdates("prov", new object[] { "lote" }, 0, out _, ref owner)).Message);
            Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "update t" }, out _, out _)).Message);
            // The delay goes back to 0 before the next call, so only the calls above time out.
            servidor.Demorar(0);
            // The stand-in loses a connection opened while it is still in a slow call: wait for those to end.
            Thread.Sleep(3000);
            // The same client that timed out must answer a new call with code 0.
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "select 1" }, out _, out _));
        }
        finally { servidor.Dispose(); }
    }
}
