// Stand-in for the Kactus application server, which can't be had here: it hosts IProgramWcfService over
// net.tcp on 127.0.0.1, with its data in one SQLite in-memory database (Mono.Data.Sqlite) shared by every session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KactusDiscovery;
using Mono.Data.Sqlite;
using ProgramAccess.ServiceReference;

namespace KactusServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KactusServer : IProgramWcfService
    {
        private static SqliteConnection db;
        private static Dictionary<string, string> logins = new Dictionary<string, string>();

        private string user;
        private object company;

        public static void Main(string[] args)
        {
            ServiceHost host = Start(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("KactusServer listening on net.tcp://127.0.0.1:" + args[0] + "/ (Enter stops it)");
            Console.ReadLine();
            host.Close();
        }

        public static ServiceHost Start(int port, params string[] userPasswords)
        {
            foreach (string userPassword in userPasswords)
            {
                string[] pair = userPassword.Split(new char[] { ':' }, 2);
                logins[pair[0]] = pair[1];
            }
            if (db == null)
            {
                db = new SqliteConnection("Data Source=:memory:");
                db.Open();
                new SqliteCommand("CREATE TABLE PROGRAMAS(CODIGO, PATH); CREATE TABLE SALIDAS(USUARIO, PROGRAMA, FECHA); CREATE TABLE RMT(ID INTEGER PRIMARY KEY, USUARIO, EMPRESA, DATOS)", db).ExecuteNonQuery();
            }
            ServiceHost host = new ServiceHost(typeof(KactusServer));
            KnownTypesBehavior.ApplyTo(host.AddServiceEndpoint(typeof(IProgramWcfService), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + port + "/").Contract);
            host.Open();
            return host;
        }

        private void CheckLogin()
        {
            if (user == null)
            {
                throw new FaultException("No ha iniciado sesión en el servidor de aplicaciones");
            }
        }

        private List<object[]> Run(string sql, IEnumerable<object> args, out string[] columns, out int changed)
        {
            CheckLogin();
            lock (db)
            {
                try
                {
                    using (SqliteCommand command = new SqliteCommand(sql, db))
                    {
                        foreach (object arg in args)
                        {
                            command.Parameters.Add(new SqliteParameter { Value = arg });
                        }
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            List<object[]> rows = new List<object[]>();
                            columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                            while (reader.Read())
                            {
                                object[] row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                rows.Add(row.Select(value => value is DBNull ? null : value).ToArray());
                            }
                            changed = reader.RecordsAffected;
                            return rows;
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    throw new FaultException(ex.Message);
                }
            }
        }

        private List<object[]> Run(string sql, params object[] args)
        {
            string[] columns;
            int changed;
            return Run(sql, args, out columns, out changed);
        }

        private string[] Columns(string provider)
        {
            string[] columns;
            int changed;
            Run("SELECT * FROM " + provider + " LIMIT 0", new object[0], out columns, out changed);
            return columns;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string password;
            if (logins.TryGetValue(Convert.ToString(pDataIN[0]), out password) && password == Convert.ToString(pDataIN[1]))
            {
                user = Convert.ToString(pDataIN[0]);
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o contraseña incorrectos";
            return 1;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Run("INSERT INTO SALIDAS VALUES (?, ?, ?)", user, pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(programa => Run("SELECT PATH FROM PROGRAMAS WHERE CODIGO = ?", programa).Select(row => row[0]).DefaultIfEmpty("").First()).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Convert.ToInt32(Run("INSERT INTO RMT(USUARIO, EMPRESA, DATOS) VALUES (?, ?, ?); SELECT last_insert_rowid()", user, company, string.Join(",", pDataIN))[0][0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            try
            {
                pDataOUT = Run(Convert.ToString(pDataIN[0]), pDataIN.Skip(1).ToArray()).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (FaultException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Run("SELECT name FROM sqlite_master WHERE type = 'table'").Select(row => row[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            bool none = Params == null || (Params.Length == 1 && "".Equals(Params[0]));
            List<object[]> rows = CommandText == "" ? Run("SELECT * FROM " + ProviderName) : Run(CommandText, none ? new object[0] : Params);
            object[] records = (Count == -1 ? rows : rows.Take(Count)).ToArray<object>();
            RecsOut = records.Length;
            return records;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> failures = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                if (MaxErrors != -1 && failures.Count > MaxErrors)
                {
                    break;
                }
                try
                {
                    Run("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", row.Select(value => "?")) + ")", row);
                }
                catch (FaultException ex)
                {
                    failures.Add(ex.Message);
                }
            }
            ErrorCount = failures.Count;
            return failures.Count == 0 ? null : failures.ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columns(ProviderName).Cast<object>().ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Run("SELECT * FROM " + ProviderName + " WHERE " + Columns(ProviderName)[0] + " = ?", Row).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Run("SELECT * FROM " + ProviderName + " WHERE " + Columns(ProviderName)[0] + " IN (" + string.Join(", ", Data.Select(value => "?")) + ")", Data).ToArray<object>();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            string[] columns;
            int changed;
            Run(CommandText, Params as object[] ?? new object[] { Params }, out columns, out changed);
            Params = changed;
        }
    }
}
