/*
 * Helpers that run on a caller-supplied open ODBC connection and never open or close it. They
 * queue SQL text as rows in Brims.dbo.UptoAS400 and look up customer ids and order-submit items by
 * order, asset or department. Every lookup goes through the private GetData, which binds one
 * VarChar parameter and loads the rows into a DataTable. The lookups ignore the error string
 * GetData returns and decide only from the table, so a failed query yields "0" or an empty
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text;

namespace FrimsFormDataLib.model
{
    public class SaveOrderPro
    {
        /// <summary>
        /// No exception escapes; a failed insert is reported only by adding the generated SQL to
        /// restList.
        /// </summary>
        public void SaveString(OdbcConnection conn,
                        string cid,
                        string str,
                        List<string> restList
                        )
        {
            OdbcCommand cmd = null;
            // Built outside the try, so a null str throws from Replace straight to the caller.
            string strSql = GetSaveUptoAS400Sql(cid, str);
            try
            {
                cmd = new OdbcCommand(strSql, conn);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                cmd = null;
            }
            catch (Exception ex)
            {
                if (cmd != null) cmd.Dispose();
                restList.Add(strSql);
            }
        }

        public string GetSaveUptoAS400Sql(string cid, string strSql)
        {
            // Single quotes are doubled so the stored text stays inside one SQL string literal;
            // for example, O'Neil becomes O''Neil.
            string strData = strSql.Replace("'", "''");
            // UA_DATE is written in UTC.
            DateTime dtNow = System.DateTime.Now.ToUniversalTime();
            StringBuilder stSql = new StringBuilder();
            // A null cid is written as an empty string.
            string str0 = "insert into Brims.dbo.UptoAS400 (UA_TYPE, UA_SQL, UA_DATE) values ('" + (cid ?? "").Replace("'", "''") + "','";
            stSql.Append(str0);
            stSql.Append(strData);
            stSql.Append("','");
            stSql.Append(dtNow.ToString("yyyy-MM-dd HH:mm:ss"));
            stSql.Append("')");
            string str = stSql.ToString();
            return str;
        }

        /// <summary>
        /// The Int64 form needs no quote escaping for the id, since its text holds only digits and
        /// a minus sign.
        /// </summary>
        public string GetSaveUptoAS400Sql(Int64 cid, string strSql)
        {
            string strData = strSql.Replace("'", "''");
            DateTime dtNow = System.DateTime.Now.ToUniversalTime();
            StringBuilder stSql = new StringBuilder();
            string str0 = "insert into Brims.dbo.UptoAS400 (UA_TYPE, UA_SQL, UA_DATE) values ('" + cid.ToString() + "','";
            stSql.Append(str0);
            stSql.Append(strData);
            stSql.Append("','");
            stSql.Append(dtNow.ToString("yyyy-MM-dd HH:mm:ss"));
            stSql.Append("')");
            string str = stSql.ToString();
            return str;
        }

        public string GetCustomerId(OdbcConnection conn, string ord_id)
        {
            string customer_id = "0";
            // With the LEFT JOINs, an order whose asset or department is missing still returns a
            // row. Its Cust_ID is DBNull, so the result is "", not "0".
            string sql1 = "SELECT C.Cust_ID FROM Brims.dbo.OrderDetail AS A LEFT JOIN Brims.dbo.Asset AS B ON A.OD_UnitId=B.Asset_ID LEFT JOIN Brims.dbo.Department AS C ON B.Dept_ID=C.Dept_ID WHERE A.OD_Id=?";
            DataTable dt;
            string errmsg = GetData(conn, sql1, ord_id, out dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                // Only the first row is used.
                customer_id = dr["Cust_ID"].ToString();
            }

            return customer_id;
        }

        /// <summary>
        /// Same query as GetOrderSubmitItemTags, returned as a list, so duplicate OSI_ID values are
        /// kept.
        /// </summary>
        public List<OrderSubmitItemObj> GetOrderSubmitItems(OdbcConnection conn, string departid)
        {
            List<OrderSubmitItemObj> orderList = new List<OrderSubmitItemObj>();
            string sql1 = "SELECT OSI_ID, OSI_Tag FROM Brims.dbo.OrderSubmitItem WHERE Dept_ID=?";
            DataTable dt;
            string errmsg = GetData(conn, sql1, departid, out dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // An empty or null OSI_ID gives "", which makes Convert.ToInt64 throw
                    // FormatException to the caller.
                    Int64 osiId = System.Convert.ToInt64(dr["OSI_ID"].ToString());
                    string osiTag = dr["OSI_Tag"].ToString().TrimEnd();
                    OrderSubmitItemObj obj = new OrderSubmitItemObj();
                    obj.osiId = osiId;
                    obj.osiTag = osiTag;
                    orderList.Add(obj);
                }
            }

            return orderList;
        }

        public Dictionary<Int64, string> GetOrderSubmitItemTags(OdbcConnection conn, string departid)
        {
            Dictionary<Int64, string> tagDic = new Dictionary<Int64, string>();
            string sql1 = "SELECT OSI_ID, OSI_Tag FROM Brims.dbo.OrderSubmitItem WHERE Dept_ID=?";
            DataTable dt;
            string errmsg = GetData(conn, sql1, departid, out dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    Int64 osiId = System.Convert.ToInt64(dr["OSI_ID"].ToString());
                    string osiTag = dr["OSI_Tag"].ToString().TrimEnd();
                    // Add throws ArgumentException on a repeated OSI_ID; this is outside any
                    // catch, so it reaches the caller.
                    tagDic.Add(osiId, osiTag);
                }
            }

            return tagDic;
        }

        public string GetCustomerIdByAssetId(OdbcConnection conn, string asset_id)
        {
            string customer_id = "0";
            string sql1 = "SELECT C.Cust_ID FROM Brims.dbo.Asset AS B LEFT JOIN Brims.dbo.Department AS C ON B.Dept_ID=C.Dept_ID WHERE B.Asset_ID=?";
            DataTable dt;
            string errmsg = GetData(conn, sql1, asset_id, out dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                customer_id = dr["Cust_ID"].ToString();
            }

            return customer_id;
        }

        /// <summary>
        /// The SQL must hold exactly one ? marker. The value is bound as VarChar even for numeric
        /// ids, and null becomes "". Returns null on success or a fixed error text.
        /// </summary>
        private string GetData(OdbcConnection conn, string sql, string value, out DataTable dt)
        {
            string response = null;
            dt = null;
            OdbcCommand command = null;
            OdbcDataReader reader = null;
            try
            {
                command = new OdbcCommand(sql, conn);
                command.Parameters.Add("@value", OdbcType.VarChar).Value = value ?? "";
                reader = command.ExecuteReader();
                dt = new DataTable();
                // If ExecuteReader throws, dt stays null; the callers check for null before
                // reading rows.
                dt.Load(reader);
            }
            catch (Exception ex)
            {
                response = "Error for FRIMS Database Get Data Operation.";
            }
            finally
            {
                if (reader != null) reader.Close();
                if (command != null) command.Dispose();
            }
            return response;
        }

    }

    public class OrderSubmitItemObj
    {
        public Int64 osiId = 0;
        public string osiTag = "";
    }
}
