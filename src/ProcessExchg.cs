/*
 * Thin pass-through layer: each public method builds a fresh worker object, passes its arguments
 * on unchanged and returns the worker's Result as is, with no state kept between calls.
 */
using FrimsFormDataLib.frims;
using FrimsFormDataLib.model;

namespace FrimsFormDataLib
{
    public class ProcessExchg
    {
        /// <summary>
        /// Forwards both arguments to OrderDataPro.GetOrders; because each call makes its own
        /// OrderDataPro, nothing is shared between calls.
        /// </summary>
        public Result GetNewOrders(string str1, int num)
        {
            OrderDataPro orderDataPro= new OrderDataPro();
            Result res= orderDataPro.GetOrders(str1, num);
            return res;
        }

        public Result GetNewMessage(string str1, int num)
        {
            MessageDataPro messageDataPro= new MessageDataPro();
            Result res= messageDataPro.GetMessages(str1, num);
            return res;
        }

        /// <summary>
        /// Both upload methods and the two status updates below each make their own OrderUpdatePro,
        /// so every call starts from a newly built instance.
        /// </summary>
        public Result UploadGetOrderData(string cellno, string data)
        {
            OrderUpdatePro orderUpdatePro= new OrderUpdatePro();
            Result res= orderUpdatePro.UploadGetOrderData(cellno, data);
            return res;
        }

        public Result UploadDeleteOrder(string cellno, string data)
        {
            OrderUpdatePro orderUpdatePro= new OrderUpdatePro();
            Result res= orderUpdatePro.UploadDeleteOrder(cellno, data);
            return res;
        }

        public Result UpdateOrderStatus(string str1, int int1, string str2)
        {
            OrderUpdatePro orderUpdatePro = new OrderUpdatePro();
            Result res = orderUpdatePro.UpdateOrderStatus(str1, int1, str2);
            return res;
        }
        public Result UpdateStatusTogether(string str1, int int1, string str2)
        {
            OrderUpdatePro orderUpdatePro = new OrderUpdatePro();
            Result res = orderUpdatePro.UpdateStatusTogether(str1, int1, str2);
            return res;
        }
    }
}
