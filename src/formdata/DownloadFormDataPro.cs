/*
 * Handles login and logout requests: it builds the FormDataObj, runs the action chosen by its
 * Method, and sets Title to "OK" only when no step added an error.
 */
using System.IO;
using System.ServiceModel.Web;

using FrimsFormDataLib.frims;

namespace FrimsFormDataLib.formdata
{
    public class DownloadFormDataPro
    {
        FormDataObj obj = null;

        public Result Done(IncomingWebRequestContext webRequestContext, Stream stream)
        {
            Result result = new Result();
            obj = DataInfo.GetFormDataObj(webRequestContext, stream, result);

            // An empty Detail here also means obj is not null, because GetFormDataObj creates it
            // only when no error occurred.
            if (result.Detail.Count == 0)
            {
                if (obj.Method == DataInfo.LOG_IN_PRO)
                {
                    DBAsset asset = new DBAsset();
                    // The User and Pswd form fields are checked by DBAsset, which reports failures
                    // in result.
                    asset.LogInProcess(result, obj.userObj, DataInfo.GetData("User", obj.parser.Parameters), DataInfo.GetData("Pswd", obj.parser.Parameters));
                }
                else if (obj.Method == DataInfo.LOG_OFF_PRO)
                {
                    // LogoutRecord returns "OK" or an error message.
                    string ret = new DBAsset().LogoutRecord(obj.userObj.Asset_ID, null, obj.CellNo, 0);
                    if (ret != "OK")
                        result.Detail.Add(ret);
                }
                else
                    result.Detail.Add(DataInfo.ERR_WRONG_METHOD);


                if (result.Detail.Count == 0)
                    result.Title = "OK";
            }

            return result;
        }
    }
}
