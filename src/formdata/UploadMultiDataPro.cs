/*
 * Entry point for nested uploads. It uses the same dispatch as UploadFormDataPro, but the object
 * comes from GetMFormDataObj, so fields and files come from the multipart body inside the first
 * uploaded file.
 */
using System.IO;
using System.ServiceModel.Web;

using HttpMultipartParser;

using FrimsFormDataLib.frims;

namespace FrimsFormDataLib.formdata
{
    public class UploadMultiDataPro
    {
        FormDataObj obj = null;

        public Result Done(IncomingWebRequestContext webRequestContext, Stream stream)
        {
            Log.WriteLog("Upload MultiData Pro: start");

            Result result = new Result();
            obj = DataInfo.GetMFormDataObj(webRequestContext, stream, result);
            // An empty Detail means GetMFormDataObj created obj, including the inner parse.
            if(result.Detail.Count == 0)
            {
                if (obj.Method == DataInfo.UPL_FD_DOC_CAPTURE)
                {
                    DocCapture doc = new DocCapture();
                    doc.SaveData(obj, result);
                }
                else if (obj.Method == DataInfo.UPL_FD_ORD_COMPLETED)
                {
                    OrderCompleted doc = new OrderCompleted();
                    doc.SaveData(obj, result);
                }
                else if (obj.Method == DataInfo.UPL_FD_GPS_DATA)
                {
                    Log.WriteLog("Go to LocationData");
                    LocationData doc = new LocationData();
                    doc.SaveData(obj, result);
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
