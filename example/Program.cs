// Plays a COM client of KNmRcNSwBD.KNmRcNSw. There is no COM here, so it creates the class directly.
// dotnet run --project example -- HOST:PORT SERVICE USER PASSWORD
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmRcNSwBD;

// Returns 2 when the argument count is wrong, 1 on a refused login or a COMException, and 0 once
// every call below has run.
if (args.Length != 4)
{
    Console.WriteLine("Uso: dotnet run --project example -- HOST:PUERTO SERVICIO USUARIO CLAVE");
    return 2;
}

var com = new KNmRcNSw();
try
{
    // Every later call goes to the service named by these two arguments, so this must come first.
    com.Set_Appserver(args[0], args[1]);
    // ProgramLogin gives 1 and the failure's text for a refused login or an unreachable server.
    int login = com.ProgramLogin(new object[] { args[2], args[3] }, out object user, out string error);
    if (login != 0)
    {
        Console.WriteLine("ProgramLogin: " + login + " " + error);
        return 1;
    }
    Print("ProgramLogin", user);

    object owner = "ejemplo";
    object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
    Print("AS_ApplyUpdates", com.AS_ApplyUpdates("clientes", delta, 0, out int errors, ref owner));
    Print("  ErrorCount", errors);
    Print("AS_GetProviderNames", com.AS_GetProviderNames());
    object parameters = DBNull.Value;
    Print("AS_GetRecords (todos)", com.AS_GetRecords("clientes", -1, out int recsOut, 0, null, ref parameters, ref owner));
    Print("  RecsOut", recsOut);
    parameters = 2;
    Print("AS_GetRecords (Params = 2)", com.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref owner));
    Print("  RecsOut", recsOut);
    Print("AS_RowRequest (Ana)", com.AS_RowRequest("clientes", "Ana", 0, ref owner));
    Print("AS_GetParams", com.AS_GetParams("clientes", ref owner));
    parameters = new object[] { "Ana" };
    com.AS_Execute("clientes", "", ref parameters, ref owner);
    Print("AS_Execute (Ana), Params", parameters);
    Print("AS_DataRequest", com.AS_DataRequest("clientes", new object[] { "consulta", 7 }));
    Print("Generic", com.Generic(new object[] { "a", "b" }, out object dataOut));
    Print("  pDataOUT", dataOut);
    Print("BuscarFechaServidor", com.BuscarFechaServidor());
    com.ActualizarSalidas("NOM01");
    Console.WriteLine("ActualizarSalidas: hecho");
    com.BuscarPathProgramaArreglo(new object[] { "NOM01", "CON02" }, "/e", "U", args[2], out object paths);
    Print("BuscarPathProgramaArreglo", paths);
    Print("GenerarRMT", com.GenerarRMT(new object[] { "a", "b", "c" }));
    com.AsignaEmpresa(new object[] { "001" });
    Console.WriteLine("AsignaEmpresa: hecho");
    Print("EjecutarSQL", com.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
    Print("  pDataOUT", dataOut);
    // Later calls on a disposed object raise a COMException, so this comes after the last call.
    com.Dispose();
    return 0;
}
catch (COMException ex)
{
    Console.WriteLine("COMException: " + ex.Message);
    return 1;
}

static void Print(string name, object value)
{
    Console.WriteLine(name + ": " + Show(value));
}

static string Show(object value)
{
    // Nested arrays print recursively, for example { { 1, x } }, and DBNull and null are spelled
    // out so that an empty reply can be told from a missing one.
    if (value is object[] items)
        return "{ " + string.Join(", ", items.Select(Show)) + " }";
    return value is DBNull ? "DBNull" : value?.ToString() ?? "null";
}
