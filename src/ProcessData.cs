/*
 * Exposes one method per data operation. Each method creates a new processor object, passes the
 * cell number, data text or parameter through unchanged and returns that processor's Result.
 * Nothing is shared between calls, so the methods need no particular order.
 */
using FrimsFormDataLib.model;



namespace FrimsFormDataLib
{
    public class ProcessData
    {
        public Result GetDeviceInfo(string cellno)
        {
            DeviceInfoPro info = new DeviceInfoPro();
            Result result = info.GetDeviceInfo(cellno);

            return result;
        }

        public Result GetOrdExtrSvcItem(string cellno)
        {
            OrdExtrSvcItemProcess info = new OrdExtrSvcItemProcess();
            Result result = info.GetOrdExtraSvcItem(cellno);

            return result;
        }

        public Result GetDailyLogType(string cellno)
        {
            DailyLogTypeProcess info = new DailyLogTypeProcess();
            Result result = info.GetDailyLogType(cellno);

            return result;
        }

        /// <summary>
        /// DailyLogTypeProcess serves both the type lookup above and this upload, each call with
        /// its own instance.
        /// </summary>
        public Result UploadDailyLog(string CellNo, string data)
        {
            DailyLogTypeProcess info = new DailyLogTypeProcess();
            Result result = info.UploadDailyLog(CellNo, data);

            return result;
        }

        public Result UploadDeviceData(string cellno, string data)
        {
            DeviceDataPro info = new DeviceDataPro();
            Result result = info.UploadData(cellno, data);

            return result;
        }

        /// <summary>
        /// para is passed on as the third argument beside CellNo and data, without checks here.
        /// </summary>
        public Result UploadOrdExtrSvcData(string CellNo, string data, string para)
        {
            OrdExtrSvcDProcess info = new OrdExtrSvcDProcess();
            Result result = info.UploadOrdExtrSvcData(CellNo, data, para);

            return result;
        }

        public Result UploadOrdPickupScanData(string cellno, string data)
        {
            OrdPickupScanPro info = new OrdPickupScanPro();
            Result result = info.UploadOrdPickupScanData(cellno, data);

            return result;
        }

        /// <summary>
        /// This method and GetNoticeSmsInfo take no cell number; data and para go straight to the
        /// processor.
        /// </summary>
        public Result GetSelectItemData(string data, string para)
        {
            SelectItemPro info = new SelectItemPro();
            Result result = info.GetSelectItemData(data, para);

            return result;
        }

        public Result GetNoticeSmsInfo(string data, string para)
        {
            SmsMngPro info = new SmsMngPro();
            Result result = info.GetSmsMng(data, para);

            return result;
        }

        public Result UploadtWeight(string cellno, string data)
        {
            WtPro info = new WtPro();
            Result result = info.UploadWtData(cellno, data);

            return result;
        }

        /// <summary>
        /// Each of the three inspection methods builds its own InspectionPro, so no processor state
        /// carries from one call to the next.
        /// </summary>
        public Result GetInspectionItem(string CellNo)
        {
            InspectionPro info = new InspectionPro();
            Result result = info.GetInspectionItem(CellNo);

            return result;
        }

        public Result UploadInspectionData(string CellNo, string data)
        {
            InspectionPro info = new InspectionPro();
            Result result = info.UploadInspectionData(CellNo, data);

            return result;
        }

        public Result UploadInspHx(string CellNo, string data)
        {
            InspectionPro info = new InspectionPro();
            Result result = info.UploadInspHx(CellNo, data);

            return result;
        }


    }
}
