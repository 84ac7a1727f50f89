/*
 * xUnit tests that drive ProgramAccessClient against a KactusServer started in this process over
 * net.tcp. ServerFixture starts one server for the test class on a free loopback port with the
 * single login ana:secreto. Each test gets its own client that has already logged in. The server's
 * in-memory database is static, so it is shared by every session and every test. For that reason
 * the tests make tables under their own names and filter on their own values. Tests that need a
 * separate session open one with NewClient.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace ProgramAccess.Tests
{
    public class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            // Port 0 makes the OS choose a free loopback port, and stopping the listener leaves
            // that port for the server started below.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Host = KactusServer.KactusServer.Start(Port, "ana:secreto");
        }

        public int Port { get; private set; }

        /// <summary>
        /// The setter is public because the reconnect test restarts the server and stores the new
        /// host here, so Dispose closes the live one.
        /// </summary>
        public ServiceHost Host { get; set; }

        public void Dispose()
        {
            Host.Close();
        }
    }

    public class ProgramAccessClientTests : IClassFixture<ServerFixture>, IDisposable
    {
        private ServerFixture server;
        private ProgramAccessClient client;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh session; only the
        /// login test checks the login result.
        /// </summary>
        public ProgramAccessClientTests(ServerFixture server)
        {
            this.server = server;
            client = NewClient();
            object dataOut;
            string error;
            client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error);
        }

        public void Dispose()
        {
            client.Dispose();
        }

        /// <summary>
        /// Clients made here point at the fixture's server but are not logged in.
        /// </summary>
        private ProgramAccessClient NewClient()
        {
            ProgramAccessClient newClient = new ProgramAccessClient();
            newClient.Set_Appserver("127.0.0.1", server.Port.ToString());
            return newClient;
        }

        /// <summary>
        /// Puts the SQL text first and the bind arguments after it, the layout EjecutarSQL reads,
        /// asserts success (0) and returns the rows as object[] each.
        /// </summary>
        private object[] Sql(string sql, params object[] args)
        {
            object dataOut;
            string error;
            object[] dataIn = new object[args.Length + 1];
            dataIn[0] = sql;
            args.CopyTo(dataIn, 1);
            Assert.Equal(0, client.EjecutarSQL(dataIn, out dataOut, out error));
            return (object[])dataOut;
        }

        /// <summary>
        /// Every table has columns A (primary key) and B. Each row is a two-element object[] that
        /// becomes the params array of the INSERT, so its values bind directly.
        /// </summary>
        private void Table(string name, params object[] rows)
        {
            Sql("CREATE TABLE " + name + "(A PRIMARY KEY, B)");
            foreach (object[] row in rows)
            {
                Sql("INSERT INTO " + name + " VALUES (?, ?)", row);
            }
        }

        [Fact]
        public void Set_Appserver_reaches_the_server_and_nested_arrays_come_back()
        {
            int recsOut;
            object parameters = DBNull.Value;
            object ownerData = null;
            object records = client.AS_GetRecords("PROGRAMAS", -1, out recsOut, 0, "SELECT 1, 'uno'", ref parameters, ref ownerData);
            // SQLite gives integer literals back as Int64, hence 1L.
            Assert.Equal(new object[] { new object[] { 1L, "uno" } }, (object[])records);
        }

        [Fact]
        public void ProgramLogin_refuses_a_wrong_password_and_accepts_the_pair()
        {
            // A separate client keeps the wrong password away from the shared session. A refused
            // login followed by a good one on the same client must still succeed.
            using (ProgramAccessClient other = NewClient())
            {
                object dataOut;
                string error;
                Assert.Equal(1, other.ProgramLogin(new object[] { "ana", "mala" }, out dataOut, out error));
                Assert.Equal("Usuario o contraseña incorrectos", error);
                Assert.Equal(0, other.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
                Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            }
        }

        [Fact]
        public void A_server_fault_reaches_the_caller_as_COMException()
        {
            using (ProgramAccessClient other = NewClient())
            {
                // This client never logged in, so the server raises its not-logged-in fault, which
                // reaches the caller as a COMException carrying the fault text.
                COMException ex = Assert.Throws<COMException>(() => other.BuscarFechaServidor());
                Assert.Equal("No ha iniciado sesión en el servidor de aplicaciones", ex.Message);
            }
        }

        [Fact]
        public void AS_GetRecords_limits_the_count_and_binds_the_command_params()
        {
            Table("T3", new object[] { 1, "a" }, new object[] { 2, "b" }, new object[] { 3, "c" });
            int recsOut;
            object parameters = DBNull.Value;
            object ownerData = null;
            // A null CommandText is expected to read the whole table like an empty one, and Count
            // 2 keeps the first two rows.
            object records = client.AS_GetRecords("T3", 2, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" } }, (object[])records);
            Assert.Equal(2, recsOut);
            parameters = new object[] { 1, "c" };
            // The params bind in order: A > 1 leaves rows 2 and 3, and B <> 'c' drops row 3,
            // leaving only b.
            records = client.AS_GetRecords("T3", -1, out recsOut, 0, "SELECT B FROM T3 WHERE A > ? AND B <> ?", ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { "b" } }, (object[])records);
        }

        [Fact]
        public void AS_ApplyUpdates_gives_DBNull_without_failures_and_the_messages_with_them()
        {
            Table("T4");
            int errorCount;
            object ownerData = null;
            object delta = new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } };
            // With no failed rows the result is DBNull.Value rather than null.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("T4", delta, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            // Key 1 already exists, so that row fails with a UNIQUE error while row 3 still goes
            // in. T4 ends with 3 rows.
            object failures = client.AS_ApplyUpdates("T4", new object[] { new object[] { 1, "x" }, new object[] { 3, "c" } }, -1, out errorCount, ref ownerData);
            Assert.Equal(1, errorCount);
            Assert.Contains("UNIQUE", (string)((object[])failures)[0]);
            Assert.Equal(3, Sql("SELECT * FROM T4").Length);
        }

        [Fact]
        public void AS_GetProviderNames_lists_the_tables()
        {
            Table("T5");
            // The names come back as one comma-separated string.
            Assert.Contains("T5", ((string)client.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetParams_gives_the_provider_columns()
        {
            Table("T6");
            object ownerData = null;
            Assert.Equal(new object[] { "A", "B" }, (object[])client.AS_GetParams("T6", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_fetches_one_row()
        {
            Table("T7", new object[] { 1, "a" }, new object[] { 2, "b" });
            object ownerData = null;
            // The value 2 is matched against the first column, A, and a single row comes back
            // rather than a list of rows.
            Assert.Equal(new object[] { 2L, "b" }, (object[])client.AS_RowRequest("T7", 2, 0, ref ownerData));
        }

        [Fact]
        public void AS_DataRequest_sends_DBNull_data_as_an_empty_string()
        {
            // The middle row has an empty-string key, so a DBNull request, sent on as an empty
            // string, matches exactly that row.
            Table("T8", new object[] { 1, "a" }, new object[] { "", "vacío" }, new object[] { 3, "c" });
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 3L, "c" } }, (object[])client.AS_DataRequest("T8", new object[] { 1, 3 }));
            Assert.Equal(new object[] { new object[] { "", "vacío" } }, (object[])client.AS_DataRequest("T8", DBNull.Value));
        }

        [Fact]
        public void AS_Execute_runs_the_command()
        {
            Table("T9", new object[] { 1, "a" }, new object[] { 2, "b" });
            object parameters = new object[] { "z", 1 };
            object ownerData = null;
            client.AS_Execute("T9", "UPDATE T9 SET B = ? WHERE A >= ?", ref parameters, ref ownerData);
            // Both rows have A >= 1, so 2 rows change, and Params comes back replaced by that
            // count.
            Assert.Equal(2, parameters);
            Assert.Equal(new object[] { new object[] { "z" }, new object[] { "z" } }, Sql("SELECT B FROM T9"));
        }

        [Fact]
        public void Generic_answers_and_sends_DBNull_input_as_an_empty_string()
        {
            object dataOut;
            // Generic returns the input's length and puts the session user and company ahead of
            // the input. Company is kept per session and this client never set one, hence null.
            Assert.Equal(2, client.Generic(new object[] { "x", 5 }, out dataOut));
            Assert.Equal(new object[] { "ana", null, "x", 5 }, (object[])dataOut);
            // DBNull input counts as one element, an empty string, so the length is 1.
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana", null, "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_gives_the_server_date()
        {
            // The server runs in this process, so one minute either side only absorbs the time
            // between the two clock readings.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_records_the_exit()
        {
            client.ActualizarSalidas("PRG12");
            // Only this test uses PRG12, so exactly one exit row matches in the shared database.
            Assert.Equal(new object[] { new object[] { "ana" } }, Sql("SELECT USUARIO FROM SALIDAS WHERE PROGRAMA = 'PRG12'"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_finds_the_paths()
        {
            Sql("INSERT INTO PROGRAMAS VALUES ('P13', '/kactus/p13')");
            object dataOut;
            // NADA has no row in PROGRAMAS, so its path is an empty string; the output keeps one
            // entry per program, in input order.
            client.BuscarPathProgramaArreglo(new object[] { "P13", "NADA" }, "", "", "", out dataOut);
            Assert.Equal(new object[] { "/kactus/p13", "" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_returns_the_new_RMT()
        {
            int id = client.GenerarRMT(new object[] { "a", 2 });
            // DATOS is the input joined with commas, so a and 2 give a,2, and the returned id is
            // the new row's ID.
            Assert.Equal(new object[] { new object[] { "ana", "a,2" } }, Sql("SELECT USUARIO, DATOS FROM RMT WHERE ID = ?", id));
        }

        [Fact]
        public void AsignaEmpresa_sets_the_session_company()
        {
            client.AsignaEmpresa(new object[] { "EMP15" });
            object dataOut;
            // With no input, Generic echoes just the user and the session company, which shows
            // that AsignaEmpresa stored it.
            client.Generic(new object[0], out dataOut);
            Assert.Equal(new object[] { "ana", "EMP15" }, (object[])dataOut);
        }

        [Fact]
        public void EjecutarSQL_binds_the_arguments_and_gives_1_and_the_message_on_an_error()
        {
            // 41 binds to ? and SQLite adds 1 as an integer, giving Int64 42.
            Assert.Equal(new object[] { new object[] { 42L } }, Sql("SELECT ? + 1", 41));
            object dataOut;
            string error;
            // A misspelled keyword fails on the server, and EjecutarSQL reports this as 1 with the
            // SQLite message instead of throwing.
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELEC 1" }, out dataOut, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void A_dropped_connection_fails_a_login_and_is_made_again_with_the_saved_login()
        {
            ProgramAccessClient other = NewClient();
            object dataOut;
            string error;
            other.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error);
            // Closing the host drops other's connection, so the next login must return 1 with a
            // message rather than throw.
            server.Host.Close();
            int login = other.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error);
            // The server restarts before the asserts, so a failed assert still leaves a host for
            // the other tests. The fixture now closes this new host.
            server.Host = KactusServer.KactusServer.Start(server.Port, "ana:secreto");
            Assert.Equal(1, login);
            Assert.NotEmpty(error);
            int recsOut;
            object parameters = DBNull.Value;
            object ownerData = null;
            // The shared client's connection was dropped too, so a successful call shows it
            // connects again with its saved login.
            Assert.NotNull(client.AS_GetRecords("PROGRAMAS", -1, out recsOut, 0, "", ref parameters, ref ownerData));
        }

        [Fact]
        public void Dispose_closes_the_connection()
        {
            // The class's Dispose disposes this client a second time after the test, so a second
            // Dispose must be harmless.
            client.Dispose();
            object parameters = null;
            object ownerData = null;
            // After Dispose a call must fail as a COMException instead of reconnecting.
            Assert.Throws<COMException>(() => client.AS_Execute("PROGRAMAS", "SELECT 1", ref parameters, ref ownerData));
        }
    }
}
