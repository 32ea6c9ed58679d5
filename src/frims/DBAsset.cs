/*
 * Authenticates devices and records their sessions in the asset tables. Login decrypts a
 * comma-separated credential string and validates it through CheckUser. It then returns the asset
 * id, a new token, four update flags and the asset type as an encrypted comma-separated string.
 * LogInProcess does the same database bookkeeping for a caller that already holds a BasicUserInfo
 * and reports through a Result. Both paths insert a DevHist row, delete the asset's MngToken rows
 * and insert the new token. Logout checks the token, writes a DevHist row carrying the caller's
 * flag and deletes the MngToken rows.
 */
using System.Data.Odbc;
using System.Text;
using System;
using System.Security.Cryptography;
using Encryption.Keys;
using FrimsFormDataLib.DB;
using System.Web.Script.Serialization;

namespace FrimsFormDataLib.frims
{
    public class DBAsset
    {
        /// <summary>
        /// Number of decimal digits in every session token; both login paths pass it to
        /// GetTokenString.
        /// </summary>
        int TOKEN_LEN = 6;
        int PSEUDOCODE_LEN = 5;

        /// <summary>
        /// Returns "OK" with data holding the encrypted reply, or "Error" followed by CheckUser's
        /// message with data left empty. Example: asset 42, token 083915, BPAS registered, no new
        /// orders or messages, submit items updated, no member update and type 2 give the plain
        /// text "42,083915,1,0,0,1,0,2" before encryption.
        /// </summary>
        public string Login(string strLogIn, int int1, out string data)
        {
            data = "";
            string ret;
            long asset_id;
            string token;
            bool BPAS_reg;
            bool hasNewOrder;
            bool hasNewMsg;
            bool SubmitItemUpdate;
            bool MemberUpdate;
            int type;

            ret = CheckUser(strLogIn, int1, out asset_id, out token, out BPAS_reg, out hasNewOrder, out hasNewMsg, out SubmitItemUpdate, out MemberUpdate, out type);

            // Only the exact string "OK" counts as success; any other text, including an exception
            // message caught inside CheckUser, becomes the error.
            if (ret != "OK")
            {
                ret = "Error" + ret;
                return ret;
            }

            String strOut = Convert.ToString(asset_id);
            StringBuilder builder = new StringBuilder(5);
            builder.Append(strOut).Append(",").Append(token).Append(",");
            // Each flag is written as 1 or 0, so the reply stays a flat list of integers in a
            // fixed order that the reader must split by position.
            if (BPAS_reg) builder.Append(1);
            else builder.Append(0);
            builder.Append(",");
            if (hasNewOrder) builder.Append(1);
            else builder.Append(0);
            builder.Append(",");
            if (hasNewMsg) builder.Append(1);
            else builder.Append(0);
            builder.Append(",");
            if (SubmitItemUpdate) builder.Append(1);
            else builder.Append(0);
            builder.Append(",");
            if (MemberUpdate) builder.Append(1);
            else builder.Append(0);
            builder.Append(",");
            builder.Append(type);
            strOut = builder.ToString();

            Key key = new Key();
            // The reply is encrypted with the same Key class and 512 argument that CheckUser uses
            // to decrypt the request.
            data = key.Encryption(512, strOut);

            return ret;
        }
        /// <summary>
        /// Decrypts strLogIn and expects exactly four comma-separated fields: user, password,
        /// phone, and a value that DBUtil.CheckSum checks against int1. On success it fills the
        /// outputs from the Asset row, writes the session rows and returns "OK". On failure it
        /// returns a message, and the outputs keep their defaults or whatever was read before the
        /// failure.
        /// </summary>
        string CheckUser(string strLogIn, int int1, out long asset_id, out string token, out bool BPAS_reg, out bool hasNewOrder, out bool hasNewMsg, out bool SubmitItemUpdate, out bool MemberUpdate, out int type)
        {
            asset_id = 0;
            token = "";
            BPAS_reg = false;
            hasNewOrder = false;
            hasNewMsg = false;
            SubmitItemUpdate = false;
            MemberUpdate = false;
            // Type 2 stays when the request is rejected or when the row's Asset_Type is NULL.
            type = 2;
            // Info.msg is reset first because the final return reads it; only the early format
            // checks return a literal instead.
            Info.msg = "OK";
            OdbcConnection conn = null;
            OdbcCommand ocmd = null;


            Key key = new Key();
            string encryption = key.Decryption(512, strLogIn);
            if (encryption.IndexOf(",") == -1)
            {
                return "The login data is not correct!";
            }
            string[] decryptionData = encryption.Split(',');
            // The field count must be exactly four, so a user or password containing a comma
            // splits into five fields and is rejected.
            if (decryptionData.Length != 4)
            {
                return "The login data is not correct!";
            }

            // The checksum test runs before any connection is opened, so a failed check costs no
            // database work.
            bool blSum = DBUtil.CheckSum(decryptionData[3], int1);
            if (!blSum)
            {
                return "The login data is not correct!";
            }

            // The phone field is kept for the customer lookup at the end, which matches by phone
            // rather than by asset id.
            string tel = decryptionData[2];

            try
            {
                conn = new OdbcConnection(Info.db_con);
                conn.Open();

                string sql = GetSelectAssetIdSql();
                ocmd = new OdbcCommand(sql, conn);
                // ODBC binds ? placeholders by position and ignores the parameter names, so these
                // three calls must stay in the user, password, phone order of GetSelectAssetIdSql.
                ocmd.Parameters.AddWithValue("@user", decryptionData[0]);
                ocmd.Parameters.AddWithValue("@pswd", decryptionData[1]);
                ocmd.Parameters.AddWithValue("@tel", decryptionData[2]);
                int i = ocmd.ExecuteNonQuery();
                OdbcDataReader reader = ocmd.ExecuteReader();
                if (!reader.HasRows)
                {
                    reader.Close();
                    Info.msg = "The login data is not correct!";
                    return Info.msg;
                }
                else
                {
                    // If more than one Asset row matches, each row overwrites the outputs and the
                    // last row read wins.
                    while (reader.Read())
                    {
                        int ncnt = reader.FieldCount;
                        if (ncnt == 0)
                        {
                            // No record.
                            Info.msg = "The user is not existing.";
                        }
                        else
                        {
                            // Indexes follow the select list: 0 is Asset_ID, 1 is Dept_ID (not
                            // read), 2 to 6 are the BPAS flag and the four update flags, and 7 is
                            // Asset_Type. A NULL flag column leaves the false default.
                            asset_id = reader.GetInt64(0);
                            if (!reader.IsDBNull(2)) BPAS_reg = reader.GetBoolean(2);
                            if (!reader.IsDBNull(3)) hasNewOrder = reader.GetBoolean(3);
                            if (!reader.IsDBNull(4)) hasNewMsg = reader.GetBoolean(4);
                            if (!reader.IsDBNull(5)) SubmitItemUpdate = reader.GetBoolean(5);
                            if (!reader.IsDBNull(6)) MemberUpdate = reader.GetBoolean(6);
                            if (!reader.IsDBNull(7))
                            {
                                type = reader.GetInt32(7);
                            }
                        }
                    }
                    reader.Close();
                    ocmd.Dispose();

                    // record login time to DevHist
                    token = GetTokenString(TOKEN_LEN);

                    // The token is generated only after a matching row was found, so a rejected
                    // login writes nothing. This DevHist row records the login with Status 1 and
                    // binds the request's phone field as its Pin.
                    string logsql = GetInsertDevHistSql(asset_id, token);
                    ocmd = new OdbcCommand(logsql, conn);
                    ocmd.Parameters.AddWithValue("@pin", decryptionData[2]);
                    ocmd.ExecuteNonQuery();
                    ocmd.Dispose();
                    
                    // token
                    string sqlDelMng = GetDeleteMngTokenSql(asset_id);
                    // The asset's MngToken rows are deleted before the insert, so the new token
                    // replaces any earlier token for that asset.
                    ocmd = new OdbcCommand(sqlDelMng, conn);
                    ocmd.ExecuteNonQuery();
                    ocmd.Dispose();

                    string sqlToken = GetInsertMngTokenSql(asset_id, token);
                    ocmd = new OdbcCommand(sqlToken, conn);
                    ocmd.ExecuteNonQuery();
                    ocmd.Dispose();

                    // Looks up the customer by phone. If no row matches, the login error text is
                    // returned even though the DevHist and MngToken statements above have already
                    // run.
                    string sql2 = GetCustIdAndBBId(tel);
                    ocmd = new OdbcCommand(sql2, conn);
                    ocmd.ExecuteNonQuery();
                    OdbcDataReader reader2 = ocmd.ExecuteReader();
                    if (!reader2.HasRows)
                    {
                        reader2.Close();
                        Info.msg = "The login data is not correct!";
                        return Info.msg;
                    }
                    else
                    {
                        string ids = "";

                        reader2.Read();
                        long cust_id = reader2.GetInt64(0);
                        if (!reader2.IsDBNull(1)) ids = reader2.GetString(1).TrimEnd();
                    }
                }
            }
            catch (Exception e)
            {
                // The exception's message becomes the return value, so Login reports it as "Error"
                // plus that text.
                Info.msg = e.Message;
            }
            finally
            {
                // The finally block also runs for the early returns inside try, so the connection
                // is closed on those paths too.
                if (conn != null) conn.Close();
                if (ocmd != null) ocmd.Dispose();
            }
            return Info.msg;
        }
        /// <summary>
        /// Eight columns and three positional parameters. CheckUser reads the columns by index, so
        /// any change here must be mirrored there.
        /// </summary>
        string GetSelectAssetIdSql()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(
                "select Asset_ID, Dept_ID, Asset_BPAS_Reg, Asset_Order_Update, Asset_Msg_Update, Asset_SubmitItem_Update, Asset_Member_Update, Asset_Type from Brims.dbo.Asset where Asset_User=?");
            builder.Append(" and Asset_Pswd=?");
            builder.Append(" and Asset_Phone=?");
            return builder.ToString();
        }
        /// <summary>
        /// Shorter variant used by LogInProcess, which reads only column 0.
        /// </summary>
        string GetAssetIdSql()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(
                "select Asset_ID, Asset_Type from Brims.dbo.Asset where Asset_User=?");
            builder.Append(" and Asset_Pswd=?");
            builder.Append(" and Asset_Phone=?");
            return builder.ToString();
        }
        /// <summary>
        /// Asset id and token are written into the SQL text as quoted literals, and only Pin is a
        /// placeholder. LastUpdate is the current UTC time as yyyy-MM-dd HH:mm:ss and Status is
        /// '1', so asset 42 with token 083915 gives values ('42',?,'083915','&lt;utc
        /// time&gt;','1').
        /// </summary>
        string GetInsertDevHistSql(long asset_id, string token)
        {
            StringBuilder builder = new StringBuilder(16);
            builder.Append("insert into Brims.dbo.DevHist (Asset_ID, Pin, Token, LastUpdate, Status) values (");
            builder.Append("'");
            builder.Append(asset_id);
            builder.Append("',");
            builder.Append("?,");
            builder.Append("'");
            builder.Append(token);
            builder.Append("',");
            builder.Append("'");
            builder.Append(DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            builder.Append("',");
            builder.Append("'");
            builder.Append(1);
            builder.Append("')");
            string sql = builder.ToString();
            return sql;
        }
        /// <summary>
        /// Literal-id overload, used by both login paths.
        /// </summary>
        string GetDeleteMngTokenSql(long asset_id)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("delete from Brims.dbo.MngToken where Asset_ID=");
            builder.Append("'");
            builder.Append(asset_id);
            builder.Append("'");
            return builder.ToString();
        }
        /// <summary>
        /// Placeholder overload, used by LogoutRecord, which binds the id it got from the token
        /// check.
        /// </summary>
        string GetDeleteMngTokenSql()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("delete from Brims.dbo.MngToken where Asset_ID=?");
            return builder.ToString();
        }
        string GetInsertMngTokenSql(long asset_id, string token)
        {
            StringBuilder builder = new StringBuilder(16);
            builder.Append("insert into Brims.dbo.MngToken (Asset_ID, Token) values (");
            builder.Append("'");
            builder.Append(asset_id);
            builder.Append("',");
            builder.Append("'");
            builder.Append(token);
            builder.Append("')");
            return builder.ToString();
        }

        /// <summary>
        /// Logs out only when DBUtil.CheckToken accepts strLogOut with len and yields an asset id
        /// and a token. Every failure, whether from the check or from LogoutRecord, comes back
        /// prefixed with "Error".
        /// </summary>
        public string Logout(string strLogOut, int len, string tel, int flg)
        {
            string ret;
            string asset_id;
            string token;

            ret = DBUtil.CheckToken(strLogOut, len, out asset_id, out token);

            if (ret == "OK")
            {
                ret = LogoutRecord(asset_id, token, tel, flg);
                if (ret != "OK")
                {
                    ret = "Error" + ret;
                }
            }
            else
            {
                ret = "Error" + ret;
            }
            return ret;
        }
        /// <summary>
        /// Writes a DevHist row whose Status is flg, deletes the asset's MngToken rows, then looks
        /// up the customer by tel. Null arguments are bound as empty strings. Returns "OK" or a
        /// message without the "Error" prefix.
        /// </summary>
        public string LogoutRecord(string assetId, string token, string tel, int flg)
        {
            Info.msg = "OK";
            OdbcConnection conn = null;
            OdbcCommand ocmd = null;

            try
            {
                conn = new OdbcConnection(Info.db_con);
                conn.Open();

                string sql0 = GetLogoutInsertSql(flg);
                ocmd = new OdbcCommand(sql0, conn);
                // Bound in the same Asset_ID, Pin, Token order as the placeholders in
                // GetLogoutInsertSql; tel fills the Pin column.
                ocmd.Parameters.AddWithValue("@assetId", assetId ?? "");
                ocmd.Parameters.AddWithValue("@tel", tel ?? "");
                ocmd.Parameters.AddWithValue("@token", token ?? "");
                ocmd.ExecuteNonQuery();
                ocmd.Dispose();

                string sqlToken = GetDeleteMngTokenSql();
                ocmd = new OdbcCommand(sqlToken, conn);
                ocmd.Parameters.AddWithValue("@assetId", assetId ?? "");
                ocmd.ExecuteNonQuery();
                ocmd.Dispose();

                // If no customer row matches tel, the login error text is returned after the
                // DevHist insert and the token delete have already run.
                string sql2 = GetCustIdAndBBId(tel);
                ocmd = new OdbcCommand(sql2, conn);
                int i = ocmd.ExecuteNonQuery();
                OdbcDataReader reader2 = ocmd.ExecuteReader();
                if (!reader2.HasRows)
                {
                    reader2.Close();
                    Info.msg = "The login data is not correct!";
                    return Info.msg;
                }
                else
                {
                    string ids = "";

                    reader2.Read();
                    long cust_id = reader2.GetInt64(0);
                    if (!reader2.IsDBNull(1)) ids = reader2.GetString(1).TrimEnd();
                }
            }
            catch (Exception e)
            {
                Info.msg = e.Message;
            }
            finally
            {
                if (conn != null) conn.Close();
                if (ocmd != null) ocmd.Dispose();
            }
            return Info.msg;
        }
        /// <summary>
        /// Same DevHist insert as at login, but all three identity values are placeholders and the
        /// caller's flg is the Status literal; for example, flg 0 gives Status '0'.
        /// </summary>
        string GetLogoutInsertSql(int flg)
        {
            StringBuilder builder = new StringBuilder(16);
            builder.Append("insert into Brims.dbo.DevHist (Asset_ID, Pin, Token, LastUpdate, Status) values (");
            builder.Append("?,");
            builder.Append("?,");
            builder.Append("?,");
            builder.Append("'");
            builder.Append(DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            builder.Append("',");
            builder.Append("'");
            builder.Append(flg);
            builder.Append("')");
            string sql = builder.ToString();
            return sql;
        }

        /// <summary>
        /// Reads the asset's four update flags. list stays null when no row matches or the query
        /// throws. Otherwise each row adds the order, message, submit-item and member flags in that
        /// order, with NULL read as false, so one row (1, NULL, 0, 1) gives [true, false, false,
        /// true]. Returns "OK" or "Error" plus the exception message.
        /// </summary>
        public string GetPushFlgDB(string assetId, out System.Collections.Generic.List<bool> list)
        {
            Info.msg = "OK";
            OdbcConnection conn = null;
            OdbcCommand ocmd = null;

            list = null;

            try
            {
                conn = new OdbcConnection(Info.db_con);
                conn.Open();

                string sql = GetPushFlgSql();

                ocmd = new OdbcCommand(sql, conn);
                ocmd.Parameters.AddWithValue("@assetId", assetId ?? "");
                int i = ocmd.ExecuteNonQuery();
                OdbcDataReader reader = ocmd.ExecuteReader();
                if (!reader.HasRows)
                {
                    reader.Close();
                }
                else
                {
                    list = new System.Collections.Generic.List<bool>();
                    while (reader.Read())
                    {
                        int ncnt = reader.FieldCount;
                        if (ncnt > 0)
                        {
                            bool od = !reader.IsDBNull(0) && reader.GetBoolean(0);
                            bool msg = !reader.IsDBNull(1) && reader.GetBoolean(1);
                            bool si = !reader.IsDBNull(2) && reader.GetBoolean(2);
                            bool mm = !reader.IsDBNull(3) && reader.GetBoolean(3);

                            list.Add(od);
                            list.Add(msg);
                            list.Add(si);
                            list.Add(mm);
                        }
                    }
                    reader.Close();
                    ocmd.Dispose();
                }
            }
            catch (Exception e)
            {
                Info.msg = "Error" + e.Message;
            }
            finally
            {
                if (conn != null) conn.Close();
                if (ocmd != null) ocmd.Dispose();
            }
            return Info.msg;
        }
        /// <summary>
        /// The column order here fixes the order of the flags in GetPushFlgDB's list.
        /// </summary>
        string GetPushFlgSql()
        {
            StringBuilder builder = new StringBuilder(3);
            builder.Append("select Asset_Order_Update, Asset_Msg_Update, Asset_SubmitItem_Update, Asset_Member_Update");
            builder.Append(" from Brims.dbo.Asset where Asset_ID =?");
            return builder.ToString();
        }

        /// <summary>
        /// Joins Asset to Department to Customer and returns Cust_ID and Asset_BBID. The phone
        /// filter text comes from DBUtil.GetTelConditions with the Asset alias A.
        /// </summary>
        string GetCustIdAndBBId(string tel)
        {
            StringBuilder builder = new StringBuilder(4);
            builder.Append(
                "select C.Cust_ID, A.Asset_BBID from Brims.dbo.Asset as A, Brims.dbo.Department as B, Brims.dbo.Customer as C ");
            builder.Append("where A.Dept_ID = B.Dept_ID and B.Cust_ID = C.Cust_ID and ");
            builder.Append(DBUtil.GetTelConditions(tel, "A"));
            return builder.ToString();
        }

        /// <summary>
        /// Reports only through ret. On success Title becomes "OK" and Detail gets the token, then
        /// the device-info JSON. On failure Detail gets one error text and Title is left as it was.
        /// </summary>
        public void LogInProcess(Result ret, BasicUserInfo userInfo, string user, string pswd)
        {
            OdbcConnection conn = null;
            OdbcCommand ocmd = null;
            // The asset id starts from userInfo and is replaced by the looked-up Asset_ID when a
            // row matches.
            long asset_id = Utilities.GetLong(userInfo.Asset_ID);
            string err = null;

            try
            {
                conn = new OdbcConnection(Info.db_con);
                conn.Open();

                string sql = GetAssetIdSql();
                ocmd = new OdbcCommand(sql, conn);
                ocmd.Parameters.AddWithValue("@user", user ?? "");
                ocmd.Parameters.AddWithValue("@pswd", pswd ?? "");
                ocmd.Parameters.AddWithValue("@tel", userInfo.Asset_Phone ?? "");
                int i = ocmd.ExecuteNonQuery();
                OdbcDataReader reader = ocmd.ExecuteReader();
                if (!reader.HasRows)
                {
                    reader.Close();
                    err = "The login data is not correct!";
                }
                else
                {
                    while (reader.Read())
                    {
                        int ncnt = reader.FieldCount;
                        if (ncnt == 0)
                        {
                            // No record.
                            err = "The user is not existing.";
                        }
                        else
                        {
                            asset_id = reader.GetInt64(0);
                        }
                    }
                    reader.Close();
                    ocmd.Dispose();
                }

                // Returning here still runs finally, which closes the connection.
                if (err != null)
                {
                    ret.Detail.Add(err);
                    return;
                }

                // record login time to DevHist
                string token = GetTokenString(TOKEN_LEN);

                string logsql = GetInsertDevHistSql(asset_id, token);
                ocmd = new OdbcCommand(logsql, conn);
                // Unlike CheckUser, the Pin column here comes from userInfo.Asset_Pin, not from
                // the phone.
                ocmd.Parameters.AddWithValue("@pin", userInfo.Asset_Pin ?? "");
                ocmd.ExecuteNonQuery();
                ocmd.Dispose();
                
                // token
                string sqlDelMng = GetDeleteMngTokenSql(asset_id);
                ocmd = new OdbcCommand(sqlDelMng, conn);
                ocmd.ExecuteNonQuery();
                ocmd.Dispose();

                string sqlToken = GetInsertMngTokenSql(asset_id, token);
                ocmd = new OdbcCommand(sqlToken, conn);
                ocmd.ExecuteNonQuery();
                ocmd.Dispose();

                // Device info is built from userInfo, not from the row just read, and cname is
                // always sent empty.
                DeviceInfoObj obj = new DeviceInfoObj();
                obj.cid = userInfo.Cust_ID;
                obj.cname = "";
                obj.cprolen = userInfo.Cust_Pro_Len;
                obj.assetid = userInfo.Asset_ID;
                obj.bbid = userInfo.Asset_BBID;
                string deviceInfo = GetDeviceInfo(obj);

                // Callers read Detail by position: index 0 is the token and index 1 is the JSON.
                ret.Detail.Add(token);
                ret.Detail.Add(deviceInfo);
                ret.Title = "OK";
            }
            catch (Exception)
            {
                // Any exception is reported as this fixed text; its message is not passed on.
                ret.Detail.Add("DB process error.");
            }
            finally
            {
                if (conn != null) conn.Close();
                if (ocmd != null) ocmd.Dispose();
            }
        }
        /// <summary>
        /// Its public fields become the JSON keys when serialized, e.g. {"cid":"7","cname":"",...}.
        /// </summary>
        public class DeviceInfoObj
        {
            public string cid;
            public string cname;
            public string cprolen;
            public string assetid;
            public string bbid;
        }
        /// <summary>
        /// Builds a string of exactly length decimal digits from cryptographic random bytes,
        /// drawing one byte at a time. Bytes 250 to 255 are discarded, so the remaining 250 values
        /// cover each digit 25 times and byte % 10 is uniform: byte 137 adds '7', while byte 252 is
        /// skipped and another is drawn. Leading zeros are kept, so the token must be handled as a
        /// string.
        /// </summary>
        private static string GetTokenString(int length)
        {
            StringBuilder builder = new StringBuilder(length);
            byte[] buf = new byte[1];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                while (builder.Length < length)
                {
                    rng.GetBytes(buf);
                    if (buf[0] < 250) builder.Append((char)('0' + buf[0] % 10));
                }
            }
            return builder.ToString();
        }
        /// <summary>
        /// Serializes with JavaScriptSerializer; null fields appear as null in the JSON.
        /// </summary>
        string GetDeviceInfo(DeviceInfoObj obj)
        {
            JavaScriptSerializer jSS = new JavaScriptSerializer();
            string jsonString = jSS.Serialize(obj);
            return jsonString;
        }
    }
}
