/*
 * Holds one record as sixteen public string fields with no methods, validation or defaults, so
 * every field stays null until a caller assigns it.
 */
namespace FrimsFormDataLib.crossdock
{
    public class DockDetailObject
    {
        public string Crdctrl;
        public string Puhtrm;
        public string Cddtrm;
        public string Puhpuu;
        public string Puhtrp;
        public string Puhdat;
        public string PhproNo;
        public string Optndr;
        public string Phtpcs;
        public string Phtwgt;
        public string Crdtype;
        public string Crduser;
        public string Crddate;
        public string Crdtime;
        public string Crdevice;
        public string Cdexcod;

    }
}
