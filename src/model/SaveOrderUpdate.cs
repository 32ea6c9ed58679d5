/*
 * Turns order status updates into SQL text for FRIMS.QORDS and FRIMS.QORDSMISC and writes them on
 * a background thread. Save stores the batch in a field and starts a thread running DoSave, which
 * calls SaveData. SaveData opens one ODBC connection, loads the item tag list and customer id
 * through SaveOrderPro, then hands each generated statement to SaveOrderPro.SaveString. Whatever
 * is left in restList afterwards goes to WriteDataToFile.SaveOrderUpdate. orderList, restList and
 * osiList are instance fields shared between the caller and the worker thread.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Collections.Generic;
using System.Text;
using System.Web.Script.Serialization;
using System.Threading;

namespace FrimsFormDataLib.model
{
    public class SaveOrderUpdate
    {
        /// <summary>
        /// Batch handed from Save to the worker thread.
        /// </summary>
        List<OrderUpdateObj> orderList;
        /// <summary>
        /// Created fresh by DoSave for each run and passed to SaveString, which adds any leftover
        /// statements to it.
        /// </summary>
        List<string> restList;

        Dictionary<long, string> dict;
        /// <summary>
        /// Lookup used by GetTagById to map item ids to tags. It starts empty and is replaced in
        /// SaveData, so if that load fails, tags fall back to the numeric ids.
        /// </summary>
        List<OrderSubmitItemObj> osiList = new List<OrderSubmitItemObj>();
        /// <summary>
        /// Returns at once. The work runs on the new thread, and SaveData records its errors in
        /// Info.msg instead of throwing them.
        /// </summary>
        public void Save(List<OrderUpdateObj> orderList)
        {
            this.orderList = orderList;
            Thread th = new Thread(DoSave);
            th.Start();

        }

        /// <summary>
        /// A null or empty batch writes nothing and leaves restList untouched.
        /// </summary>
        private void DoSave()
        {
            if (orderList == null || orderList.Count == 0) return;
            restList = new List<string>();
            SaveData(orderList);
            if (restList.Count > 0)
            {
                WriteDataToFile.SaveOrderUpdate(restList);
            }
        }

        /// <summary>
        /// The department and customer id are read from listObj[0] only and are applied to every
        /// order in the batch.
        /// </summary>
        public void SaveData(List<OrderUpdateObj> listObj)
        {
            OdbcConnection MyConnection = null;
            OdbcCommand MyCommand = null;

            SaveOrderPro pro = new SaveOrderPro();

            try
            {
                MyConnection = new OdbcConnection(Info.db_con);
                // cid stays "0" when the lookup fails, and that value is still passed to
                // SaveString and written as QSACPY.
                string cid = "0";
                try
                {
                    MyConnection.Open();
                    osiList = pro.GetOrderSubmitItems(MyConnection, listObj[0].departid);
                    cid = pro.GetCustomerId(MyConnection, listObj[0].id);
                }
                catch (Exception ex)
                {
                    // The batch still goes to SaveString, which keeps each statement it cannot
                    // write in restList for the retry file.
                    Info.msg = ex.Message;
                }

                foreach (OrderUpdateObj obj in listObj)
                {
                    string strUpdate = GetUpdateOrderStatusSqlForAS400(obj);
                    // With no status field set there is no set clause, so nothing is queued.
                    if (!strUpdate.EndsWith(" set "))
                        pro.SaveString(MyConnection, cid, strUpdate, restList);

                    // Misc data is sent only for completed orders that carry at least one data
                    // item.
                    if (obj.completed == "1")
                    {
                        if (obj.datas.Count > 0)
                        {
                            string strSMI = GetUpdateOrderSmiSqlForAS400(cid, obj);
                            pro.SaveString(MyConnection, cid, strSMI, restList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Info.msg = ex.Message;
            }
            finally
            {
                if (MyConnection != null)
                    MyConnection.Close();
                if (MyCommand != null)
                    MyCommand.Dispose();
            }
        }

        /// <summary>
        /// Keeps only orders whose department passes GetDepartmentCountProcess, so an order whose
        /// count query fails and returns 0 is left out. For a completed order with data, the misc
        /// insert is added before its status update. A separate connection is opened for each
        /// order.
        /// </summary>
        public List<string> GetSqlList(string cid, List<OrderUpdateObj> listObj)
        {
            List<string> list = new List<string>();

            foreach (OrderUpdateObj obj in listObj)
            {
                string orderid = obj.id;

                int rows = GetDepartmentCountProcess(orderid);

                if (rows > 0)
                {

                    string strUpdate = GetUpdateOrderStatusSqlForAS400(obj);

                    if (obj.completed == "1")
                    {
                        if (obj.datas.Count > 0)
                        {
                            string strSMI = GetUpdateOrderSmiSqlForAS400(cid, obj);

                            list.Add(strSMI);
                        }
                    }

                    list.Add(strUpdate);
                }
            }
            return list;
        }

        /// <summary>
        /// Does not run the statements. Each one is stored as text in Brims.dbo.UptoAS400 through
        /// GetSaveOrderUpdateSql. A failed insert adds the original statement to restList, which
        /// must already exist, and the loop goes on. Returns "OK", or the error text if the
        /// connection fails to open.
        /// </summary>
        string SaveOrderUpdateInBrims(List<string> list)
        {
            Info.msg = "OK";

            OdbcConnection MyConnection = null;
            OdbcCommand MyCommand = null;

            try
            {
                MyConnection = new OdbcConnection(Info.db_con);
                MyConnection.Open();
                foreach (string strSql in list)
                {
                    try
                    {
                        string assSql = GetSaveOrderUpdateSql(strSql);
                        MyCommand = new OdbcCommand(assSql, MyConnection);
                        MyCommand.ExecuteNonQuery();
                        MyCommand.Dispose();
                        MyCommand = null;
                    }
                    catch (Exception)
                    {
                        if (MyCommand != null)
                            MyCommand.Dispose();
                        restList.Add(strSql);
                    }

                }
            }
            catch (Exception ex)
            {
                Info.msg = ex.Message;
            }
            finally
            {
                if (MyConnection != null)
                    MyConnection.Close();
                if (MyCommand != null)
                    MyCommand.Dispose();
            }

            return Info.msg;
        }


        /// <summary>
        /// Doubles each single quote so the statement fits inside a SQL string literal; for
        /// example, where QDIV#='7' becomes where QDIV#=''7''. UA_TYPE is always '1', and UA_DATE
        /// is the current UTC time as yyyy-MM-dd HH:mm:ss.
        /// </summary>
        string GetSaveOrderUpdateSql(string strSql)
        {
            string strS = strSql.Replace("'", "''");
            DateTime today = DateTime.Now.ToUniversalTime();
            StringBuilder bld = new StringBuilder();
            string stra = "insert into Brims.dbo.UptoAS400 (UA_TYPE, UA_SQL, UA_DATE) values (" +
                         "'1',"+
                         "'";
            bld.Append(stra);
            bld.Append(strS);
            bld.Append("','");
            bld.Append(today.ToString("yyyy-MM-dd HH:mm:ss"));
            bld.Append("')");

            string strSql1 = bld.ToString();
            return strSql1;
        }

        /// <summary>
        /// Builds one UPDATE per milestone flag, joined by ';'. Dates use yyyyMMdd and times HHmm
        /// from updatetime. Each statement matches only rows whose time column is still '0', so a
        /// milestone already recorded is not overwritten. With no flag set, the text ends with "
        /// set ", which SaveData uses to skip the order.
        /// </summary>
        string GetUpdateOrderStatusSqlForAS400(OrderUpdateObj obj)
        {
            DateTime updateTime = obj.updatetime;
            StringBuilder bld = new StringBuilder();

            bld.Append("update FRIMS.QORDS set ");

            // Status "2" sets only the QDSP pair and ignores the other flags. Otherwise departed,
            // completed and arrived each add their own pair, in that order. For example,
            // departed="1" and arrived="1" give a QDEPDT update, then ';', then a QARVDT update.
            if (obj.status == "2")
            {
                bld.Append("QDSPDT='");
                bld.Append(updateTime.ToString("yyyyMMdd"));
                bld.Append("', QDSPTM='");
                bld.Append(updateTime.ToString("HHmm"));
                SetLatterHalfStatus(obj, bld);
                bld.Append(" and QDSPTM='0'");
            }
            else
            {
                if (obj.departed == "1")
                {
                    bld.Append("QDEPDT='");
                    bld.Append(updateTime.ToString("yyyyMMdd"));
                    bld.Append("', QDEPTM='");
                    bld.Append(updateTime.ToString("HHmm"));
                    SetLatterHalfStatus(obj, bld);
                    bld.Append(" and QDEPTM='0'");

                    if (obj.completed == "1")
                    {
                        bld.Append(";update FRIMS.QORDS set ");

                        bld.Append("QCOMDT='");
                        bld.Append(updateTime.ToString("yyyyMMdd"));
                        bld.Append("', QCOMTM='");
                        bld.Append(updateTime.ToString("HHmm"));
                        SetLatterHalfStatus(obj, bld);
                        bld.Append(" and QCOMTM='0'");
                    }

                    if (obj.arrived == "1")
                    {
                        bld.Append(";update FRIMS.QORDS set ");

                        bld.Append("QARVDT='");
                        bld.Append(updateTime.ToString("yyyyMMdd"));
                        bld.Append("', QARVTM='");
                        bld.Append(updateTime.ToString("HHmm"));
                        SetLatterHalfStatus(obj, bld);
                        bld.Append(" and QARVTM='0'");
                    }
                }
                else
                {
                    if (obj.completed == "1")
                    {
                        bld.Append("QCOMDT='");
                        bld.Append(updateTime.ToString("yyyyMMdd"));
                        bld.Append("', QCOMTM='");
                        bld.Append(updateTime.ToString("HHmm"));
                        SetLatterHalfStatus(obj, bld);
                        bld.Append(" and QCOMTM='0'");
                        if (obj.arrived == "1")
                        {
                            bld.Append(";update FRIMS.QORDS set ");

                            bld.Append("QARVDT='");
                            bld.Append(updateTime.ToString("yyyyMMdd"));
                            bld.Append("', QARVTM='");
                            bld.Append(updateTime.ToString("HHmm"));
                            SetLatterHalfStatus(obj, bld);
                            bld.Append(" and QARVTM='0'");
                        }
                    }
                    else
                    {
                        if (obj.arrived == "1")
                        {
                            bld.Append("QARVDT='");
                            bld.Append(updateTime.ToString("yyyyMMdd"));
                            bld.Append("', QARVTM='");
                            bld.Append(updateTime.ToString("HHmm"));
                            SetLatterHalfStatus(obj, bld);
                            bld.Append(" and QARVTM='0'");
                        }
                    }
                }
            }

            string strSql = bld.ToString();
            return strSql;
        }

        /// <summary>
        /// Closes the open time value with a quote and appends the WHERE clause, matching QDIV#,
        /// QSAORD, QSASEQ and QPDFLG against departid, orderno, seqid and type. The caller then
        /// appends its own time-column condition.
        /// </summary>
        void SetLatterHalfStatus(OrderUpdateObj obj, StringBuilder sb)
        {
            sb.Append("' where QDIV#='");
            sb.Append(EscapeValue(obj.departid));
            sb.Append("' and QSAORD='");
            sb.Append(EscapeValue(obj.orderno));
            sb.Append("' and QSASEQ='");
            sb.Append(EscapeValue(obj.seqid));
            sb.Append("' and QPDFLG='");
            sb.Append(EscapeValue(obj.type));
            sb.Append("'");
        }

        /// <summary>
        /// Null becomes an empty string. Otherwise the value's ToString is returned with each
        /// single quote doubled, so it's becomes it''s.
        /// </summary>
        static string EscapeValue(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Packs every data item into one QMISC string of tag,value pairs separated by '~'; for
        /// example, tag A with 5 and tag B with 7 give "A,5~B,7". A missing osiTag is looked up by
        /// osiId through GetTagById. datas must hold at least one item, which SaveData checks. The
        /// packed string is escaped once as a whole, and QTIMES is updatetime as yyyyMMddHHmm.
        /// </summary>
        string GetUpdateOrderSmiSqlForAS400(string cid, OrderUpdateObj obj)
        {
            StringBuilder bld = new StringBuilder();

            string osiTag = obj.datas[0].osiTag;

            if (string.IsNullOrEmpty(obj.datas[0].osiTag))
                bld.Append(GetTagById(obj.datas[0].osiId));
            else
                bld.Append(obj.datas[0].osiTag);

            bld.Append(',');
            bld.Append(obj.datas[0].strValue);

            int num = obj.datas.Count;

            for (int i = 1; i < num; i++)
            {
                bld.Append('~');
                if (string.IsNullOrEmpty(obj.datas[i].osiTag))
                    bld.Append(GetTagById(obj.datas[i].osiId));
                else
                    bld.Append(obj.datas[i].osiTag);

                bld.Append(',');
                bld.Append(obj.datas[i].strValue);
            }

            string str = bld.ToString();
            DateTime updateTime = obj.updatetime;
            StringBuilder stb = new StringBuilder();

            stb.Append("INSERT INTO FRIMS.QORDSMISC (QSACPY,QSAORD, QSASEQ, QTLDIV, QPDFLG, QMISC, QTIMES) VALUES (");
            stb.Append("'");
            stb.Append(EscapeValue(cid));
            stb.Append("','");
            stb.Append(EscapeValue(obj.orderno));
            stb.Append("','");
            stb.Append(EscapeValue(obj.seqid));

            stb.Append("','");
            stb.Append(EscapeValue(obj.departid));
            stb.Append("','");
            stb.Append(EscapeValue(obj.type));
            stb.Append("','");
            stb.Append(EscapeValue(str));
            stb.Append("','");
            stb.Append(updateTime.ToString("yyyyMMddHHmm"));
            stb.Append("')");
            string strSql = stb.ToString();
            return strSql;
        }

        /// <summary>
        /// Linear search of osiList that returns the first matching tag. When nothing matches,
        /// including when the list is empty, it returns the id as decimal text.
        /// </summary>
        private string GetTagById(long id)
        {
            string str = id.ToString() ?? "";

            foreach (OrderSubmitItemObj osiobj in osiList)
            {
                if (id == osiobj.osiId)
                {
                    str = osiobj.osiTag;
                    break;
                }
            }
            return str;
        }

        private string GetTag(long id)
        {
            string str = id.ToString() ?? "";
            if (dict != null)
            {
                string str1 = null;
                try
                {
                    dict.TryGetValue(id, out str1);
                }
                catch
                { }

                if (!string.IsNullOrEmpty(str1))
                    str = str1;
            }
            return str;
        }


        /// <summary>
        /// Resets Info.msg to "OK" and opens a connection of its own. If the open fails, the count
        /// is 0 and the error is left in Info.msg.
        /// </summary>
        int GetDepartmentCountProcess(string orderId)
        {
            int rows = 0;
            Info.msg = "OK";
            OdbcConnection MyConnection = null;
            try
            {
                MyConnection = new OdbcConnection(Info.db_con);
                MyConnection.Open();
                rows = GetDepartmentCountProcess(MyConnection, orderId);
                if (Info.msg != "OK") return rows;

            }
            catch (Exception ex)
            {
                Info.msg = ex.Message;
            }
            finally
            {
                if (MyConnection != null)
                    MyConnection.Close();
            }
            return rows;
        }


        int GetDepartmentCountProcess(OdbcConnection MyConnection, string orderId)
        {
            int rows = 0;
            OdbcCommand MyCommand = null;

            string sqlCmd = GetDepartmentCountSql();
            try
            {

                MyCommand = new OdbcCommand(sqlCmd, MyConnection);
                MyCommand.Parameters.AddWithValue("@OD_Id", orderId ?? string.Empty);

                MyCommand.ExecuteNonQuery();
                OdbcDataReader reader = MyCommand.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        rows = (int)reader.GetInt32(0);
                    }
                }
                reader.Close();
                MyCommand.Dispose();
                MyCommand = null;
            }
            catch (Exception ex)
            {
                Info.msg = ex.Message;
                if (MyCommand != null)
                    MyCommand.Dispose();

            }
            return rows;
        }

        /// <summary>
        /// Counts departments with Cust_Id '3' or '4' whose Dept_Id equals the OD_DepartId of the
        /// given OrderDetail row. A non-zero count means the order's department belongs to one of
        /// those customers.
        /// </summary>
        string GetDepartmentCountSql()
        {
            StringBuilder bld = new StringBuilder(5);
            bld.Append("select count(*) from Brims.dbo.Department ");
            bld.Append("where (Cust_Id='3' or Cust_Id='4') ");
            bld.Append("and Dept_Id=(select OD_DepartId from Brims.dbo.OrderDetail where OD_Id=?");
            bld.Append(")");
            return bld.ToString();
        }
    }
}
