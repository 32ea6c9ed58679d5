/*
 * String fields for one user row, read by BasicUserPro.GetUserInfo from the asset, department and
 * customer join.
 */
namespace FrimsFormDataLib.frims
{
    public class BasicUserInfo 
    {
        public string Asset_ID;
        public string Dept_ID;
        public string Cust_ID;
        public string Asset_AppName;
        public string Asset_Pin;
        public string Asset_Phone;
        public string Asset_BBID;
        public string Cust_Pro_Len;
        public string Conn_String;
        public string Cust_Cd_Mode;
    }
}
