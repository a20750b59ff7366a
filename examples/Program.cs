// Plays the calling program: dotnet run --project examples -- HOST PORT USER PASSWORD SQL
using System;
using KNmPadesBD;

var kn = new KNmPades();
kn.Set_Appserver(args[0], args[1]);
// The user and password from args[2] and args[3] go in one array; only a returned code of 0 lets
// the date query and the SQL below run.
int codigo = kn.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error);
Console.WriteLine($"ProgramLogin: {codigo} {Texto(datos)} {error}");
if (codigo == 0)
{
    Console.WriteLine($"BuscarFechaServidor: {kn.BuscarFechaServidor()}");
    codigo = kn.EjecutarSQL(new object[] { args[4] }, out datos, out error);
    Console.WriteLine($"EjecutarSQL: {codigo} {Texto(datos)} {error}");
}
kn.Dispose();

// An object[] reply prints as its items joined by commas; anything else goes through
// Convert.ToString, so a null prints as an empty string.
static string Texto(object valor) => valor is object[] arreglo ? string.Join(", ", arreglo) : Convert.ToString(valor);
