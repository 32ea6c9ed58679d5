/*
 * Returns the phone, email and body of a stored short message as JSON after checking the caller.
 * GetSmsMng(data, para) decrypts the phone number from data and validates it with
 * BasicUserPro.CheckUser. The one-argument GetSmsMng then looks up Brims.dbo.ShortMessageMng by
 * the numeric ID in para. Success sets Title to "OK" with one JSON object per row in Detail; a
 * failure leaves one plain message.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Web.Script.Serialization;
using FrimsFormDataLib.frims;
using Encryption.Keys;
using FrimsFormDataLib.DB;

namespace FrimsFormDataLib.model
{
    public class SmsMngPro
    {
        BasicUserInfo userObj;
        public Result GetSmsMng(string data, string para)
        {
            Result retObj = new Result();
            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(para))
            {
                retObj.Detail.Add("Input Data is null or empty.");
                return retObj;
            }
            else
            {
                Encryption.Keys.Key key = new Encryption.Keys.Key();

                string cellno = key.Decryption(256, data);

                BasicUserPro iPro = new BasicUserPro();
                iPro.CheckUser(retObj, cellno, out userObj);
                if (retObj.Detail.Count > 0)
                {

                    return retObj;
                }

                return GetSmsMng(para);
            }
        }

        Result GetSmsMng(string para)
        {
            Result retObj = new Result();

            long smsId;
            // Non-numeric para gives the database error message without any query; only the parsed
            // long goes into the SQL.
            if (!long.TryParse(para, out smsId))
            {
                retObj.Detail.Add("The DB operation error.");
                return retObj;
            }

            string sql = "SELECT Phone, Email, Body FROM Brims.dbo.ShortMessageMng WHERE ID=" + smsId;

            DbProcess dbp = new DbProcess();

            DataTable dt;

            string strRet = dbp.GetData(Info.db_con, sql, out dt);
            if (strRet != null)
            {
                retObj.Detail.Add("The DB operation error.");
                return retObj;
            }

            // An ID with no row is reported apart from a query failure.
            if (dt == null || dt.Rows.Count == 0)
            {
                retObj.Detail.Add("No Select Data for paramerter.");
                return retObj;
            }

            retObj.Title = "OK";

            foreach (DataRow dr in dt.Rows)
            {
                SmsMngObj obj = GetSelectItem(dr);

                string str = getJsonData(obj);

                retObj.Detail.Add(str);
            }

            return retObj;
        }

        /// <summary>
        /// A NULL column comes back as DBNull and becomes an empty string through ToString.
        /// </summary>
        SmsMngObj GetSelectItem(DataRow dr)
        {
            SmsMngObj obj = new SmsMngObj();

            obj.Phone = dr["Phone"].ToString().TrimEnd();
            obj.Email = dr["Email"].ToString().TrimEnd();
            obj.Body = dr["Body"].ToString().TrimEnd();

            return obj;
        }

        string getJsonData(SmsMngObj obj)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();

            string rtnString = js.Serialize(obj);

            return rtnString;
        }
    }
}
