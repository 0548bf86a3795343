using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmPlfnaBD.Tests
{
    /// <summary>
    /// Hosts the stand-in application server in-process for the tests of one class.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        /// <summary>
        /// Kept as a string because Set_Appserver takes the port as text; it is parsed only for
        /// Hospedar.
        /// </summary>
        public const string Puerto = "8621";
        public readonly ServiceHost Host = KNmPlfnaWCF.KNmPlfnaWCF.Hospedar(int.Parse(Puerto));

        public void Dispose()
        {
            // Abort tears the host down at once instead of waiting for open client sessions to
            // close.
            Host.Abort();
        }
    }

    public class KNmPlfnaTests : IClassFixture<ServidorFixture>
    {
        #region Ayudas

        private static KNmPlfna Conectar(string stPuerto = ServidorFixture.Puerto, string stUsuario = "ana")
        {
            KNmPlfna Servidor = new KNmPlfna();
            Servidor.Set_Appserver("localhost", stPuerto);
            object Salida;
            string stError;
            Assert.Equal(0, Servidor.ProgramLogin(new object[] { stUsuario, "clave" }, out Salida, out stError));
            return Servidor;
        }

        private static object[] SQL(KNmPlfna Servidor, params object[] Datos)
        {
            object Salida;
            string stError;
            Assert.Equal(0, Servidor.EjecutarSQL(Datos, out Salida, out stError));
            return (object[])Salida;
        }

        /// <summary>
        /// Reads provider LIBROS with Count -1, so no row limit applies.
        /// </summary>
        private static object GetRecords(KNmPlfna Servidor, string stSQL, ref object Params)
        {
            int iFilas;
            object OwnerData = null;
            return Servidor.AS_GetRecords("LIBROS", -1, out iFilas, 0, stSQL, ref Params, ref OwnerData);
        }

        #endregion

        #region Conexión y sesión

        [Fact]
        public void Set_Appserver_ConnectsAndCallsBeforeItFailAsCOMException()
        {
            using (KNmPlfna Servidor = new KNmPlfna())
            {
                // Before Set_Appserver there is no channel, and the call is expected to fail as a
                // COMException.
                Assert.Throws<COMException>(() => Servidor.GenerarRMT(new object[] { 1 }));

                Servidor.Set_Appserver("localhost", ServidorFixture.Puerto);
                Assert.Equal(3, Servidor.GenerarRMT(new object[] { 1, 2, 3 }));
            }
        }

        [Fact]
        public void ProgramLogin_ReturnsTheUserOrOneWithTheError()
        {
            using (KNmPlfna Servidor = new KNmPlfna())
            {
                Servidor.Set_Appserver("localhost", ServidorFixture.Puerto);
                object Salida;
                string stError;

                Assert.Equal(0, Servidor.ProgramLogin(new object[] { "ana", "clave" }, out Salida, out stError));
                Assert.Equal(new object[] { "ana" }, Salida);

                Assert.Equal(1, Servidor.ProgramLogin(new object[] { "ana", "" }, out Salida, out stError));
                Assert.Equal("Falta la clave", stError);
            }
        }

        [Fact]
        public void AsignaEmpresa_IsKeptBySession_AndGenericSendsDBNullAsEmptyString()
        {
            using (KNmPlfna Servidor = Conectar())
            {
                Servidor.AsignaEmpresa(new object[] { "EMP01" });
                object Salida;

                Assert.Equal(1, Servidor.Generic(DBNull.Value, out Salida));
                Assert.Equal(new object[] { "ana", "EMP01", "" }, Salida);
                Assert.Equal(2, Servidor.Generic(new object[] { "a", 7 }, out Salida));
                Assert.Equal(new object[] { "ana", "EMP01", "a", 7 }, Salida);
            }
        }

        #endregion

        #region Métodos IAppServer

        [Fact]
        public void AS_GetRecords_WrapsDBNullAndScalarParams_AndClearsThem()
        {
            using (KNmPlfna Servidor = Conectar())
            {
                SQL(Servidor, "CREATE TABLE IF NOT EXISTS LIBROS (id INTEGER, titulo TEXT)");
                // Empties the table so that the two rows inserted next are the only ones, as the
                // exact text compared below needs.
                SQL(Servidor, "DELETE FROM LIBROS");
                SQL(Servidor, "INSERT INTO LIBROS VALUES (?, ?), (?, ?)", 1, "uno", 2, "dos");

                object Params = DBNull.Value;
                // Rows come back as text, with fields joined by tabs and rows by newlines:
                // 1\tuno\n2\tdos.
                Assert.Equal("1\tuno\n2\tdos", GetRecords(Servidor, null, ref Params));
                // After the call Params is expected to be the empty string, both here and after a
                // scalar.
                Assert.Equal("", Params);

                Params = 2;
                // The scalar 2 is bound to the single ? mark, so only row 2 matches.
                Assert.Equal("2\tdos", GetRecords(Servidor, "SELECT * FROM LIBROS WHERE id = ?", ref Params));
                Assert.Equal("", Params);
            }
        }

        [Fact]
        public void AS_GetProviderNames_ListsTheTables()
        {
            using (KNmPlfna Servidor = Conectar())
            {
                Assert.Contains("SALIDAS", ((string)Servidor.AS_GetProviderNames()).Split(','));
            }
        }

        [Fact]
        public void AS_GetParams_GivesTheColumns()
        {
            using (KNmPlfna Servidor = Conectar())
            {
                object OwnerData = null;
                Assert.Equal("codigo,ruta", Servidor.AS_GetParams("PROGRAMAS", ref OwnerData));
            }
        }

        [Fact]
        public void AS_RowRequest_GivesTheRowOfThatKey()
        {
            using (KNmPlfna Servidor = Conectar())
            {
                SQL(Servidor, "CREATE TABLE PAISES (codigo TEXT, nombre TEXT)");
                SQL(Servidor, "INSERT INTO PAISES VALUES ('CO', 'Colombia'), ('PE', 'Peru')");
                object OwnerData = null;
                // The key is compared with the first column, codigo, and only the first matching
                // row is returned.
                Assert.Equal("PE\tPeru", Servidor.AS_RowRequest("PAISES", "PE", 0, ref OwnerData));
            }
        }

        [Fact]
        public void AS_ApplyUpdates_GivesDBNullForANullResult()
        {
            using (KNmPlfna Servidor = Conectar())
            {
                SQL(Servidor, "CREATE TABLE AUTORES (id INTEGER, nombre TEXT)");
                int iErrores;
                object OwnerData = null;

                Assert.Equal(DBNull.Value, Servidor.AS_ApplyUpdates("AUTORES", "1\tBorges\n2\tRulfo", 0, out iErrores, ref OwnerData));
                Assert.Equal(0, iErrores);
                Assert.Equal(new object[] { 2L }, SQL(Servidor, "SELECT COUNT(*) FROM AUTORES"));

                // "3" gives one value for a two-column table, so that insert fails. The failed
                // line is returned and the error count is 1.
                Assert.Equal("3", Servidor.AS_ApplyUpdates("AUTORES", "3", 0, out iErrores, ref OwnerData));
                Assert.Equal(1, iErrores);
            }
        }

        [Fact]
        public void AS_DataRequest_SendsDBNullAsEmptyString_AndCastsAnythingElseOutsideTheTry()
        {
            using (KNmPlfna Servidor = Conectar())
            {
                Assert.Equal("a\tb", Servidor.AS_DataRequest("X", new object[] { "a", "b" }));
                Assert.Equal("", Servidor.AS_DataRequest("X", DBNull.Value));
                // A plain string is expected to surface as InvalidCastException, not as a
                // COMException.
                Assert.Throws<InvalidCastException>(() => Servidor.AS_DataRequest("X", "a"));
            }
        }

        [Fact]
        public void AS_Execute_RunsTheCommand_AndAServerErrorComesBackWithItsMessage()
        {
            using (KNmPlfna Servidor = Conectar())
            {
                SQL(Servidor, "CREATE TABLE NOTAS (texto TEXT)");
                object Params = "hola";
                object OwnerData = null;

                Servidor.AS_Execute("NOTAS", "INSERT INTO NOTAS VALUES (?)", ref Params, ref OwnerData);
                Assert.Equal(new object[] { "hola" }, SQL(Servidor, "SELECT texto FROM NOTAS"));

                COMException ex = Assert.Throws<COMException>(() => Servidor.AS_Execute("NOTAS", "SELEC 1", ref Params, ref OwnerData));
                Assert.Contains("syntax error", ex.Message);
            }
        }

        #endregion

        #region Métodos Componente

        [Fact]
        public void BuscarFechaServidor_GivesTheServerClock()
        {
            using (KNmPlfna Servidor = Conectar())
            {
                Assert.InRange(Servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidas_RecordsTheUserAndProgram()
        {
            // A user of its own lets the query below find only this test's row in the shared
            // SALIDAS table.
            using (KNmPlfna Servidor = Conectar(stUsuario: "salida"))
            {
                Servidor.ActualizarSalidas("PRG01");
                Assert.Equal(new object[] { "PRG01" }, SQL(Servidor, "SELECT codprog FROM SALIDAS WHERE usuario = ?", "salida"));
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesEachProgramsPathOrNull()
        {
            using (KNmPlfna Servidor = Conectar())
            {
                SQL(Servidor, "INSERT INTO PROGRAMAS VALUES (?, ?)", "P01", "/kactus/p01");
                object Salida;

                Servidor.BuscarPathProgramaArreglo(new object[] { "P01", "P99" }, "", "A", "ana", out Salida);
                Assert.Equal(new object[] { "/kactus/p01", null }, Salida);
            }
        }

        [Fact]
        public void EjecutarSQL_GivesTheValuesRead_AndASQLErrorInPStError()
        {
            using (KNmPlfna Servidor = Conectar())
            {
                object Salida;
                string stError;

                // 3 + 2 is computed by SQLite as an integer and read back as the long 5L, followed
                // by the bound "x".
                Assert.Equal(new object[] { 5L, "x" }, SQL(Servidor, "SELECT ? + 2, ?", 3, "x"));
                Assert.Equal(1, Servidor.EjecutarSQL(new object[] { "SELEC 1" }, out Salida, out stError));
                Assert.Contains("syntax error", stError);
            }
        }

        #endregion

        #region Reconexión y cierre

        [Fact]
        public void LostConnection_ReconnectsWithTheLastLoginAndRetries()
        {
            // A separate port lets this test abort and restart its host without touching the
            // fixture's. The database is static, so it survives the restarts.
            ServiceHost Host = KNmPlfnaWCF.KNmPlfnaWCF.Hospedar(8622);
            KNmPlfna Servidor = Conectar("8622", "luis");
            KNmPlfna Generic = Conectar("8622");
            KNmPlfna Login = Conectar("8622");
            object Salida;
            string stError;
            object Params = DBNull.Value;

            // Each client's first call after the loss is the one that sees it.
            Host.Abort();
            // Generic's first call after the loss is expected to throw with this message.
            COMException ex = Assert.Throws<COMException>(() => Generic.Generic(DBNull.Value, out Salida));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
            // ProgramLogin is expected to report the loss through stError while still returning 0.
            Assert.Equal(0, Login.ProgramLogin(new object[] { "ana", "clave" }, out Salida, out stError));
            Assert.NotEqual("", stError);

            Host = KNmPlfnaWCF.KNmPlfnaWCF.Hospedar(8622);
            Assert.Equal("1", GetRecords(Servidor, "SELECT 1", ref Params));
            Servidor.Generic(DBNull.Value, out Salida);
            Assert.Equal("luis", ((object[])Salida)[0]);

            Host.Abort();
            Host = KNmPlfnaWCF.KNmPlfnaWCF.Hospedar(8622);
            // A second loss, checked this time through EjecutarSQL as the first call.
            Assert.Equal(new object[] { 1L }, SQL(Servidor, "SELECT 1"));
            Servidor.Generic(DBNull.Value, out Salida);
            Assert.Equal("luis", ((object[])Salida)[0]);
            Host.Abort();
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            KNmPlfna Servidor = Conectar();
            Servidor.Dispose();

            // After Dispose, a call is expected to fail as a COMException whose message names
            // ObjectDisposedException.
            COMException ex = Assert.Throws<COMException>(() => Servidor.GenerarRMT(new object[] { 1 }));
            Assert.Contains("ObjectDisposedException", ex.Message);
        }

        #endregion
    }
}
