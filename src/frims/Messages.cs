/*
 * Delivers pending messages to a device. GetMessages checks the caller's token with
 * DBUtil.CheckToken and selects the messages addressed to that asset through GetMessagesFromDB.
 * Each row is mapped to a Messages object, and the list is returned as JSON in Result.Detail.
 * Every returned message then has its Msg_SendTime stamped with the current UTC time. The select
 * keeps only rows whose Msg_SendTime is not later than Msg_TimeStamp, so the stamp stops a message
 * from being sent again until its timestamp is moved to or past the new send time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Text;
using FrimsFormDataLib.DB;


namespace FrimsFormDataLib.frims
{
    /// <summary>
    /// One message as serialized for the device; Msg_TimeStamp holds the millisecond value from
    /// Utilities.ConvertUtcDateTimeToJavaMiliSecond rather than a date.
    /// </summary>
    public class Messages
    {
        public long Msg_ID;
        public long Msg_From;
        public long Msg_To;
        public long OD_ID;
        public string User;
        public string Msg_Short;
        public string Msg_Info;
        public bool Msg_Urgent;
        public long Msg_TimeStamp;
    }

    public class MessageDataPro
    {
        /// <summary>
        /// Title becomes "OK" only when at least one message was found. An empty result leaves
        /// Title unset and Detail empty, and token or query errors go into Detail alone. A failure
        /// while stamping send times is added after the JSON, with Title still "OK".
        /// </summary>
        public Result GetMessages(string str1, int int1)
        {
            Result ret = new Result();
            string assetId = "";
            string tel = "";
            List<Messages> list;

            string err = DBUtil.CheckToken(str1, int1, out assetId, out tel);
            if (err != "OK")
            {
                ret.Detail.Add(err);
                return ret;
            }

            err = GetMessagesFromDB(assetId, out list);
            if (err != "OK")
            {
                ret.Detail.Add(err);
                return ret;
            }

            if (list != null && list.Count > 0)
            {
                string msgStr = GetMessagesString(list);
                ret.Title = "OK";
                ret.Detail.Add(msgStr);

                err = SaveSendTime(list);
                if (err != "OK")
                {
                    ret.Detail.Add(err);
                }
            }
            return ret;
        }
        /// <summary>
        /// The list is never null on return; on error it is empty. A non-null return from
        /// DbProcess.GetData is treated as error text.
        /// </summary>
        public string GetMessagesFromDB(string assetId, out List<Messages> list)
        {
            Info.msg = "OK";
            list = new List<Messages>();

            try
            {
                DataTable dt;

                DbProcess db = new DbProcess();

                string sql = GetSelectMessagesSql(assetId);

                string err = db.GetData(Info.db_con, sql, out dt);
                if (err != null) Info.msg = "Error" + err;
                else
                {
                    list = SetMessagesList(dt);

                }
            }
            catch (Exception e)
            {
                Info.msg = "Error" + e.Message;
            }
            finally
            {
            }
            return Info.msg;
        }

        string GetMessagesString(List<Messages> list)
        {
            string msgs = "";
            if (list.Count > 0)
            {
                msgs = Json.Serialize(list);
            }
            return msgs;
        }

        string GetSelectMessagesSql(string assetId)
        {
            StringBuilder builder = new StringBuilder(4);
            builder.Append("select A.Msg_ID, A.Msg_From, B.Asset_User, A.Msg_Short, A.Msg_Info, A.Msg_TimeStamp, A.Msg_Urgent");
            builder.Append(" from Messages as A, Asset as B where A.Msg_To=");
            builder.Append("'");
            // Single quotes are doubled so the id stays inside the quoted literal; for example,
            // O'B becomes 'O''B'. A null id is compared as the empty string.
            builder.Append((assetId ?? "").Replace("'", "''"));
            builder.Append("' and A.Msg_SendTime<=A.Msg_TimeStamp and A.Msg_From=B.Asset_ID");
            return builder.ToString();
        }
        public List<Messages> SetMessagesList(DataTable dt)
        {
            List<Messages> list = new List<Messages>();

            foreach (DataRow dr in dt.Rows)
            {
                Messages messages = new Messages();
                SetMessagesDetail(dr, messages);
                list.Add(messages);
            }
            return list;

        }
        
        /// <summary>
        /// Columns are read by name, so the select in GetSelectMessagesSql must keep these names.
        /// Asset_User is the sender's user name taken from the join on Msg_From.
        /// </summary>
        public void SetMessagesDetail(DataRow dr, Messages obj)
        {
            obj.Msg_ID = (long)Utilities.GetValue(dr, "Msg_ID"); 
            obj.Msg_From = (long)Utilities.GetValue(dr, "Msg_From"); 
            obj.User = (string)Utilities.GetValue(dr, "Asset_User"); 
            obj.Msg_Short = (string)Utilities.GetValue(dr, "Msg_Short"); 
            obj.Msg_Info = (string)Utilities.GetValue(dr, "Msg_Info"); 
            obj.Msg_TimeStamp = Utilities.ConvertUtcDateTimeToJavaMiliSecond(Utilities.GetDateTime(dr, "Msg_TimeStamp")); 
            obj.Msg_Urgent = (bool)Utilities.GetValue(dr, "Msg_Urgent");
        }

        /// <summary>
        /// Runs one UPDATE per message over a single connection. The first failure stops the loop
        /// while earlier updates stay, and the exception text is returned without the "Error"
        /// prefix.
        /// </summary>
        public string SaveSendTime(List<Messages> list)
        {
            string msg = "OK";
            OdbcConnection conn = null;
            OdbcCommand ocmd = null;

            try
            {
                conn = new OdbcConnection(Info.db_con);
                conn.Open();

                foreach(Messages obj in list)
                {
                    string sql = GetUpdateMessagesSendTimeSql(obj);

                    ocmd = new OdbcCommand(sql, conn);
                    ocmd.ExecuteNonQuery();
                    ocmd.Dispose();
                }
            }
            catch (Exception e)
            {
                msg = e.Message;
            }
            finally
            {
                if (conn != null) conn.Close();
                if (ocmd != null) ocmd.Dispose();
            }
            return msg;
        }

        string GetUpdateMessagesSendTimeSql(Messages obj)
        {
            StringBuilder builder = new StringBuilder(5);
            // The id goes in as a quoted literal and the time as UTC yyyy-MM-dd HH:mm:ss.
            builder.Append("update Messages set Msg_SendTime='");
            builder.Append(DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            builder.Append("' where Msg_ID='");
            builder.Append(obj.Msg_ID);
            builder.Append("'");
            return builder.ToString();
        }

    }//end of class
}//end of namespace
