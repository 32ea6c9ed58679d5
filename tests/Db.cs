using System.Configuration;
using System.Data;
using System.Data.Odbc;
using Encryption.Keys;
using Xunit;

// The tests share one database, so none run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FrimsFormDataLib.Tests
{
    /// <summary>
    /// Rows the tests make and read, through the same ODBC driver name as the service.
    /// </summary>
    static class Db
    {
        public static readonly string Brims = ConfigurationManager.AppSettings["db_con"];
        public static readonly string Cube = ConfigurationManager.AppSettings["cube_con"];

        public const string Cell = "5551234567";
        public const long AssetId = 700;

        /// <summary>
        /// Empties every Brims table, then makes customer 7, department 70 and the driver's
        /// asset 700 (user "driver", password "secret", pin "1234", phone Cell).
        /// </summary>
        public static void Reset()
        {
            string tables = (string)Scalar("select string_agg(tablename, ',') from pg_tables where schemaname = 'dbo'");
            Exec("truncate " + tables);
            Exec("insert into Customer (Cust_ID, Cust_Name, Cust_Pro_Len, Cust_As_Cstr) values (?, ?, ?, ?)", 7L, "Acme Freight", "9", "DSN=acme");
            Exec("insert into Department (Dept_ID, Cust_ID) values (?, ?)", 70L, 7L);
            Exec("insert into Asset (Asset_ID, Dept_ID, Asset_AppName, Asset_Pin, Asset_Phone, Asset_BBID, Asset_User, Asset_Pswd, Asset_Type) values (?, ?, ?, ?, ?, ?, ?, ?, ?)",
                AssetId, 70L, "frims", "1234", Cell, "BB700", "driver", "secret", 2);
        }

        public static void Exec(string sql, params object[] values)
        {
            ExecOn(Brims, sql, values);
        }

        public static void ExecOn(string connString, string sql, params object[] values)
        {
            using (OdbcConnection conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = Command(conn, sql, values))
            {
                cmd.ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (OdbcConnection conn = new OdbcConnection(Brims))
            using (OdbcCommand cmd = Command(conn, sql, values))
            {
                return cmd.ExecuteScalar();
            }
        }

        public static DataTable Rows(string sql, params object[] values)
        {
            return RowsOn(Brims, sql, values);
        }

        public static DataTable RowsOn(string connString, string sql, params object[] values)
        {
            using (OdbcConnection conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = Command(conn, sql, values))
            using (OdbcDataReader reader = cmd.ExecuteReader())
            {
                DataTable dt = new DataTable();
                dt.Load(reader);
                return dt;
            }
        }

        static OdbcCommand Command(OdbcConnection conn, string sql, object[] values)
        {
            conn.Open();
            OdbcCommand cmd = new OdbcCommand(sql, conn);
            foreach (object value in values)
                cmd.Parameters.AddWithValue("?", value);
            return cmd;
        }
    }

    /// <summary>
    /// What the driver's phone sends: text encrypted with the product's Key class.
    /// </summary>
    static class Phone
    {
        public static string Encrypt(int keyNo, string text)
        {
            return new Key().Encryption(keyNo, text);
        }

        /// <summary>
        /// Logs the driver in through eLogin and returns the token the service gave.
        /// </summary>
        public static string Login()
        {
            Result result = new FrimsDataDB().eLogin(Encrypt(512, "driver,secret," + Db.Cell + ",123"), 6);
            Assert.Equal("OK", result.Title);
            return new Key().Decryption(512, result.Detail[0]).Split(',')[1];
        }

        /// <summary>
        /// The token text the phone sends back with later calls; its digits "123" add up to 6.
        /// </summary>
        public static string Token(string token)
        {
            return Encrypt(256, Db.AssetId + "," + token + ",123");
        }
    }

    static class Expect
    {
        /// <summary>
        /// Asserts the Result's Title is OK, showing its Detail when it is not.
        /// </summary>
        public static void Ok(Result result)
        {
            Assert.True(result.Title == "OK", string.Join(" | ", result.Detail));
        }
    }
}
