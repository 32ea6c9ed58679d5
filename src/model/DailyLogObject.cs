/*
 * Holds one uploaded daily log entry, filled from JSON and written column by column by
 * InsertDailyLogPro.
 */
namespace FrimsFormDataLib.model
{
    public class DailyLogObject
    {
        public string DlPin;
        public string DlUser;
        public string DlName;
        public int DlApp;
        public int DlType;
        public int DlMode;
        public long DlStamp;
        public string DlNote;
    }
}
