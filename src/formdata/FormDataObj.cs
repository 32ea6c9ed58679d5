/*
 * Carries one parsed request from DataInfo to the handlers: the cell number, the Method, Stamp and
 * Id fields, the parser that holds all parts, and the user found for the cell number.
 */
using System.ServiceModel.Web;

using FrimsFormDataLib.frims;

using HttpMultipartParser;

namespace FrimsFormDataLib.formdata
{
    public class FormDataObj
    {
        public string Method
        {
            get; set;
        }

        public string Stamp
        {
            get; set;
        }
        public string Id
        {
            get; set;
        }
        public string CellNo
        {
            get; set;
        }
        /// <summary>
        /// For multi-data uploads this is the parser of the inner body, not of the outer request.
        /// </summary>
        public MultipartFormDataParser parser
        {
            get; set;
        }
        public BasicUserInfo userObj
        {
            get; set;
        }
    }
}
