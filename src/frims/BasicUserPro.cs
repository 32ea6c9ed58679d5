/*
 * Looks up the user record tied to a phone number and checks it for the request handlers.
 * CheckUser calls the BasicUserInfo overload of GetUserInfo, which runs the DataTable overload's
 * query and maps the first row. Problems are added as messages to the caller's Result.Detail, so
 * callers treat a non-empty Detail as a failed check.
 */
using System.Data;
using FrimsFormDataLib.DB;

namespace FrimsFormDataLib.frims
{
    public class BasicUserPro
    {
        /// <summary>
        /// Detail stays empty only when a row was found with a non-empty connection string. A
        /// lookup error, a missing row or an empty Cust_As_Cstr each add a message, and userObj is
        /// still set in the last case.
        /// </summary>
        public void CheckUser(Result ret, string cellno, out BasicUserInfo userObj)
        {

            string msgString = null;
            userObj = null;

            msgString = GetUserInfo(cellno, out userObj);
            if (msgString != null)
            {
                ret.Detail.Add(msgString);
            }

            if (userObj == null)
            {
                ret.Detail.Add("Permission Denied.");
                return;
            }
            else
            {
                if (string.IsNullOrEmpty(userObj.Conn_String))
                {
                    ret.Detail.Add("Invalid Customer.");
                    return;
                }
            }
        }

        /// <summary>
        /// Returns null on success. bUserInfo stays null when the query fails or finds no rows, and
        /// only the first row is used when several match. A failure reading Cust_As_Cstr or
        /// Cust_Cd_Mode is logged and returned, while bUserInfo keeps the fields already set.
        /// </summary>
        public string GetUserInfo(string cellno, out BasicUserInfo bUserInfo)
        {
            string strRet=null;
            bUserInfo = null;
            DataTable dt;
            strRet = GetUserInfo(cellno, out dt);
            if (strRet == null)
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    bUserInfo = new BasicUserInfo();
                    bUserInfo.Asset_ID = dr["Asset_ID"].ToString();
                    bUserInfo.Dept_ID = dr["Dept_ID"].ToString();
                    bUserInfo.Cust_ID = dr["Cust_ID"].ToString();
                    bUserInfo.Asset_AppName = dr["Asset_AppName"].ToString().TrimEnd();
                    bUserInfo.Asset_Pin = dr["Asset_Pin"].ToString().TrimEnd();
                    bUserInfo.Asset_Phone = dr["Asset_Phone"].ToString().TrimEnd();
                    bUserInfo.Asset_BBID = dr["Asset_BBID"].ToString().TrimEnd();

                    if (dr["Cust_Pro_Len"] != null)
                    {
                        bUserInfo.Cust_Pro_Len = dr["Cust_Pro_Len"].ToString().TrimEnd();
                    }

                    try
                    {
                        // A database NULL arrives as DBNull, which passes this check and becomes
                        // an empty string; CheckUser then reports it as an invalid customer.
                        if (dr["Cust_As_Cstr"] != null)
                        {
                            bUserInfo.Conn_String = dr["Cust_As_Cstr"].ToString().TrimEnd();
                        }
                    }
                    catch (System.Exception exx)
                    {
                        Log.WriteLog("Get Conn_String error: " + exx.Message);
                        strRet = exx.Message;
                    }

                    try
                    {
                        if (dr["Cust_Cd_Mode"] != null)
                        {
                            bUserInfo.Cust_Cd_Mode = dr["Cust_Cd_Mode"].ToString().TrimEnd();
                        }
                    }
                    catch (System.Exception exx)
                    {
                        Log.WriteLog("Get Conn_String error: " + exx.Message);
                        strRet = exx.Message;
                    }

                }
            }

            return strRet;
        }

        /// <summary>
        /// The WHERE clause comes from DBUtil.GetTelConditions for alias A. The LEFT JOINs keep the
        /// asset row even when no department or customer matches, and the caller treats a non-null
        /// return as an error message.
        /// </summary>
        public string GetUserInfo(string cellno, out DataTable dt)
        {
            string strRet = null;
            dt = null;
            
            string sql = "SELECT A.Asset_ID, A.Dept_ID, B.Cust_ID, A.Asset_AppName, A.Asset_Pin,  A.Asset_Phone, A.Asset_BBID, C.Cust_Pro_Len,"
                  + "C.Cust_As_Cstr,C.Cust_Cd_Mode FROM Brims.dbo.Asset AS A "
                  + "LEFT JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID "
                  + "LEFT JOIN Brims.dbo.Customer AS C ON C.Cust_ID=B.Cust_ID WHERE "
                  + DBUtil.GetTelConditions(cellno, "A");

            Log.WriteLog("Get User SQL:" + sql);

            DbProcess dbp = new DbProcess();
            strRet = dbp.GetData(Info.db_con, sql, out dt);
            return strRet;
        }
    }
}
