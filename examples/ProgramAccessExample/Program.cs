/*
 * Runs one session against the application server: it points the client at a host and port, logs
 * in, makes sure a CLIENTES table exists, and inserts two rows through the MIDAS-style IAppServer
 * interface. It then lists the providers, prints every row and prints the server date. Both
 * interfaces are the same ProgramAccessClient object, so every call goes through its one
 * connection and login.
 */
using System;
using ProgramAccess;

namespace ProgramAccessExample
{
    // Does the part of the Delphi host, which creates ProgramAccess through COM by its ProgId.
    public static class Program
    {
        /// <summary>
        /// args must hold host, port, user and password in that order.
        /// </summary>
        public static void Main(string[] args)
        {
            using (ProgramAccessClient client = new ProgramAccessClient())
            {
                IProgramAccess access = client;
                Midas.IAppServer appServer = client;
                object dataOut;
                string error;

                access.Set_Appserver(args[0], args[1]);
                // A return of 1 means the login was refused, and error holds the reason.
                if (access.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
                {
                    Console.WriteLine(error);
                    return;
                }
                // IF NOT EXISTS lets the example run again against the same server without the
                // create failing.
                access.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS CLIENTES(CODIGO, NOMBRE)" }, out dataOut, out error);

                int errorCount;
                object ownerData = null;
                appServer.AS_ApplyUpdates("CLIENTES", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, -1, out errorCount, ref ownerData);
                Console.WriteLine("Providers: " + appServer.AS_GetProviderNames());

                int recsOut;
                object parameters = DBNull.Value;
                // An empty CommandText reads the whole provider, and Count -1 takes every row;
                // each record is an object[] of column values.
                foreach (object[] row in (object[])appServer.AS_GetRecords("CLIENTES", -1, out recsOut, 0, "", ref parameters, ref ownerData))
                {
                    Console.WriteLine(string.Join(" ", row));
                }
                Console.WriteLine("Server date: " + access.BuscarFechaServidor());
            }
        }
    }
}
