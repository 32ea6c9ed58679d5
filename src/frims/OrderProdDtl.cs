/*
 * Holds one product line of an order, read from a ProdDtl row and kept in its parent's
 * ProdDtl_List, linked by OD_ID.
 */
using System.Web;


namespace FrimsFormDataLib.frims
{
    public class OrderProdDtl
    {
        public long ORTPID;
        public long OD_ID;
        public int OR_Pcs;
        public double OR_Wgt;
        public int OR_Plt;
        public double OR_Cube;
        public string OR_Description;
        public string OR_Destination;
    }
}
