/*
 * Serves order-submit items in two directions. In one, it reads item definitions for a PIN and
 * returns them grouped by order type, one JSON array per group. In the other, it stores submitted
 * values against orders. UpdateSubmitData checks the token, parses the JSON and saves, in that
 * order. It stops at the first step whose result isn't "OK" and prefixes that result with "Error".
 * SaveSubmitDataDB reports through Info.msg, which it sets to "OK" at the start and overwrites
 * with any exception message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using System.Web;
using FrimsFormDataLib.DB;

namespace FrimsFormDataLib.model
{
    /// <summary>
    /// One item definition row; every column is kept as trimmed text.
    /// </summary>
    public class SubmitItemObj
    {
        public string OSI_ID { get; set; }
        public string OSI_Tag { get; set; }
        public string OSI_DisplayName { get; set; }
        public string OSI_OrderType { get; set; }
        public string OSI_DisplayValue { get; set; }
        public string OSI_SeqNo { get; set; }
        public string OSI_Mandatory { get; set; }
        public string OSI_ItemType { get; set; }


        ///the list must be with comma
        public string OSI_ItemList { get; set; }
    }

    /// <summary>
    /// One submitted value; osiId and strValue are the fields written to the database.
    /// </summary>
    public class SubmitDatas
    {
        public string osiTag = "";
        public long osiId = 0;
        public string strValue = null;
    }

    /// <summary>
    /// One order's submissions. dtUpate is saved as text in "yyyy-MM-dd HH:mm:ss" form, and datas
    /// starts empty rather than null.
    /// </summary>
    public class SubmitDataObj
    {
        public long ordId = 0;
        public System.DateTime dtUpate;

        public List<SubmitDatas> datas = new List<SubmitDatas>();
    }

    /// <summary>
    /// Declared without an access modifier, so the class is internal to its assembly.
    /// </summary>
    class OrdSubmitItemProcess
    {
        public Result GetOrdSubmitItem(string Pin)
        {
            Result result = new Result();
            if (string.IsNullOrEmpty(Pin))
            {
                result.Detail.Add("The Pin is null or empty.");
                return result;
            }

            DataSql dataSql = new DataSql();
            string strSql = dataSql.GetOrdSubmitItemSql(Pin);
            DbProcess dbProcess = new DbProcess();
            DataTable dt;
            string strReturn = dbProcess.GetData(Info.db_con, strSql, out dt);
            if (strReturn != null)
            {
                result.Detail.Add("The DB operation error.");
                return result;
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                result.Detail.Add("No Order Submit Item Data for Pin.");
                return result;
            }

            result.Title = "OK";
            string str_type = "";
            // A new group starts whenever OSI_OrderType differs from the previous row's, so
            // grouping depends on the SQL's row order. For example, types A, A, B, A give three
            // groups: [A, A], [B], [A].
            List<List<SubmitItemObj>> list_list = new List<List<SubmitItemObj>>();
            List<SubmitItemObj> item_list = new List<SubmitItemObj>();
            foreach (DataRow dr in dt.Rows)
            {
                SubmitItemObj obj = GetOrdSubmitItem(dr);
                if (obj.OSI_OrderType != str_type)
                {
                    str_type = obj.OSI_OrderType;
                    item_list = new List<SubmitItemObj>();
                    list_list.Add(item_list);
                }
                item_list.Add(obj);
            }

            // Each group becomes one JSON array string in Detail, in the order the groups first
            // appeared.
            foreach (List<SubmitItemObj> list in list_list)
            {
                string str = GetListJson(list);
                result.Detail.Add(str);
            }

            return result;
        }

        private SubmitItemObj GetOrdSubmitItem(DataRow dr)
        {
            SubmitItemObj result = new SubmitItemObj();
            result.OSI_ID = dr["OSI_ID"].ToString().TrimEnd();
            result.OSI_Tag = dr["OSI_Tag"].ToString().TrimEnd();
            result.OSI_DisplayName = dr["OSI_DisplayName"].ToString().TrimEnd();
            result.OSI_OrderType = dr["OSI_OrderType"].ToString().TrimEnd();
            result.OSI_DisplayValue = dr["OSI_DisplayValue"].ToString().TrimEnd();
            result.OSI_SeqNo = dr["OSI_SeqNo"].ToString().TrimEnd();
            result.OSI_Mandatory = dr["OSI_Mandatory"].ToString().TrimEnd();
            result.OSI_ItemType = dr["OSI_ItemType"].ToString().TrimEnd();
            result.OSI_ItemList = dr["OSI_ItemList"].ToString().TrimEnd();
            return result;
        }

        private string GetListJson(List<SubmitItemObj> list)
        {
            string strJson = "";
            System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
            strJson = js.Serialize(list);

            return strJson;
        }

        //send data to after delivery
        private string UpdateSubmitData(string str1, int int1, string str2)
        {
            string errMsg_str = "";
            string erroMsg_save = "";
            // Any result other than "OK" is returned with "Error" prepended and no separator, so
            // "X" becomes "ErrorX".
            string strReturn = FrimsFormDataLib.DB.DBUtil.CheckToken(str1, int1, out errMsg_str, out erroMsg_save);
            if (strReturn != "OK")
            {
                strReturn = "Error" + strReturn;
                return strReturn;
            }

            //get json from str2
            List<SubmitDataObj> list = new List<SubmitDataObj>();
            // ParserSubmitData fills list in place and returns "OK" or an exception message.
            strReturn = ParserSubmitData(str2, list);
            if (strReturn != "OK")
            {
                strReturn = "Error" + strReturn;
                return strReturn;
            }

            //save submit data
            strReturn = SaveSubmitDataDB(list);
            if (strReturn != "OK")
            {
                strReturn = "Error" + strReturn;
                return strReturn;
            }
            return strReturn;
        }

        /// <summary>
        /// Appends to list without clearing it; a null parse result adds nothing and still returns
        /// "OK".
        /// </summary>
        public string ParserSubmitData(string str2,List<SubmitDataObj> list)
        {
            string strResponse = "OK";
            try
            {
                List<SubmitDataObj> parsed = Json.GetList<SubmitDataObj>(str2);
                if (parsed != null) list.AddRange(parsed);
            }
            catch (Exception ex)
            {
                strResponse = ex.Message;
            }
            return strResponse;
        }
            
        /// <summary>
        /// Returns the value of Info.msg, so the result is "OK" or the message of the first
        /// exception. Orders saved before an exception stay saved.
        /// </summary>
        public string SaveSubmitDataDB(List<SubmitDataObj> list)
        {
            //save to database
            Info.msg = "OK";
            OdbcConnection connection = null;
            OdbcCommand command = null;
            try
            {
                //connect to database
                connection = new OdbcConnection(Info.db_con);
                connection.Open();
                //save data one by one
                foreach (SubmitDataObj obj in list)
                {
                    // An order with no data has nothing to insert.
                    if (obj.datas.Count == 0) continue;
                    // With n entries the SQL holds n insert statements joined by ";". That means
                    // 4n parameters must be added, four per entry in column order.
                    string insertSql = GetInsertSubmitDataSql(obj);
                    // All entries of one order go in a single batch.
                    command = new OdbcCommand(insertSql, connection);
                    foreach (SubmitDatas data in obj.datas)
                    {
                        command.Parameters.Add("@OSI_ID", OdbcType.BigInt).Value = data.osiId;
                        command.Parameters.Add("@OD_ID", OdbcType.BigInt).Value = obj.ordId;
                        // A null value is stored as an empty string.
                        command.Parameters.Add("@OSD_Value", OdbcType.VarChar).Value = data.strValue ?? "";
                        // Every entry of one order gets the same update time taken from the order.
                        command.Parameters.Add("@OSD_UpateTime", OdbcType.VarChar).Value = obj.dtUpate.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                Info.msg = ex.Message;
            }
            finally
            {
                // Runs after an exception too, so the connection opened here is always closed.
                if (connection != null) connection.Close();
                if (command != null) command.Dispose();
            }
            return Info.msg;
        }
        
        //create sql for writing data to db
        private string GetInsertSubmitDataSql(SubmitDataObj obj)
        {
            // Example: two entries give "insert ... values (?, ?, ?, ?);insert ... values (?, ?,
            // ?, ?)".
            StringBuilder stb = new StringBuilder();
            int c = obj.datas.Count;
            for (int i = 0; i < c; i++)
            {
                if (i > 0) stb.Append(";");
                stb.Append("insert into OrderSubmitData (OSI_ID, OD_ID, OSD_Value, OSD_UpateTime)");
                stb.Append(" values (?, ?, ?, ?)");
            }
            return stb.ToString();
        }
    }
}
