/*
 * Handles daily log uploads and daily log type lookups for a device number. An upload checks the
 * input, verifies the user through BasicUserPro.CheckUser, turns the JSON into DailyLogObject
 * entries with Json.GetList, inserts each one on its own connection, and hands the last error
 * message to Info.GetResult. The lookup builds SQL with DataSql, runs it through DbProcess and
 * adds one JSON string per row to the result.
 */
using FrimsFormDataLib.frims;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Web.Script.Serialization;

namespace FrimsFormDataLib.model
{
    public class DailyLogTypeProcess
    {
        /// <summary>
        /// Set by CheckUser during UploadDailyLog; no other code in this class reads it.
        /// </summary>
        private BasicUserInfo userObj;
        public Result UploadDailyLog(string cellno, string data)
        {
            Result rt = new Result();
            if (string.IsNullOrEmpty(data))
            {
                rt.Detail.Add("Input Data is null or empty.");
                return rt;
            }


            BasicUserPro uhp = new BasicUserPro();
            // CheckUser reports a rejected user by adding messages to rt.Detail, so a non-empty
            // Detail ends the upload here.
            uhp.CheckUser(rt, cellno, out userObj);
            if (rt.Detail.Count > 0)
            {
                return rt;
            }

            string logStr = null;
            string uploadStr = "OK";
            try
            {
                List<DailyLogObject> list = Json.GetList<DailyLogObject>(data);
                foreach (var obj in list)
                {
                    // The ?? keeps the earlier message when an insert returns null, so logStr ends
                    // as the most recent failure even if later entries succeed. Every entry is
                    // tried, whatever happened to the ones before it.
                    logStr = InsertDailyLogPro(obj) ?? logStr;
                }
            }
            catch (Exception ex)
            {
                // A parse failure in Json.GetList happens before the loop, so in that case no
                // entry is inserted.
                logStr = "Upload Daily Log Error: " + ex.Message;
            }
            rt = Info.GetResult(logStr, uploadStr);
            return rt;
        }

        public Result GetDailyLogType(string tel)
        {
            Result rt = new Result();
            if (string.IsNullOrEmpty(tel))
            {
                rt.Detail.Add("The Pin is null or empty.");
                return rt;
            }

            DataSql sql = new DataSql();
            string strSql = sql.GetDailyLogTypeSql(tel);
            DbProcess db = new DbProcess();
            DataTable dt;
            // GetData returns null on success and fills dt; any non-null text is treated as a
            // failure.
            string strError = db.GetData(Info.db_con, strSql, out dt);
            if (strError != null)
            {
                rt.Detail.Add("The DB operation error.");
                return rt;
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                rt.Detail.Add("No Daily Log Type Data for Pin.");
                return rt;
            }
            // Title is set to "OK" only when at least one type row was found.
            rt.Title = "OK";
            foreach (DataRow dr in dt.Rows)
            {
                DailyLogTypeObject obj = GetDailyLogType(dr);
                string s = DailyLogType(obj);
                rt.Detail.Add(s);
            }
            return rt;
        }

        private DailyLogTypeObject GetDailyLogType(DataRow dr)
        {
            DailyLogTypeObject obj = new DailyLogTypeObject();
            obj.Dlt_Id = dr["DLT_ID"].ToString().TrimEnd();
            obj.Dlt_Name = dr["DLT_Name"].ToString().TrimEnd();
            obj.Dlt_Name_Fr = dr["DLT_Name_Fr"].ToString().TrimEnd();
            obj.Dlt_Status = dr["DLT_Status"].ToString().TrimEnd();
            obj.Dlt_Note = dr["DLT_Note"].ToString().TrimEnd();
            obj.Cust_Id = dr["Cust_ID"].ToString().TrimEnd();
            return obj;
        }

        private string DailyLogType(DailyLogTypeObject obj)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string str = serializer.Serialize(obj);
            return str;
        }

        /// <summary>
        /// Opens a new connection for each entry and returns null on success or a fixed message on
        /// failure. When the connection cannot be opened, the exception text is stored in result
        /// but the fixed connection message is returned instead.
        /// </summary>
        public string InsertDailyLogPro(DailyLogObject obj)
        {
            string result = null;
            OdbcCommand oCmd = null;
            using (var conn = new OdbcConnection(Info.db_con))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return "FRIMS Database Connection Error.";
                }
                try
                {
                    // DlStamp is converted by DateTimeConvert, and DL_Day is that converted time
                    // as yyyyMMdd. DL_AddDate, by contrast, uses the server's local clock.
                    DateTime dt = DateTimeConvert.ConvertJavaMiliSecondToUtcDateTime(obj.DlStamp);
                    string strDl = dt.ToString("yyyyMMdd");
                    
                    // ODBC binds the ? placeholders by position, so the Parameters.Add calls below
                    // must keep this column order; the parameter names are only labels.
                    oCmd = new OdbcCommand("INSERT INTO Brims.dbo.DailyLog (DL_Pin,DL_User,DL_Name,DL_App,DL_Type,DL_Mode,DL_Day,DL_Stamp,DL_AddDate,DL_Note) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", conn);
                    oCmd.Parameters.Add("@DL_Pin", OdbcType.VarChar, 16).Value = obj.DlPin;
                    oCmd.Parameters.Add("@DL_User", OdbcType.VarChar, 16).Value = obj.DlUser;
                    oCmd.Parameters.Add("@DL_Name", OdbcType.VarChar, 30).Value = obj.DlName;
                    oCmd.Parameters.Add("@DL_App", OdbcType.Int).Value = obj.DlApp;
                    oCmd.Parameters.Add("@DL_Type", OdbcType.Int).Value = obj.DlType;
                    oCmd.Parameters.Add("@DL_Mode", OdbcType.Int).Value = obj.DlMode;
                    oCmd.Parameters.Add("@DL_Day", OdbcType.VarChar, 8).Value = strDl;
                    oCmd.Parameters.Add("@DL_Stamp", OdbcType.DateTime).Value = dt;
                    oCmd.Parameters.Add("@DL_AddDate", OdbcType.DateTime).Value = System.DateTime.Now;
                    oCmd.Parameters.Add("@DL_Note", OdbcType.VarChar, 200).Value = obj.DlNote;
                    oCmd.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    result = "Error for saving Daily Log Data into FRIMS Database.";
                }
                finally
                {
                    if (oCmd != null) oCmd.Dispose();
                }
                return result;
            }
        }
    }
}
