/*
 * Stores a batch of id/value pairs sent as JSON, together with para and the current user's
 * customer id. UploadOrdExtrSvcData checks the inputs and the user, and Uoload parses the list.
 * The inserts, built by DataSql, then run in one transaction on one connection. Errors are
 * returned as JSON-shaped strings with Key, Id and Msg fields.
 */
using FrimsFormDataLib.frims;
using System;
using System.Collections.Generic;
using System.Data.Odbc;

namespace FrimsFormDataLib.model
{
    /// <summary>
    /// One element of the JSON array in data, read by Json.GetList.
    /// </summary>
    public class OrdExtrSvcDataObject
    {
        public string id { get; set; }
        public string value { get; set; }
    }

    public class OrdExtrSvcDProcess
    {
        /// <summary>
        /// Set by CheckUser in UploadOrdExtrSvcData. GetInsertExtrSvcSqls reads its Cust_ID, so
        /// calling Uoload before any check on this instance would meet a null user.
        /// </summary>
        private BasicUserInfo userObj;
        public Result UploadOrdExtrSvcData(string cellno, string data, string para)
        {
            Result result_final = new Result();
            if (String.IsNullOrEmpty(data))
            {
                result_final.Detail.Add("The Data is null or empty.");
            }
            else if (String.IsNullOrEmpty(para))
            {
                result_final.Detail.Add("The Para is null or empty.");
            }
            else
            {
                BasicUserPro checkUser = new BasicUserPro();
                checkUser.CheckUser(result_final, cellno, out userObj);
                if (result_final.Detail.Count > 0)
                {
                    return result_final;
                }

                // tmpList is empty on success; otherwise each entry is one error message.
                List<string> tmpList = Uoload(data, para);
                result_final = Info.GetResult(tmpList);

            }
            return result_final;
        }

        public List<string> Uoload(string data, string para)
        {
            List<string> list = new List<string>();
            List<OrdExtrSvcDataObject> dataList = Json.GetList<OrdExtrSvcDataObject>(data);
            // A null or empty list stops here with a single DATA error, and no connection is
            // opened.
            if (dataList == null || dataList.Count == 0)
            {
                list.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Order Extrs Service Data format Error.\"}");
                return list;
            }

            list = UploalOrdExtrSvcData(dataList, para);
            return list;
        }

        private List<string> UploalOrdExtrSvcData(List<OrdExtrSvcDataObject> list, string para)
        {
            List<string> msgList = new List<string>();
            string msg = null;
            using (OdbcConnection con = new OdbcConnection(Info.db_con))
            {
                try
                {
                    con.Open();
                }
                catch (Exception ex)
                {
                    msg = ex.Message;
                    msgList.Add("{\"Key\":\"DB\",\"Id\":\"0\",\"Msg\":\"FRIMS Database Connection Error.\"}");
                    return msgList;
                }
                // Only the first failing statement's message is reported. para, JSON-string
                // escaped, is used as its Id.
                msg = InsertExtrSvcPro(con, list, para);
                if (msg != null)
                {
                    msgList.Add("{\"Key\":\"DB\",\"Id\":\""+System.Web.HttpUtility.JavaScriptStringEncode(para)+"\",\"Msg\":\"" + msg + "\"}");

                }
            }

            return msgList;

        }

        /// <summary>
        /// Runs the statements in order and stops at the first one that SetData reports as failed.
        /// Example: with three statements and a failure on the second, the third never runs and the
        /// rollback removes the first. The second statement's message is returned.
        /// </summary>
        private string InsertExtrSvcPro(OdbcConnection conn, List<OrdExtrSvcDataObject> list, string para)
        {
            string msg = null;
            List<string> sqlList = GetInsertExtrSvcSqls(list, para);
            DbProcess db = new DbProcess();
            // One transaction, so a failed row leaves none of the upload's rows behind.
            db.SetData(conn, "BEGIN TRANSACTION");
            foreach (string sql in sqlList)
            {
                msg = db.SetData(conn, sql);
                if (msg != null)
                {
                    break;
                }
            }
            db.SetData(conn, msg == null ? "COMMIT TRANSACTION" : "ROLLBACK TRANSACTION");
            return msg;

        }

        private List<string> GetInsertExtrSvcSqls(List<OrdExtrSvcDataObject> list, string para)
        {
            List<string> sqlList = new List<string>();
            DataSql dSql = new DataSql();
            // One timestamp in server local time is taken before the loop, so every row of the
            // upload gets the same value.
            string dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            foreach (OrdExtrSvcDataObject obj in list)
            {
                string sql = dSql.GetInsertExtrSvcSql(para, obj.id, obj.value, dt, userObj.Cust_ID);
                sqlList.Add(sql);
            }
            return sqlList;
        }








    }















}
