/*
 * Looks up extra service item rows for a cell number and returns each row as its own JSON string
 * inside a Result. The SQL comes from DataSql, runs through DbProcess.GetData on Info.db_con, and
 * each row is copied into an OrdExtrSvcItemObject before being serialized. Title is set to "OK"
 * only when rows were found. Each failure adds one message to Detail and returns with Title left
 * as constructed. The two public methods differ only in the SQL builder and the no-data message.
 */
using System;
using System.Data;
using System.Web;

namespace FrimsFormDataLib.model
{
    public class OrdExtrSvcItemProcess
    {
        public Result GetOrdExtraSvcItem(string CellNo)
        {
            Result result = new Result();
            if (string.IsNullOrEmpty(CellNo))
            {
                result.Detail.Add("The Cell Number is null or empty.");
                return result;
            }

            DataSql dataSql = new DataSql();
            string strSql = dataSql.GetOrdExtraSvcItemSql(CellNo);
            DbProcess dbProcess = new DbProcess();
            DataTable dt;
            string strReturn = dbProcess.GetData(Info.db_con, strSql, out dt);
            // GetData reports failure by returning a non-null string; that text is dropped and a
            // fixed message is reported instead.
            if (strReturn != null)
            {
                result.Detail.Add("The DB operation error.");
                return result;
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                result.Detail.Add("No Extra Service Item Data for Pin.");
                return result;
            }
            // Title is the only success marker, because error messages and JSON rows both live in
            // Detail.
            result.Title = "OK";
            // Each row becomes a separate Detail entry, so three rows give three JSON object
            // strings, not one JSON array.
            foreach (DataRow dr in dt.Rows)
            {
                OrdExtrSvcItemObject obj = GetExtrSvcItem(dr);

                string str = OrdExtrSvcItem(obj);
                result.Detail.Add(str);
            }
            return result;
        }

        private OrdExtrSvcItemObject GetExtrSvcItem(DataRow dr)
        {
            OrdExtrSvcItemObject result = new OrdExtrSvcItemObject();
            // DBNull converts to an empty string, and TrimEnd strips trailing padding. Reading a
            // column that is absent from the result set throws ArgumentException.
            result.Oesi_Id = dr["OESI_ID"].ToString().TrimEnd();
            result.Oesi_Name = dr["OESI_Name"].ToString().TrimEnd();
            result.Oesi_Name_Fr = Utilities.GetStringValue(dr, "OESI_Name_Fr");
            result.Oesi_Type = dr["OESI_Type"].ToString().TrimEnd();
            result.Oesi_Addday = dr["OESI_AddDay"].ToString().TrimEnd();
            result.Oesi_Note = dr["OESI_Note"].ToString().TrimEnd();
            result.Cust_Id = dr["Cust_ID"].ToString().TrimEnd();
            result.Oesi_Item = dr["OESI_Item"].ToString().TrimEnd();
            result.Oesi_Unit = dr["OESI_Unit"].ToString().TrimEnd();
            return result;
        }

        private string OrdExtrSvcItem(OrdExtrSvcItemObject obj)
        {
            // A new serializer is made per row; it writes the object's public members as JSON
            // properties.
            System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
            string str = js.Serialize(obj);

            return str;
        }

        /// <summary>
        /// Same flow as GetOrdExtraSvcItem, but the SQL comes from GetMockupExtraSvcItemSql.
        /// </summary>
        public Result GetMockupExtrSvcItem(string CellNo)
        {
            Result result = new Result();
            if (string.IsNullOrEmpty(CellNo))
            {
                result.Detail.Add("The Cell No is null or empty.");
                return result;
            }

            DataSql dataSql = new DataSql();
            string strSql = dataSql.GetMockupExtraSvcItemSql(CellNo);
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
                result.Detail.Add("No Extra Service Item Data for Cell Number.");
                return result;
            }
            result.Title = "OK";
            foreach (DataRow dr in dt.Rows)
            {
                OrdExtrSvcItemObject obj = GetExtrSvcItem(dr);

                string str = OrdExtrSvcItem(obj);
                result.Detail.Add(str);
            }
            return result;
        }
    }
}
