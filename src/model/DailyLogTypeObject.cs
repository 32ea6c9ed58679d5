/*
 * Carries one daily log type row with trimmed column values, serialized to JSON for the
 * GetDailyLogType reply.
 */
namespace FrimsFormDataLib.model
{
    public class DailyLogTypeObject
    {
        public string Dlt_Id { get; set; }
        public string Dlt_Name { get; set; }
        public string Dlt_Status { get; set; }
        public string Dlt_Note { get; set; }
        public string Cust_Id { get; set; }

        public string Dlt_Name_Fr { get; set; }
    }
}
