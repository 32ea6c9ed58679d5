/*
 * Exposes the form-data operations as REST POST endpoints. Open builds the host with a streamed
 * web binding and opens it, and the caller keeps the returned host and later closes it; both the
 * console host and the tests open it through Open. Each operation hands the raw request body and
 * the incoming request, which carries the headers, to a fresh FormDataPro. The Result it returns
 * goes back as JSON.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace FrimsFormDataLib
{
    /// <summary>
    /// The REST form-data service: each POST hands the request headers and body to FormDataPro.
    /// </summary>
    [ServiceContract]
    public class FormDataService
    {
        /// <summary>
        /// Opens the service at address, taking request bodies of up to 64 MB (phone photos).
        /// </summary>
        public static WebServiceHost Open(string address)
        {
            WebServiceHost host = new WebServiceHost(typeof(FormDataService), new Uri(address));
            WebHttpBinding binding = new WebHttpBinding();
            // 64 * 1024 * 1024 = 67,108,864 bytes; WCF refuses a larger message before any
            // operation runs.
            binding.MaxReceivedMessageSize = 64 * 1024 * 1024;
            // Streamed mode lets the body reach each operation as the single Stream parameter
            // instead of being buffered into a message first.
            binding.TransferMode = TransferMode.Streamed;
            // An empty relative address puts each UriTemplate directly under the base address, so
            // "UploadFormData" is served at address + "UploadFormData".
            host.AddServiceEndpoint(typeof(FormDataService), binding, "");
            host.Open();
            return host;
        }

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DownloadFormData", ResponseFormat = WebMessageFormat.Json)]
        public Result DownloadFormData(Stream stream)
        {
            // A new FormDataPro is made per request, so no state carries between calls through
            // this class; WebOperationContext.Current is only valid while the call runs.
            return new FormDataPro().DownloadFormData(WebOperationContext.Current.IncomingRequest, stream);
        }

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "UploadFormData", ResponseFormat = WebMessageFormat.Json)]
        public Result UploadFormData(Stream stream)
        {
            // Each remaining operation differs only in the FormDataPro method it calls.
            return new FormDataPro().UploadFormData(WebOperationContext.Current.IncomingRequest, stream);
        }

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "UploadMultiData", ResponseFormat = WebMessageFormat.Json)]
        public Result UploadMultiData(Stream stream)
        {
            return new FormDataPro().UploadMultiData(WebOperationContext.Current.IncomingRequest, stream);
        }

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "UploadFormDataFile", ResponseFormat = WebMessageFormat.Json)]
        public Result UploadFormDataFile(Stream stream)
        {
            return new FormDataPro().UploadFormDataFile(WebOperationContext.Current.IncomingRequest, stream);
        }

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "UploadImageFile", ResponseFormat = WebMessageFormat.Json)]
        public Result UploadImageFile(Stream stream)
        {
            return new FormDataPro().UploadImageFile(WebOperationContext.Current.IncomingRequest, stream);
        }

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetFileInfo", ResponseFormat = WebMessageFormat.Json)]
        public Result GetFileInfo(Stream stream)
        {
            return new FormDataPro().GetFileInfo(WebOperationContext.Current.IncomingRequest, stream);
        }
    }
}
