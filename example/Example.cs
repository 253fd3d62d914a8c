// The client program's part: Example.exe HOST PORT USER
using System;
using System.Text;
using KNmCarmgBD;

class Example
{
    static void Main(string[] args)
    {
        KNmCarmg server = new KNmCarmg();
        server.Set_Appserver(args[0], args[1]);

        object dataOut;
        string error;
        // The third argument goes in as the only element of the login data; the code, the output
        // array and the error text are printed unchecked.
        int login = server.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + login + " " + string.Join(", ", (object[])dataOut) + " " + error);

        int errorCount, recsOut;
        object ownerData = null, parameters = DBNull.Value;
        server.AS_ApplyUpdates("Empleados", Encoding.UTF8.GetBytes("Ana;Luis;"), -1, out errorCount, ref ownerData);
        // A count of -1 asks for every stored packet, which comes back as one byte array; recsOut
        // says how many packets it holds.
        object records = server.AS_GetRecords("Empleados", -1, out recsOut, 0, null, ref parameters, ref ownerData);
        Console.WriteLine("AS_GetRecords: " + recsOut + " packets: " + Encoding.UTF8.GetString((byte[])records));

        Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
        server.Dispose();
    }
}
