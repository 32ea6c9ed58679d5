/*
 * Stores one weight record, sent as JSON, into Brims.dbo.WtData. UploadWtData validates the phone
 * number with BasicUserPro.CheckUser, which fills the userObj field, then deserializes data into
 * WtData and calls SaveWtDataOnFrims. That call returns null on success or a message on failure,
 * and Info.GetResult turns it, together with "OK", into the Result.
 */
using System.Data.Odbc;
using System.Web.Script.Serialization;
using FrimsFormDataLib.frims;

namespace FrimsFormDataLib.model
{
    public class WtPro
    {
        /// <summary>
        /// Deserialization target for the uploaded JSON. Every field except upData is bound to a
        /// WtData column.
        /// </summary>
        public class WtData 
        {
            public string prono;
            public string weight;
            public string pcs;
            public string skid;
            public string uuid;
            public string trmNo;
            public string user;
            public string status;
            public string upData;
        }
        /// <summary>
        /// Filled by CheckUser in UploadWtData. SaveWtDataOnFrims reads Cust_ID from it, so it must
        /// run after the check.
        /// </summary>
        BasicUserInfo userObj;
        public Result UploadWtData(string cellno, string data)
        {
            Result ret = new Result();
            BasicUserPro iPro = new BasicUserPro();

            iPro.CheckUser(ret, cellno, out userObj);
            if (ret.Detail.Count > 0) {
                return ret;
            }

            string strRet=null;
            string okString = "OK";
            
            // Deserialization and save exceptions are caught here and become a message that starts
            // with the upload error text.
            try
            {
                JavaScriptSerializer js = new JavaScriptSerializer();                
                WtData wtData = js.Deserialize<WtData>(data);

                strRet = SaveWtDataOnFrims(cellno, wtData, data);
            }
            catch (System.Exception exception)
            {
                strRet = "Upload Weight Data Error: " + exception.Message;
            }

            ret = Info.GetResult(strRet, okString);
            
            return ret;
        }

        /// <summary>
        /// Returns null when the row is inserted, otherwise a fixed message. The exception, the SQL
        /// and the raw JSON go only to the log. WT_AddDate and WT_AddTime use local time as
        /// yyyyMMdd and HHmmss, while the other upload classes use UTC timestamps.
        /// </summary>
        string SaveWtDataOnFrims(string cellno, WtData obj, string data)
        {
            string msgError = null;
            System.DateTime now = System.DateTime.Now;
            string strDate = now.ToString("yyyyMMdd");
            string strTime = now.ToString("HHmmss");
            string sql = "INSERT INTO Brims.dbo.WtData (Cust_ID, WT_Phone, WT_Guid, WT_ProNo, WT_Pcs, WT_Skid, WT_Wgt, WT_Terminal, WT_User, WT_Status, WT_AddDate, WT_AddTime) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";

            using (OdbcConnection MyConnection = new OdbcConnection(Info.db_con))
            {
                OdbcCommand MyCommand = null;
                try
                {
                    MyConnection.Open();
                }
                catch (System.Exception exx) {
                    Log.WriteLog("Error: " + exx.Message);
                    Log.WriteLog(sql);
                    Log.WriteLog(data);
                    return "FRIMS Database Connection Error."; }

                try
                {                
                    MyCommand = new OdbcCommand(sql, MyConnection);
                    // Parameters bind to the ? marks by order, so this list must follow the
                    // INSERT's column order; null fields are sent as empty strings.
                    MyCommand.Parameters.AddWithValue("@Cust_ID", userObj.Cust_ID ?? string.Empty);
                    MyCommand.Parameters.AddWithValue("@WT_Phone", cellno ?? string.Empty);
                    MyCommand.Parameters.AddWithValue("@WT_Guid", obj.uuid ?? string.Empty);
                    MyCommand.Parameters.AddWithValue("@WT_ProNo", obj.prono ?? string.Empty);
                    MyCommand.Parameters.AddWithValue("@WT_Pcs", obj.pcs ?? string.Empty);
                    MyCommand.Parameters.AddWithValue("@WT_Skid", obj.skid ?? string.Empty);
                    MyCommand.Parameters.AddWithValue("@WT_Wgt", obj.weight ?? string.Empty);
                    MyCommand.Parameters.AddWithValue("@WT_Terminal", obj.trmNo ?? string.Empty);
                    MyCommand.Parameters.AddWithValue("@WT_User", obj.user ?? string.Empty);
                    MyCommand.Parameters.AddWithValue("@WT_Status", obj.status ?? string.Empty);
                    MyCommand.Parameters.AddWithValue("@WT_AddDate", strDate);
                    MyCommand.Parameters.AddWithValue("@WT_AddTime", strTime);
                    MyCommand.ExecuteNonQuery();
                }
                catch (System.Exception ex)
                {
                    Log.WriteLog("Error: " + ex.Message);
                    Log.WriteLog(sql);
                    Log.WriteLog(data);
                    msgError = "Error for FRIMS Database Set Data Operation."; 
                }
                finally
                {
                    if (MyCommand != null)
                        MyCommand.Dispose();
                }
            }
            return msgError;
        }
    }
}
