/*
 * Drives KPeConfi end to end against the AppServer process from AppServerFixture, which every test
 * in the class shares. Tables and rows that one test creates therefore stay visible to other tests
 * until the server restarts. Most tests log in as ADMIN through LogIn and then check what the
 * public methods return. This includes how DBNull.Value, null and service faults cross between
 * KPeConfi and the server.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KPeConfiBD.Tests
{
    public class KPeConfiTests : IClassFixture<AppServerFixture>
    {
        private readonly AppServerFixture server;

        public KPeConfiTests(AppServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Returns an instance that is already logged in; if the server rejects the credentials,
        /// the assertion fails the test before any other call.
        /// </summary>
        private KPeConfi LogIn()
        {
            KPeConfi kpe = new KPeConfi();
            kpe.Set_Appserver("localhost:" + server.Port, "KPeConfiWCF");
            Assert.Equal(0, kpe.ProgramLogin(new object[] { "ADMIN", "clave" }, out object _, out string _));
            return kpe;
        }

        private static object[] Sql(KPeConfi kpe, params object[] dataIN)
        {
            Assert.Equal(0, kpe.EjecutarSQL(dataIN, out object dataOUT, out string error));
            return (object[])dataOUT;
        }

        [Fact]
        public void ProgramLoginAcceptsTheSeededUserOnly()
        {
            using KPeConfi kpe = new KPeConfi();
            kpe.Set_Appserver("localhost:" + server.Port, "KPeConfiWCF");
            Assert.Equal(0, kpe.ProgramLogin(new object[] { "ADMIN", "clave" }, out object dataOUT, out string error));
            Assert.Equal(new object[] { "ADMIN", "Administrador" }, dataOUT);
            Assert.Equal(1, kpe.ProgramLogin(new object[] { "ADMIN", "mala" }, out dataOUT, out error));
            Assert.Equal("Usuario o clave no validos", error);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServerNow()
        {
            using KPeConfi kpe = LogIn();
            // The server answers with its own DateTime.Now on the same machine, so a minute either
            // side covers the time the call takes.
            Assert.InRange(kpe.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQLRunsStatementsWithParametersAndReportsErrors()
        {
            using KPeConfi kpe = LogIn();
            // Each test uses its own table name because the database lives as long as the shared
            // server process.
            Sql(kpe, "CREATE TABLE PRUEBA_SQL (NOMBRE TEXT)");
            Sql(kpe, "INSERT INTO PRUEBA_SQL VALUES (@p1)", "uno");
            Assert.Equal(new object[] { new object[] { "uno" } }, Sql(kpe, "SELECT NOMBRE FROM PRUEBA_SQL"));
            // A statement SQLite cannot parse gives status 1 and puts SQLite's message in error
            // instead of throwing.
            Assert.Equal(1, kpe.EjecutarSQL(new object[] { "SELEC 1" }, out object _, out string error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void AsignaEmpresaIsSeenByEjecutarSQL()
        {
            using KPeConfi kpe = LogIn();
            // The company is held in the server's session, so the later EjecutarSQL on the same
            // instance binds it as @EMPRESA.
            kpe.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Equal(new object[] { new object[] { "EMP01" } }, Sql(kpe, "SELECT @EMPRESA"));
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesEachPath()
        {
            using KPeConfi kpe = LogIn();
            kpe.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "-x", "A", "ADMIN", out object dataOUT);
            // Each code maps to its RUTA with a space and the parameter string appended, in the
            // order the codes were given.
            Assert.Equal(new object[] { "/opt/programas/nomina -x", "/opt/programas/contab -x" }, dataOUT);
        }

        [Fact]
        public void ActualizarSalidasRecordsTheExit()
        {
            using KPeConfi kpe = LogIn();
            kpe.ActualizarSalidas("NOMINA");
            Assert.Contains(new object[] { "ADMIN" }, Sql(kpe, "SELECT USUARIO FROM SALIDAS WHERE PROGRAMA = @p1", "NOMINA"));
        }

        [Fact]
        public void GenerarRMTAndGenericCountTheItems()
        {
            using KPeConfi kpe = LogIn();
            Assert.Equal(2, kpe.GenerarRMT(new object[] { "a", "b" }));
            // The server returns its input together with the input's length, so a count of 1 and
            // {""} show that DBNull.Value reached it as one empty string.
            Assert.Equal(1, kpe.Generic(DBNull.Value, out object dataOUT));
            Assert.Equal(new object[] { "" }, dataOUT);
        }

        [Fact]
        public void ProviderReadsGiveNamesColumnsAndRows()
        {
            using KPeConfi kpe = LogIn();
            object ownerData = null;
            Assert.Contains("PROGRAMAS", ((string)kpe.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "CODIGO", "RUTA" }, kpe.AS_GetParams("PROGRAMAS", ref ownerData));
            object parameters = DBNull.Value;
            // A Count of -1 sets no row limit, and the ref parameters value DBNull.Value comes
            // back as an empty string.
            object[] rows = (object[])kpe.AS_GetRecords("PROGRAMAS", -1, out int count, 0, null, ref parameters, ref ownerData);
            Assert.Equal(2, count);
            Assert.Equal(new object[] { "NOMINA", "/opt/programas/nomina" }, rows[0]);
            Assert.Equal("", parameters);
            parameters = new object[] { "CONTAB" };
            // When CommandText is set, it replaces the default select on the provider, and the
            // parameters bind as @p1.
            rows = (object[])kpe.AS_GetRecords("PROGRAMAS", -1, out count, 0, "SELECT RUTA FROM PROGRAMAS WHERE CODIGO = @p1", ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { "/opt/programas/contab" } }, rows);
            // Returns the whole row whose first column equals the given key.
            Assert.Equal(new object[] { "CONTAB", "/opt/programas/contab" }, kpe.AS_RowRequest("PROGRAMAS", "CONTAB", 0, ref ownerData));
            Assert.Equal(new object[] { "" }, kpe.AS_DataRequest("PROGRAMAS", DBNull.Value));
        }

        [Fact]
        public void ProviderWritesApplyUpdatesAndExecute()
        {
            using KPeConfi kpe = LogIn();
            object ownerData = null;
            Sql(kpe, "CREATE TABLE PRUEBA_AS (ID INTEGER PRIMARY KEY, NOMBRE TEXT)");
            object delta = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            // When no row fails, the result is DBNull.Value; a MaxErrors of -1 puts no limit on
            // errors.
            Assert.Equal(DBNull.Value, kpe.AS_ApplyUpdates("PRUEBA_AS", delta, -1, out int errors, ref ownerData));
            Assert.Equal(0, errors);
            delta = new object[] { new object[] { 3, "tres" }, new object[] { 1, "otra vez" } };
            // Row 3 goes in, but row 1 repeats the primary key, so one message comes back and
            // errors is 1.
            Assert.Single((object[])kpe.AS_ApplyUpdates("PRUEBA_AS", delta, -1, out errors, ref ownerData));
            Assert.Equal(1, errors);
            object parameters = new object[] { 1 };
            kpe.AS_Execute("PRUEBA_AS", "DELETE FROM PRUEBA_AS WHERE ID = @p1", ref parameters, ref ownerData);
            // After ID 1 is deleted, rows 2 and 3 remain; SQLite integers come back as long, hence
            // 2L and 3L.
            Assert.Equal(new object[] { new object[] { 2L }, new object[] { 3L } }, Sql(kpe, "SELECT ID FROM PRUEBA_AS ORDER BY ID"));
        }

        [Fact]
        public void ServiceFaultComesBackAsCOMException()
        {
            using KPeConfi kpe = LogIn();
            object parameters = DBNull.Value;
            object ownerData = null;
            // The server turns the SQLite error into a fault that carries its message, and
            // KPeConfi raises it as a COMException.
            COMException ex = Assert.Throws<COMException>(() => kpe.AS_GetRecords("NO_EXISTE", -1, out int _, 0, null, ref parameters, ref ownerData));
            Assert.Contains("no such table: NO_EXISTE", ex.Message);
        }

        [Fact]
        public void LostConnectionReconnectsLogsInAndRetries()
        {
            using KPeConfi kpe = LogIn();
            // The restart gives a new process with a fresh database and no session, yet the query
            // must still return status 0 without the test logging in again.
            server.Dispose();
            server.Start();
            Assert.Equal(new object[] { new object[] { 1L } }, Sql(kpe, "SELECT 1"));
        }

        [Fact]
        public void ProgramLoginWithNoServerReturnsTheConnectionError()
        {
            using KPeConfi kpe = new KPeConfi();
            kpe.Set_Appserver("localhost:" + AppServerFixture.FreePort(), "KPeConfiWCF");
            // With nothing listening, the status is still 0; the failure shows only as a dataOUT
            // of 0 and a non-empty error text.
            Assert.Equal(0, kpe.ProgramLogin(new object[] { "ADMIN", "clave" }, out object dataOUT, out string error));
            Assert.Equal(0, dataOUT);
            Assert.NotEmpty(error);
        }
    }
}
