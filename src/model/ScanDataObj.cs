/*
 * Carries one scanned order record as string properties. ScanDataPro deserializes a JSON array
 * into these and serializes each one back to JSON for storage, and Qsaord serves as the Id in
 * per-record error messages.
 */
namespace FrimsFormDataLib.model
{
    public class ScanDataObj
    {
        public string Qsacpy { get; set; }
        public string QdivNo { get; set; }
        public string Qsacpn { get; set; }
        public string Qsaord { get; set; }
        public string Qsaseq { get; set; }
        public string Qpdflg { get; set; }
        public string QproNo { get; set; }
        public string Qwgt { get; set; }
        public string Qpcs { get; set; }
        public string Qskids { get; set; }        
        public string Qconname { get; set; }
        public string Qconcity { get; set; }
        public string Qconprov { get; set; }
        public string Qpaytype { get; set; }
        public string Qscanstamp { get; set; }
        public string Qtrandate { get; set; }
        public string Qtrantime { get; set; }      
        public string OrderId { get; set; }
        public string Status { get; set; }
    }
}
