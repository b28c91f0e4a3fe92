/*
 * Runs one client session against the application server: it sets the endpoint, logs in, appends
 * two rows to the Empleados provider, reads all of that provider's rows back and prints the
 * server's date, returning exit code 1 if the login is refused.
 */
using System;
using KNmTraopBD;


namespace Example
{
    /// <summary>
    /// Does the COM client's part: dotnet run --project example -- &lt;host:port&gt; &lt;service&gt; &lt;user&gt; &lt;password&gt;
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (KNmTraop server = new KNmTraop())
            {
                server.Set_Appserver(args[0], args[1]);
                // args[2] and args[3] are the user and the password; a nonzero result means the
                // login was refused, and error holds the reason.
                int login = server.ProgramLogin(new object[] { args[2], args[3] }, out object dataOut, out string error);
                Console.WriteLine("ProgramLogin: " + login + " " + error);
                if (login != 0)
                {
                    return 1;
                }

                object ownerData = null;
                object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
                server.AS_ApplyUpdates("Empleados", delta, 0, out int errorCount, ref ownerData);

                object parameters = DBNull.Value;
                // Count -1 asks for every row, and the cast expects the result to be an array of
                // row arrays.
                object[] rows = (object[])server.AS_GetRecords("Empleados", -1, out int recsOut, 0, null, ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + recsOut + " rows");
                foreach (object[] row in rows)
                {
                    Console.WriteLine("  " + string.Join(", ", row));
                }

                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            }
            return 0;
        }
    }
}
