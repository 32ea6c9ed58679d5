/*
 * Looks up the customer and asset linked to a cell number and returns the first matching row as
 * one JSON object in Detail, with Title "OK". Empty input, a database error or no match each
 * produce a single Detail message instead.
 */
using System;
using System.Data;
using System.Web.Script.Serialization;

namespace FrimsFormDataLib.model
{
    public class DeviceInfoPro
    {
        public Result GetDeviceInfo(string cellno)
        {
            Result rt = new Result();
            if (string.IsNullOrEmpty(cellno))
            {
                rt.Detail.Add("The Cell Number is null or empty.");
                return rt;
            }
            DataSql sql = new DataSql();
            string strSql = sql.GetDeviceInfoSql(cellno);
            DbProcess db = new DbProcess();
            DataTable dt;
            string strError = db.GetData(Info.db_con, strSql, out dt);
            if (strError != null)
            {
                rt.Detail.Add("The DB operation error.");
                return rt;
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                rt.Detail.Add("Cell Number is not existing in system.");
                return rt;
            }
            // Only the first row is used when several assets match the number.
            DeviceInfoObj obj = GetObj(dt);
            string s = GetDeviceInfo(obj);
            rt.Title = "OK";
            rt.Detail.Add(s);
            return rt;
        }

        private DeviceInfoObj GetObj(DataTable dt)
        {
            DeviceInfoObj obj = new DeviceInfoObj();
            DataRow dr = dt.Rows[0];
            obj.cid = dr["Cust_ID"].ToString().TrimEnd();
            obj.cname = dr["Cust_Name"].ToString().TrimEnd();
            obj.cprolen = dr["Cust_Pro_Len"].ToString().TrimEnd();
            obj.assetid = dr["Asset_ID"].ToString().TrimEnd();
            obj.bbid = dr["Asset_BBID"].ToString().TrimEnd();
            return obj;
        }

        private string GetDeviceInfo(DeviceInfoObj obj)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string str = serializer.Serialize(obj);
            return str;
        }

        /// <summary>
        /// The field names become the JSON keys, for example {"cid":"...","cname":"..."}, so
        /// renaming a field changes the reply format.
        /// </summary>
        public class DeviceInfoObj
        {
            public string cid;
            public string cname;
            public string cprolen;
            public string assetid;
            public string bbid;
        }
    }
}
