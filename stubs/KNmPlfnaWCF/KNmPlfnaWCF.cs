// Stand-in for the application server behind IKNmPlfnaWCF, which can't be had here. It is not
// that server: a plain WCF host (net.tcp on localhost) over one in-memory SQLite database that
// lives as long as the process, so that KNmPlfna's calls run. Rows travel as text: one line a
// row, values separated by tabs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPlfnaBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmPlfnaWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmPlfnaWCF : IKNmPlfnaWCF
    {
        /// <summary>
        /// One database for every session. SALIDAS and PROGRAMAS are made empty at start.
        /// </summary>
        private static readonly SqliteConnection Conexion = AbrirBaseDatos();
        private string g_Usuario = "";
        private string g_Empresa = "";

        #region Host

        /// <summary>
        /// Opens the host at net.tcp://localhost:PORT/KNmPlfnaWCF, one service instance a session.
        /// </summary>
        public static ServiceHost Hospedar(int iPuerto)
        {
            ServiceHost Host = new ServiceHost(typeof(KNmPlfnaWCF));
            Host.AddServiceEndpoint(typeof(IKNmPlfnaWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + iPuerto + "/KNmPlfnaWCF");
            Host.Open();
            return Host;
        }

        public static void Main(string[] args)
        {
            int iPuerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            Hospedar(iPuerto);
            Console.WriteLine("KNmPlfnaWCF listening on net.tcp://localhost:" + iPuerto + "/KNmPlfnaWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        #endregion

        #region Base de datos

        private static SqliteConnection AbrirBaseDatos()
        {
            SqliteConnection Con = new SqliteConnection("Data Source=:memory:");
            Con.Open();
            using (SqliteCommand Cmd = new SqliteCommand("CREATE TABLE SALIDAS (usuario TEXT, codprog TEXT, hora TEXT); CREATE TABLE PROGRAMAS (codigo TEXT, ruta TEXT)", Con))
                Cmd.ExecuteNonQuery();
            return Con;
        }

        /// <summary>
        /// Runs pStSQL with the values bound as its parameters, in order, and gives back every row
        /// read, NULL as null.
        /// </summary>
        private static List<object[]> Consultar(string pStSQL, IEnumerable<object> pValores)
        {
            List<object[]> Filas = new List<object[]>();
            lock (Conexion)
            {
                using (SqliteCommand Cmd = new SqliteCommand(pStSQL, Conexion))
                {
                    foreach (object Valor in pValores)
                        Cmd.Parameters.Add(new SqliteParameter { Value = Valor });

                    using (SqliteDataReader Lector = Cmd.ExecuteReader())
                    {
                        while (Lector.Read())
                        {
                            object[] Fila = new object[Lector.FieldCount];
                            for (int i = 0; i < Fila.Length; i++)
                                Fila[i] = Lector.IsDBNull(i) ? null : Lector.GetValue(i);
                            Filas.Add(Fila);
                        }
                    }
                }
            }
            return Filas;
        }

        /// <summary>
        /// A provider is the table of its name, quoted as an identifier.
        /// </summary>
        private static string Tabla(string ProviderName)
        {
            return "\"" + ProviderName.Replace("\"", "\"\"") + "\"";
        }

        private static List<string> Columnas(string ProviderName)
        {
            return Consultar("PRAGMA table_info(" + Tabla(ProviderName) + ")", new object[0]).Select(c => (string)c[1]).ToList();
        }

        private static string Texto(IEnumerable<object[]> Filas)
        {
            return string.Join("\n", Filas.Select(f => string.Join("\t", f)));
        }

        #endregion

        #region IKNmPlfnaWCF

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<string> Fallidas = new List<string>();
            foreach (string Linea in ((string)Delta).Split('\n'))
            {
                string[] Valores = Linea.Split('\t');
                try
                {
                    Consultar("INSERT INTO " + Tabla(ProviderName) + " VALUES (" + string.Join(", ", Valores.Select(v => "?")) + ")", Valores);
                }
                catch (SqliteException)
                {
                    Fallidas.Add(Linea);
                }
            }
            ErrorCount = Fallidas.Count;
            return Fallidas.Count == 0 ? null : string.Join("\n", Fallidas);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string stSQL = CommandText == "" ? "SELECT * FROM " + Tabla(ProviderName) : CommandText;
            List<object[]> Filas = Consultar(stSQL, Params ?? new object[0]);
            if (Count >= 0)
                Filas = Filas.Take(Count).ToList();
            RecsOut = Filas.Count;
            return Texto(Filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return string.Join("\t", Data);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Consultar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0]).Select(f => f[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join(",", Columnas(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string stSQL = "SELECT * FROM " + Tabla(ProviderName) + " WHERE \"" + Columnas(ProviderName)[0].Replace("\"", "\"\"") + "\" = ?";
            List<object[]> Filas = Consultar(stSQL, new object[] { Row });
            return Filas.Count == 0 ? null : Texto(Filas.Take(1));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Consultar(CommandText, Params == null ? new object[0] : new object[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string stUsuario = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string stClave = pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            pDataOUT = new object[0];
            pStError = "";
            if (stUsuario == "" || stClave == "")
            {
                pStError = stUsuario == "" ? "Falta el usuario" : "Falta la clave";
                return 1;
            }
            g_Usuario = stUsuario;
            pDataOUT = new object[] { stUsuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { g_Usuario, g_Empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Consultar("INSERT INTO SALIDAS VALUES (?, ?, ?)", new object[] { g_Usuario, pStCodProg, DateTime.Now.ToString("s") });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => Consultar("SELECT ruta FROM PROGRAMAS WHERE codigo = ?", new object[] { p }).Select(f => f[0]).FirstOrDefault()).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            g_Empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1)).SelectMany(f => f).ToArray();
                return 0;
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }

        #endregion
    }
}
