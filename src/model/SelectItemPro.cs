/*
 * Returns the entries of one selection list as JSON strings after checking the caller.
 * GetSelectItemData decrypts the phone number from data and runs BasicUserPro.CheckUser.
 * GetSelectItem then reads the Brims.dbo.SelectItemMng rows for the list id in para and serializes
 * each one. On success Title is "OK" and Detail holds one JSON object per row; on failure Detail
 * holds one plain message.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Web.Script.Serialization;
using Encryption.Keys;
using FrimsFormDataLib.frims;
using FrimsFormDataLib.DB;

namespace FrimsFormDataLib.model
{
    public class SelectItemPro
    {
        /// <summary>
        /// Shape of each JSON entry: the trimmed Data_Nm, Name_En and Name_Fr values.
        /// </summary>
        public class SelectItemObj
        {
            public string DataName;
            public string NameEn;
            public string NameFr;

        }

        BasicUserInfo userObj;
        public Result GetSelectItemData(string data, string para)
        {
            Result retObj = new Result();
            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(para))
            {
                retObj.Detail.Add("Input Data is null or empty.");
                return retObj;
            }
            

            // Decryption is outside any try, so an exception here goes to the caller.
            Encryption.Keys.Key key = new Encryption.Keys.Key();

            string cellno = key.Decryption(256, data);

            BasicUserPro iPro = new BasicUserPro();
            iPro.CheckUser(retObj, cellno, out userObj);
            if (retObj.Detail.Count > 0)
            {
                return retObj;
            }

            return GetSelectItem(para);
        }

        Result GetSelectItem(string para)
        {
            Result retObj = new Result();

            long listId;
            // para must parse as a long, and only the parsed number is joined into the SQL, so
            // non-numeric text never reaches the query. A parse failure gives the same message as
            // a database error.
            if (!long.TryParse(para, out listId))
            {
                retObj.Detail.Add("The DB operation error.");
                return retObj;
            }

            string sql = "SELECT Data_Nm, Name_En,Name_Fr FROM Brims.dbo.SelectItemMng WHERE List_Id="+listId;

            DbProcess dbp = new DbProcess();

            DataTable dt;

            string strRet = dbp.GetData(Info.db_con, sql, out dt);
            if (strRet != null)
            {
                retObj.Detail.Add("The DB operation error.");
                return retObj;
            }

            // An id with no rows is reported apart from a query failure.
            if (dt == null || dt.Rows.Count == 0)
            {
                retObj.Detail.Add("No Select Data for paramerter.");
                return retObj;
            }

            retObj.Title = "OK";

            foreach (DataRow dr in dt.Rows)
            {
                SelectItemObj obj = GetSelectItem(dr);

                string str = getJsonData(obj);

                retObj.Detail.Add(str);
            }

            return retObj;
        }

        SelectItemObj GetSelectItem(DataRow dr)
        {
            SelectItemObj obj = new SelectItemObj();

            obj.DataName = dr["Data_Nm"].ToString().TrimEnd();
            obj.NameEn = dr["Name_En"].ToString().TrimEnd();
            obj.NameFr = dr["Name_Fr"].ToString().TrimEnd();
           
            return obj;
        }

        string getJsonData(SelectItemObj obj)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();

            string rtnString = js.Serialize(obj);

            return rtnString;
        }
    }
}
