/*
 * Records order events from the client. Lists of order ids get a timestamp row in OrderGetTime or
 * OrderDeleteTime, and JSON status updates change OrderDetail and add OrderSubmitData rows. The
 * cell-number methods go through BasicUserPro.CheckUser, while the status methods check a token
 * with DBUtil.CheckToken. Status updates run GetOrderUpdateObjList, then SaveStatus with its SQL
 * builders, then SaveOrderUpdate.Save, but only when SaveStatus returned "OK". No transaction is
 * opened here, so a failure leaves the earlier statements in place.
 */
using FrimsFormDataLib;
using FrimsFormDataLib.DB;
using FrimsFormDataLib.frims;
using FrimsFormDataLib.model;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Text;

namespace FrimsFormDataLib.model
{
    /// <summary>
    /// One order update, filled by Json.GetList or by the comma parser GetOrderUpdateObj. status,
    /// arrived, completed and departed are compared as text against "2" and "1".
    /// </summary>
    public class OrderUpdateObj
    {
        public string id;
        public string status;
        public string arrived;
        public string completed;
        public string departed;
        public DateTime updatetime;
        /// <summary>
        /// Starts empty, so an update without submitted values skips the OrderSubmitData inserts.
        /// </summary>
        public List<SubmitDatas> datas = new List<SubmitDatas>();
        public string departid;
        public string orderno;
        public string seqid;
        public string type;
    }

    public class OrderUpdatePro
    {
        private BasicUserInfo userObj;

        /// <summary>
        /// data is a comma-separated list of order ids, e.g. "12,34", each stored with the current
        /// UTC time. msg is null on success, and then the result carries only "OK".
        /// </summary>
        public Result UploadGetOrderData(string cellno, string data)
        {
            Result result_final = new Result();
            if (String.IsNullOrEmpty(data))
            {
                result_final.Detail.Add("Input Data is null or empty.");
            }
            else
            {
                BasicUserPro checkUser = new BasicUserPro();
                checkUser.CheckUser(result_final, cellno, out userObj);
                if (result_final.Detail.Count > 0)
                {
                    return result_final;
                }

                string msg = null;
                string final = "OK";
                try
                {
                    msg = UploadGetOrderData(data);
                }
                catch (Exception ex)
                {
                    msg = "Upload Daily Log Error: " + ex.Message;
                }
                result_final = Info.GetResult(msg, final);
            }
            return result_final;
        }

        public Result UploadDeleteOrder(string cellno, string data)
        {
            Result result_final = new Result();
            if (String.IsNullOrEmpty(data))
            {
                result_final.Detail.Add("Input Data is null or empty.");
            }
            else
            {
                BasicUserPro checkUser = new BasicUserPro();
                checkUser.CheckUser(result_final, cellno, out userObj);
                if (result_final.Detail.Count > 0)
                {
                    return result_final;
                }

                string msg = null;
                string final = "OK";
                try
                {
                    msg = UploadDeleteOrderData(data);
                }
                catch (Exception ex)
                {
                    msg = "Upload Daily Log Error: " + ex.Message;
                }
                result_final = Info.GetResult(msg, final);
            }
            return result_final;
        }

        /// <summary>
        /// Opens one connection and inserts one row per id. A non-numeric or empty id makes
        /// Convert.ToInt64 throw, which ends the loop with that exception's message while rows for
        /// earlier ids stay stored. For example, "12,x" stores 12 and returns the FormatException
        /// text. Each pass overwrites msg, so otherwise the result is the last id's SetData return.
        /// </summary>
        private string UploadGetOrderData(string data)
        {
            string msg = null;
            DbProcess rep = new DbProcess();

            try
            {
                using (OdbcConnection con = new OdbcConnection(Info.db_con))
                {
                    try
                    {
                        con.Open();
                        DateTime dt = DateTime.Now.ToUniversalTime();
                        string[] data_arr = data.Split(',');
                        foreach (string ss in data_arr)
                        {
                            long lng = Convert.ToInt64(ss);
                            string sql_text = GetOrdGetQL(lng, dt);
                            msg = rep.SetData(con, sql_text);
                        }



                    }
                    catch (Exception ex)
                    {
                        msg = ex.Message;
                    }
                }
            }
            catch (Exception ex1)
            {
                msg = ex1.Message;
            }
            return msg;

        }

        /// <summary>
        /// The INSERT has no column list, so it depends on OrderGetTime's column order. The id is
        /// written as a quoted literal next to the quoted yyyy-MM-dd HH:mm:ss time.
        /// </summary>
        private string GetOrdGetQL(long lng_id, DateTime dt_get)
        {
            StringBuilder strb = new StringBuilder();

            strb.Append("INSERT INTO Brims.dbo.OrderGetTime VALUES ('");
            strb.Append(lng_id);
            strb.Append("', '");
            strb.Append(dt_get.ToString("yyyy-MM-dd HH:mm:ss"));
            strb.Append("')");

            return strb.ToString();
        }

        /// <summary>
        /// Same loop as UploadGetOrderData, writing to OrderDeleteTime. It stops at the first
        /// unparsable id; otherwise it returns the last SetData result.
        /// </summary>
        public string UploadDeleteOrderData(string data)
        {
            string msg = null;
            DbProcess rep = new DbProcess();

            try
            {
                using (OdbcConnection con = new OdbcConnection(Info.db_con))
                {
                    try
                    {
                        con.Open();
                        DateTime dt = DateTime.Now.ToUniversalTime();
                        string[] data_arr = data.Split(',');
                        foreach (string ss in data_arr)
                        {
                            long lng = Convert.ToInt64(ss);
                            string sql_text = GetDeleteOrderSQL(lng, dt);
                            msg = rep.SetData(con, sql_text);
                        }

                    }
                    catch (Exception ex)
                    {
                        msg = ex.Message;
                    }
                }
            }
            catch (Exception ex1)
            {
                msg = ex1.Message;
            }
            return msg;

        }

        /// <summary>
        /// Names OD_ID and OD_Del_Time explicitly; the id and the UTC time are inlined as quoted
        /// text.
        /// </summary>
        private string GetDeleteOrderSQL(long lng_id, DateTime dt_get)
        {
            StringBuilder strb = new StringBuilder();

            strb.Append("INSERT INTO Brims.dbo.OrderDeleteTime (OD_ID, OD_Del_Time) VALUES ('");
            strb.Append(lng_id);
            strb.Append("', '");
            strb.Append(dt_get.ToString("yyyy-MM-dd HH:mm:ss"));
            strb.Append("')");

            return strb.ToString();
        }

        /// <summary>
        /// A failed token check returns its text prefixed with "Error" and an empty final text.
        /// Otherwise the save's outcome fills both slots: null and "OK" on success, and the error
        /// text twice on failure.
        /// </summary>
        public Result UpdateOrderStatus(string str1, int int1, string str2)
        {
            var tokenStatus = "";
            var id = "";

            var checkToken = DBUtil.CheckToken(str1, int1, out tokenStatus, out id);

            if (checkToken != "OK")
            {
                checkToken = "Error" + checkToken;
                return Info.GetResult(checkToken, "");
            }

            // str2 is a JSON array of OrderUpdateObj, processed by SaveStatusProcess.
            checkToken = SaveStatusProcess(str2);
            return Info.GetResult(checkToken == "OK" ? null : checkToken, checkToken);
        }


        /// <summary>
        /// Parses, writes to the database, and only after a fully successful SaveStatus hands the
        /// same objects to SaveOrderUpdate.Save. Any parse error or database message is returned
        /// without calling Save.
        /// </summary>
        public string SaveStatusProcess(string str2)
        {

            List<OrderUpdateObj> listObj = new List<OrderUpdateObj>();
            string final = GetOrderUpdateObjList(str2, listObj);
            if (final != "OK") return final;
            final = SaveStatus(listObj);
            if (final == "OK")
            {
                var save = new SaveOrderUpdate();
                save.Save(listObj);
            }
            return final;

        }

        /// <summary>
        /// Same as UpdateOrderStatus, except that a failed token check's text is returned without
        /// the "Error" prefix.
        /// </summary>
        public Result UpdateStatusTogether(string str1, int int1, string str2)
        {
            var tokenStatus = "";
            var id = "";

            var checkToken = DBUtil.CheckToken(str1, int1, out tokenStatus, out id);

            if (checkToken != "OK")
            {
                return Info.GetResult(checkToken, "");
            }

            checkToken = SaveStatusProcessTogether(str2);

            return Info.GetResult(checkToken == "OK" ? null : checkToken, checkToken);
        }

        /// <summary>
        /// Same steps as SaveStatusProcess: parse, SaveStatus, then Save only on "OK".
        /// </summary>
        private string SaveStatusProcessTogether(string str2)
        {
            List<OrderUpdateObj> listObj = new List<OrderUpdateObj>();
            string final = GetOrderUpdateObjList(str2, listObj);
            if (final != "OK") return final;
            final = SaveStatus(listObj);
            if (final == "OK")
            {
                var save = new SaveOrderUpdate();
                save.Save(listObj);
            }
            return final;
        }



        /// <summary>
        /// Appends the parsed objects to listObj and returns "OK". A null list adds nothing and
        /// still returns "OK", so SaveStatus then writes nothing. Exceptions come back as "Error"
        /// plus the message.
        /// </summary>
        public string GetOrderUpdateObjList(string data, List<OrderUpdateObj> listObj)
        {
            try
            {
                List<OrderUpdateObj> list = Json.GetList<OrderUpdateObj>(data);
                if (list != null) listObj.AddRange(list);
            }
            catch (Exception e)
            {
                return "Error" + e.Message;
            }
            return "OK";
        }

        private string ParserUpdateStatusTogether(List<string> listStr, string str2)
        {
            string final = "OK";
            try
            {

            }
            catch (Exception e)
            {
                final = e.Message;
            }
            return final;
        }



        /// <summary>
        /// Parses the comma form: id, status, arrived, completed and departed, then an Int64 update
        /// time passed to ConvertJavaMiliSecondToUtcDateTime, then optional departid, orderno,
        /// seqid and type. Fewer than six fields is rejected. Seven or eight fields leave the
        /// extras unused, because the three optional fields are read only from nine fields up, and
        /// type only from ten.
        /// </summary>
        private string GetOrderUpdateObj(string str, out OrderUpdateObj obj)
        {
            obj = null;
            string[] strArr = str.Split(',');
            int num = strArr.Length;
            if (num < 6) return "The order update data structure is not correct!";
            Int64 int64;
            try
            {
                int64 = Convert.ToInt64(strArr[5]);
            }
            catch (Exception e)
            {
                return "Error" + e.Message;
            }
            obj = new OrderUpdateObj();
            obj.id = strArr[0];
            obj.status = strArr[1];
            obj.arrived = strArr[2];
            obj.completed = strArr[3];
            obj.departed = strArr[4];
            obj.updatetime = DateTimeConvert.ConvertJavaMiliSecondToUtcDateTime(int64);
            if (num >= 9)
            {
                obj.departid = strArr[6];
                obj.orderno = strArr[7];
                obj.seqid = strArr[8];
            }
            if (num > 9)
            {
                obj.type = strArr[9];
            }

            return "OK";
        }

        /// <summary>
        /// For each object, runs the status update and then one insert per submitted value, all on
        /// one connection. The result goes through the shared static Info.msg, which stays "OK"
        /// unless an exception occurs. An exception stops all remaining work and returns its
        /// message, while earlier statements stay applied.
        /// </summary>
        private string SaveStatus(List<OrderUpdateObj> listObj)
        {
            Info.msg = "OK";
            OdbcConnection odbcConnection = null;
            OdbcCommand odbcCommand = null;
            try
            {
                odbcConnection = new OdbcConnection(Info.db_con);
                odbcConnection.Open();
                foreach (OrderUpdateObj obj in listObj)
                {
                    List<object> updateValues = new List<object>();
                    string updateSql = GetUpdateOrderStatusSql(obj, updateValues);
                    // With no status field set the update has no set clause and no value.
                    if (updateValues.Count > 0)
                    {
                        odbcCommand = new OdbcCommand(updateSql, odbcConnection);
                        AddParameters(odbcCommand, updateValues);
                        odbcCommand.ExecuteNonQuery();
                        odbcCommand.Dispose();
                    }

                    foreach (SubmitDatas smData in obj.datas)
                    {
                        List<object> insertValues = new List<object>();
                        string insertSql = BatchGetOrderSubmitSql(obj, smData, insertValues);
                        odbcCommand = new OdbcCommand(insertSql, odbcConnection);
                        AddParameters(odbcCommand, insertValues);
                        odbcCommand.ExecuteNonQuery();
                        odbcCommand.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Info.msg = ex.Message;
            }
            finally
            {
                // Closes the connection, and disposes the last command even when a statement threw
                // before its own Dispose.
                if (odbcConnection != null) odbcConnection.Close();
                if (odbcCommand != null) odbcCommand.Dispose();
            }
            return Info.msg; ;
        }

        /// <summary>
        /// Binds each value to the next ? in order; null becomes an empty string.
        /// </summary>
        private void AddParameters(OdbcCommand command, List<object> values)
        {
            foreach (object value in values)
            {
                command.Parameters.AddWithValue("?", value ?? String.Empty);
            }
        }

        /// <summary>
        /// Chooses one branch by priority: status "2" first, then departed, then completed, then
        /// arrived. The status "2" branch does not read the three flags. Each branch writes its
        /// timestamp and OD_UpdateTime with where OD_ID=?, adding one id to values per placeholder.
        /// The departed and completed branches may append ';'-separated statements that fill
        /// OD_Comp_Date or OD_Arrived only while still NULL or 1900-01-01. Example: departed,
        /// completed and arrived all "1" gives three statements and values [id, id, id].
        /// </summary>
        private string GetUpdateOrderStatusSql(OrderUpdateObj obj, List<object> values)
        {
            DateTime dtUpdate = obj.updatetime;
            DateTime dtSend = dtUpdate.AddMinutes(1);
            StringBuilder strB = new StringBuilder();
            strB.Append("update OrderDetail set ");
            if (obj.status == "2")
            {
                strB.Append("OD_Status='2', OD_Ready_At='");
                strB.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                SetLatterHalfStatusSql(obj, strB, dtUpdate, dtSend, values);
            }
            else if (obj.departed == "1")
            {
                strB.Append("OD_Status='3', OD_SubStatus='3', OD_Departed='");
                strB.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                SetLatterHalfStatusSql(obj, strB, dtUpdate, dtSend, values);
                if (obj.completed == "1")
                {
                    // Fills the completion time only if none was recorded yet, so an earlier
                    // completion time is kept.
                    strB.Append(";update OrderDetail set ");
                    strB.Append("OD_Comp_Date='");
                    strB.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                    strB.Append("' where (OD_Comp_Date='1900-01-01 00:00:00.000' or OD_Comp_Date is NULL) and OD_ID=?");
                    values.Add(obj.id);
                }
                if (obj.arrived == "1")
                {
                    strB.Append(";update OrderDetail set ");
                    strB.Append("OD_Arrived='");
                    strB.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                    strB.Append("' where (OD_Arrived='1900-01-01 00:00:00.000' or OD_Arrived is NULL) and OD_ID=?");
                    values.Add(obj.id);
                }
            }
            else if (obj.completed == "1")
            {
                strB.Append("OD_SubStatus='2', OD_Comp_Date='");
                strB.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                SetLatterHalfStatusSql(obj, strB, dtUpdate, dtSend, values);
                if (obj.arrived == "1")
                {
                    strB.Append(";update OrderDetail set ");
                    strB.Append("OD_Arrived='");
                    strB.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                    strB.Append("' where (OD_Arrived='1900-01-01 00:00:00.000' or OD_Arrived is NULL) and OD_ID=?");
                    values.Add(obj.id);
                }
            }
            else if (obj.arrived == "1")
            {
                strB.Append("OD_SubStatus='1', OD_Arrived='");
                strB.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                SetLatterHalfStatusSql(obj, strB, dtUpdate, dtSend, values);
            }
            string sqlStr = strB.ToString();
            return sqlStr;
        }

        /// <summary>
        /// Closes the quoted timestamp the caller opened, then adds OD_UpdateTime and the id
        /// condition. The result reads e.g. OD_SubStatus='1', OD_Arrived='t', OD_UpdateTime='t'
        /// where OD_ID=?, with t the same update time.
        /// </summary>
        private void SetLatterHalfStatusSql(OrderUpdateObj obj, StringBuilder sb, DateTime dtUpdate, DateTime dtSend, List<object> values)
        {
            sb.Append("', OD_UpdateTime='");
            sb.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.Append("' where OD_ID=?");
            values.Add(obj.id);
        }



        /// <summary>
        /// Binds osiId, the order id and osiTag to the three ? markers in that order. Between them,
        /// the value text passes through Comm.Escape and the update time is inlined as formatted
        /// text.
        /// </summary>
        private string BatchGetOrderSubmitSql(OrderUpdateObj obj, SubmitDatas smData, List<object> values)
        {
            StringBuilder sbuff = new StringBuilder(10);
            sbuff.Append("insert into OrderSubmitData (OSI_ID, OD_ID, OSD_Value, OSD_UpateTime, OSI_Tag) values ("
                + "?,"
                + "?,"
                + "'" + Comm.Escape(smData.strValue) + "',"
                + "'" + obj.updatetime.ToString("yyyy-MM-dd HH:mm:ss") + "',"
                + "?)");
            values.Add(smData.osiId);
            values.Add(obj.id);
            values.Add(smData.osiTag);
            string dataSql = sbuff.ToString();
            return dataSql;
        }








    }




}
