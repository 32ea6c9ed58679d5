/*
 * Accepts an encrypted identity plus a JSON batch of scan records and queues each record as a row
 * in Brims.dbo.UptoScanOrdAS400. UploadData checks that the three inputs are non-empty and
 * decrypts app and para with Encryption.Keys.Key. It then verifies the decrypted value against the
 * checksum through DBUtil.CheckSum and validates the user with BasicUserPro.CheckUser, which fills
 * the userObj field. Only then does UploadScanData deserialize the records and insert them one by
 * one. Input and insert failures are reported as JSON strings with Key, Id and Msg.
 */
using System.Collections.Generic;
using System.Data.Odbc;
using System.Web.Script.Serialization;
using System;
using Encryption.Keys;
using FrimsFormDataLib.frims;
using FrimsFormDataLib.DB;

namespace FrimsFormDataLib.model
{
    public class ScanDataPro
    {
        /// <summary>
        /// Set by CheckUser in UploadData and read by SaveOrderUpdateInBrims for Cust_ID, so the
        /// upload must follow that call.
        /// </summary>
        BasicUserInfo userObj;
        public Result UploadData(string app, string para, string data)
        {
            Result ret = new Result();
            BasicUserPro iPro = new BasicUserPro();
            if (String.IsNullOrEmpty(app))
            {
                ret.Detail.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"App is null or empty.\"}");
                return ret;
            }

            if (String.IsNullOrEmpty(para))
            {
                ret.Detail.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Para is null or empty.\"}");
                return ret;
            }

            if (String.IsNullOrEmpty(data))
            {
                ret.Detail.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Data is null or empty.\"}");
                return ret;
            }

            string strDa = "";
            string strCsm = "0";
            // Both decryptions share one catch, so a failure in either one yields the same format
            // message.
            try
            {
                Encryption.Keys.Key key = new Encryption.Keys.Key();
                strDa = key.Decryption(256, app);
                strCsm = key.Decryption(128, para);
            }
            catch
            {
                ret.Detail.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Input Data is wrong format.\"}");
                return ret;
            }

            bool flag = DBUtil.CheckSum(strDa, Utilities.getInteger(strCsm));
            if (!flag)
            {
                ret.Detail.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Input Data is wrong format.\"}");
                return ret;
            }

            // The messages CheckUser adds are plain text, unlike the JSON messages above.
            iPro.CheckUser(ret, strDa, out userObj);
            if (ret.Detail.Count > 0)
            {
                return ret;
            }

            List<string> list = UploadScanData(data);

            return Info.GetResult(list);
        }


        public string GetScanData(ScanDataObj obj)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();

            string rtnString = js.Serialize(obj);

            return rtnString;
        }

        public ScanDataObj GetScanDataObj(string data)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();

            ScanDataObj obj = js.Deserialize<ScanDataObj>(data);
            return obj;
        }

        public List<ScanDataObj> GetScanData(string data)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();

            List<ScanDataObj> list = js.Deserialize<List<ScanDataObj>>(data);

            return list;
        }

        List<string> UploadScanData(string data)
        {
            List<ScanDataObj> list = GetScanData(data);
            List<string> restList = SaveOrderUpdateInBrims(list);
            return restList;
        }

        /// <summary>
        /// Opens one connection for the whole batch. If it cannot open, one DB error entry is
        /// returned and nothing is inserted. Each record is inserted on its own, with the customer
        /// id as UA_TYPE, its JSON as UA_Data and the UTC time. A failed record adds an entry with
        /// its JSON-escaped Qsaord and exception text, and the loop continues. An empty result
        /// means no insert failed.
        /// </summary>
        List<string> SaveOrderUpdateInBrims(List<ScanDataObj> list)
        {
            List<string> restList = new List<string>();
            string errMsg = null;
            using (OdbcConnection MyConnection = new OdbcConnection(Info.db_con))
            {
                try
                {
                    MyConnection.Open();
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                    restList.Add("{\"Key\":\"DB\",\"Id\":\"0\",\"Msg\":\"FRIMS Database Connection Error.\"}");
                    return restList;
                }

                string cid = userObj.Cust_ID;

                foreach (ScanDataObj obj in list)
                {
                    OdbcCommand MyCommand = null;
                    try
                    {
                        string assSql = GetSaveScanDataSql();
                        MyCommand = new OdbcCommand(assSql, MyConnection);
                        MyCommand.Parameters.AddWithValue("@UA_TYPE", cid ?? string.Empty);
                        MyCommand.Parameters.AddWithValue("@UA_Data", GetScanData(obj));
                        MyCommand.Parameters.AddWithValue("@UA_DATE", DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
                        MyCommand.ExecuteNonQuery();
                        MyCommand.Dispose();
                    }
                    catch (Exception ex)
                    {
                        restList.Add("{\"Key\":\"DB\",\"Id\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(obj.Qsaord) + "\",\"Msg\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(ex.Message) + "\"}");
                    }
                    finally
                    {
                        if (MyCommand != null)
                            MyCommand.Dispose();
                    }
                }
            }
            return restList;
        }


        /// <summary>
        /// The ? placeholders bind by position, so only the order of the parameters added above
        /// matters, not their names.
        /// </summary>
        string GetSaveScanDataSql()
        {
            string strSql1 = "insert into Brims.dbo.UptoScanOrdAS400 (UA_TYPE, UA_Data, UA_DATE) values (?, ?, ?)";
            return strSql1;
        }
    }
}
