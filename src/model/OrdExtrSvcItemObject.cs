/*
 * Holds the text fields of one extra service item record, including its customer id, as plain
 * string properties with no logic of their own.
 */
namespace FrimsFormDataLib.model
{
    public class OrdExtrSvcItemObject
    {
        public string Oesi_Id { get; set; }
        public string Oesi_Name { get; set; }
        public string Oesi_Type { get; set; }
        public string Oesi_Addday { get; set; }
        public string Oesi_Note { get; set; }
        public string Cust_Id { get; set; }
        public string Oesi_Item { get; set; }
        public string Oesi_Unit { get; set; }
        public string Oesi_Name_Fr { get; set; }
    }

}
