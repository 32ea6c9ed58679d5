/*
 * Wraps the login and logout calls of DBAsset into Result objects. Each call builds a new DBAsset,
 * and the status string it returns decides the Title: it is set to "OK" only when the status is
 * exactly "OK". Logout puts the status itself into Detail, while login puts the out data there.
 */
namespace FrimsFormDataLib.frims
{
    public class AssetPro
    {
        public Result eLogin(string login, int num)
        {         
            string data;
            DBAsset obj = new DBAsset();
            string strRet = obj.Login(login, num, out data);
            return GetLastResult(strRet, data);
        }

        public Result eLogout(string logout, int num, string tel, int flag)
        {
            DBAsset obj = new DBAsset();
            string strRet = obj.Logout(logout, num, tel, flag);
            return GetLastResult(strRet);
        }

        Result GetLastResult(string strRet)
        {
            Result ret = new Result();

            if (strRet != "OK")
            {
                ret.Detail.Add(strRet);
            }
            else
            {
                ret.Title = "OK";
                ret.Detail.Add(strRet);
            }

            return ret;
        }

        /// <summary>
        /// Both branches add data, so on a failed login the caller sees the out data rather than
        /// the status string.
        /// </summary>
        Result GetLastResult(string strRet, string data)
        {
            Result ret = new Result();

            if (strRet != "OK")
            {
                ret.Detail.Add(data);
            }
            else
            {
                ret.Title = "OK";
                ret.Detail.Add(data);
            }
            return ret;
        }
    }
}
