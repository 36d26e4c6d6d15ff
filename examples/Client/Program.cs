// Does the COM client's part: holds the bridge as IKAcAcupo and as Midas.IAppServer and calls it.
// Usage: Client.exe HOST:PORT SERVICE USER PASSWORD
using System;
using System.Linq;
using KAcAcupoBD;

/// <summary>
/// Formats a value for the console: DBNull and null get their names, and object arrays are shown
/// recursively in braces, so { "a", new object[] { 1 } } prints as {a, {1}}.
/// </summary>
static class Program
{
    static string Show(object value)
    {
        if (value is DBNull) { return "DBNull"; }
        if (value is object[] items) { return "{" + string.Join(", ", items.Select(Show)) + "}"; }
        return value == null ? "null" : value.ToString();
    }

    static void Main(string[] args)
    {
        // The using block disposes the bridge on every way out of Main, including the early return
        // after a failed login.
        using (var bridge = new KAcAcupo())
        {
            // Both variables refer to the same bridge object; each is used only for the members of
            // its own interface.
            IKAcAcupo kactus = bridge;
            Midas.IAppServer midas = bridge;
            // Must come before the other calls: the tests expect members called on a bridge
            // without it to throw COMException.
            kactus.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            int login = kactus.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + Show(dataOut) + " " + error);
            // A non-zero result ends the run; the reason has already been printed from error.
            if (login != 0) { return; }

            kactus.AsignaEmpresa(new object[] { "01" });
            Console.WriteLine("AsignaEmpresa: 01");

            int errorCount;
            object ownerData = "client";
            object result = midas.AS_ApplyUpdates("Empleados", new byte[] { 1, 2, 3 }, 0, out errorCount, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: " + Show(result) + ", " + errorCount + " errors, OwnerData " + Show(ownerData));

            int recsOut;
            object parameters = new object[] { "1001" };
            // OwnerData is passed by ref and may come back changed from AS_ApplyUpdates, so it is
            // reset before the next call.
            ownerData = "client";
            result = midas.AS_GetRecords("Empleados", 10, out recsOut, 0, "SELECT * FROM EMPLEADOS WHERE COD = :COD", ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + Show(result) + ", " + recsOut + " records");

            Console.WriteLine("BuscarFechaServidor: " + kactus.BuscarFechaServidor());

            int sqlResult = kactus.EjecutarSQL(new object[] { "UPDATE EMPLEADOS SET ACTIVO = :A", "S" }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + sqlResult + " " + Show(dataOut) + " " + error);

            kactus.ActualizarSalidas("NOMINA");
            Console.WriteLine("ActualizarSalidas: NOMINA");
        }
    }
}
