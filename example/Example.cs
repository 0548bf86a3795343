/*
 * Connects a KNmPlfna client to the application server named by the first two arguments and logs
 * in with the next two. On success it runs a short session: it creates and fills a table with
 * EjecutarSQL, reads the table back with AS_GetRecords and prints the server's clock. args must
 * hold at least four entries, and a failed login prints the error and exits with 1.
 */
using System;
using KNmPlfnaBD;

namespace Example
{
    /// <summary>
    /// Does the desktop client's part: mono Example.exe host port user password.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (KNmPlfna Servidor = new KNmPlfna())
            {
                Servidor.Set_Appserver(args[0], args[1]);

                object Salida;
                string stError;
                if (Servidor.ProgramLogin(new object[] { args[2], args[3] }, out Salida, out stError) != 0)
                {
                    Console.WriteLine("Login failed: " + stError);
                    return 1;
                }
                Console.WriteLine("Logged in as " + ((object[])Salida)[0]);

                Servidor.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS EJEMPLO (id INTEGER, nombre TEXT)" }, out Salida, out stError);
                Servidor.EjecutarSQL(new object[] { "INSERT INTO EJEMPLO VALUES (?, ?), (?, ?)", 1, "uno", 2, "dos" }, out Salida, out stError);
                // Only stError is checked here; an empty string means the statement ran.
                Console.WriteLine("EjecutarSQL: " + (stError == "" ? "2 rows added" : stError));

                int iFilas;
                object Params = DBNull.Value;
                object OwnerData = null;
                // A Count of -1 asks for every row of the table.
                Console.WriteLine("AS_GetRecords:\n" + Servidor.AS_GetRecords("EJEMPLO", -1, out iFilas, 0, "", ref Params, ref OwnerData));

                Console.WriteLine("BuscarFechaServidor: " + Servidor.BuscarFechaServidor().ToString("s"));
            }
            return 0;
        }
    }
}
