/*
 * Holds one order as sent to the device. The header fields are copied by name from the OrderDetail
 * columns, times stay as strings, and ProdDtl_List gathers the order's product lines. Public
 * fields let the object be serialized to JSON directly.
 */
using System.Collections.Generic;
using System.Web;


namespace FrimsFormDataLib.frims
{
    public class OrderDetail
    {
        public long OD_ID;
        public short OD_DepartId;
        public long OD_OrderNo;
        public short OD_SeqId;
        public string OD_DriverNo;
        public string OD_UnitId;
        public string OD_Trailer;
        public int OD_Stop;
        public int OD_Type;
        public int OD_Status;
        public int OD_SubStatus;
        public string OD_Company;
        public string OD_Address1;
        public string OD_Address2;
        public string OD_City;
        public string OD_Prov;
        public string OD_Country;
        public string OD_Postal;
        public string OD_Phone;
        public string OD_Contact;
        public string OD_OrderTime;
        public string OD_Appt;
        public string OD_Arrived;
        public string OD_Comp_Date;
        public string OD_Departed;
        public int OD_TPcs;
        public double OD_TWgt;
        public int OD_TPlt;
        public int OD_TCube;
        public string OD_Message1;
        public string OD_Message2;
        public string OD_Message3;

        /// <summary>
        /// Initialized here so product lines can be added without a null check; for an order with
        /// no lines it stays empty.
        /// </summary>
        public List<OrderProdDtl> ProdDtl_List = new List<OrderProdDtl>();
    }
}
