/*
 * Exposes the phone-facing SOAP operations as ASP.NET web methods and passes each call straight to
 * a processor class, keeping the argument order. Login and logout go to AssetPro. Order and
 * message fetches, order uploads and status updates go to ProcessExchg. Device info, extra-service
 * items, daily logs, pickup scans, select items, notice SMS info, weights and inspections go to
 * ProcessData. Three single calls go to OrdExtrSvcItemProcess, ScanDataPro and
 * OrdSubmitItemProcess. The class keeps no fields, so nothing carries from one request to the next
 * and the calls need no particular order.
 */
using System.Web.Services;
using FrimsFormDataLib.frims;
using FrimsFormDataLib.model;

namespace FrimsFormDataLib
{
    /// <summary>
    /// The SOAP service the drivers' phones call: every web method builds a fresh processor and
    /// returns its Result unchanged.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    public class FrimsDataDB : WebService
    {
        /// <summary>
        /// The login string and the integer reach AssetPro.eLogin untouched; any checking of them
        /// happens there, and the returned Result is the whole SOAP response.
        /// </summary>
        [WebMethod]
        public Result eLogin(string login, int num)
        {
            AssetPro proc = new AssetPro();
            return proc.eLogin(login, num);
        }

        /// <summary>
        /// Takes the same string-plus-integer pair as eLogin, together with a phone number and a
        /// flag, and forwards all four as they arrive.
        /// </summary>
        [WebMethod]
        public Result eLogout(string logout, int num, string tel, int flag)
        {
            AssetPro proc = new AssetPro();
            return proc.eLogout(logout, num, tel, flag);
        }

        [WebMethod]
        public Result GetNewOrders(string str1, int num)
        {
            ProcessExchg proc = new ProcessExchg();
            return proc.GetNewOrders(str1, num);
        }

        [WebMethod]
        public Result GetNewMessage(string str1, int num)
        {
            ProcessExchg proc = new ProcessExchg();
            return proc.GetNewMessage(str1, num);
        }

        /// <summary>
        /// The upload methods here take the phone's cell number first and the payload string
        /// second; the processor, not this class, decides the payload's format.
        /// </summary>
        [WebMethod]
        public Result UploadGetOrderData(string cellno, string data)
        {
            ProcessExchg proc = new ProcessExchg();
            return proc.UploadGetOrderData(cellno, data);
        }

        [WebMethod]
        public Result UploadDeleteOrder(string cellno, string data)
        {
            ProcessExchg proc = new ProcessExchg();
            return proc.UploadDeleteOrder(cellno, data);
        }

        /// <summary>
        /// UpdateOrderStatus and UpdateStatusTogether share one signature and one processor type;
        /// they differ only in the ProcessExchg method they reach.
        /// </summary>
        [WebMethod]
        public Result UpdateOrderStatus(string str1, int int1, string str2)
        {
            ProcessExchg proc = new ProcessExchg();
            return proc.UpdateOrderStatus(str1, int1, str2);
        }

        [WebMethod]
        public Result UpdateStatusTogether(string str1, int int1, string str2)
        {
            ProcessExchg proc = new ProcessExchg();
            return proc.UpdateStatusTogether(str1, int1, str2);
        }

        [WebMethod]
        public Result GetDeviceInfo(string cellno)
        {
            ProcessData proc = new ProcessData();
            return proc.GetDeviceInfo(cellno);
        }

        [WebMethod]
        public Result GetOrdExtrSvcItem(string cellno)
        {
            ProcessData proc = new ProcessData();
            return proc.GetOrdExtrSvcItem(cellno);
        }

        /// <summary>
        /// GetOrdExtrSvcItem above goes through ProcessData, but this call is served by
        /// OrdExtrSvcItemProcess.
        /// </summary>
        [WebMethod]
        public Result GetMockupExtrSvcItem(string cellno)
        {
            OrdExtrSvcItemProcess proc = new OrdExtrSvcItemProcess();
            return proc.GetMockupExtrSvcItem(cellno);
        }

        /// <summary>
        /// Parameter casing differs between methods (CellNo here, cellno elsewhere). The names
        /// become the SOAP element names, so renaming one changes what clients must send.
        /// </summary>
        [WebMethod]
        public Result UploadOrdExtrSvcData(string CellNo, string data, string para)
        {
            ProcessData proc = new ProcessData();
            return proc.UploadOrdExtrSvcData(CellNo, data, para);
        }

        [WebMethod]
        public Result GetDailyLogType(string cellno)
        {
            ProcessData proc = new ProcessData();
            return proc.GetDailyLogType(cellno);
        }

        [WebMethod]
        public Result UploadDailyLog(string CellNo, string data)
        {
            ProcessData proc = new ProcessData();
            return proc.UploadDailyLog(CellNo, data);
        }

        [WebMethod]
        public Result UploadDeviceData(string cellno, string data)
        {
            ProcessData proc = new ProcessData();
            return proc.UploadDeviceData(cellno, data);
        }

        [WebMethod]
        public Result UploadOrdPickupScanData(string cellno, string data)
        {
            ProcessData proc = new ProcessData();
            return proc.UploadOrdPickupScanData(cellno, data);
        }

        [WebMethod]
        public Result GetSelectItemData(string data, string para)
        {
            ProcessData proc = new ProcessData();
            return proc.GetSelectItemData(data, para);
        }

        [WebMethod]
        public Result GetNoticeSmsInfo(string data, string para)
        {
            ProcessData proc = new ProcessData();
            return proc.GetNoticeSmsInfo(data, para);
        }

        [WebMethod]
        public Result UploadtWeight(string cellno, string data)
        {
            ProcessData proc = new ProcessData();
            return proc.UploadtWeight(cellno, data);
        }

        [WebMethod]
        public Result GetInspectionItem(string CellNo)
        {
            ProcessData proc = new ProcessData();
            return proc.GetInspectionItem(CellNo);
        }

        [WebMethod]
        public Result UploadInspectionData(string CellNo, string data)
        {
            ProcessData proc = new ProcessData();
            return proc.UploadInspectionData(CellNo, data);
        }

        [WebMethod]
        public Result UploadInspHx(string CellNo, string data)
        {
            ProcessData proc = new ProcessData();
            return proc.UploadInspHx(CellNo, data);
        }

        /// <summary>
        /// The only call routed to ScanDataPro; it takes three strings, with app and para passed
        /// ahead of the data.
        /// </summary>
        [WebMethod]
        public Result UploadData(string app, string para, string data)
        {
            ScanDataPro proc = new ScanDataPro();
            return proc.UploadData(app, para, data);
        }

        /// <summary>
        /// Keyed by a pin rather than a cell number, and served by OrdSubmitItemProcess.
        /// </summary>
        [WebMethod]
        public Result GetOrdSubmitItem(string pin)
        {
            OrdSubmitItemProcess proc = new OrdSubmitItemProcess();
            return proc.GetOrdSubmitItem(pin);
        }
    }
}
