/*
 * Delivers pending orders to a device in the same way messages are delivered. GetOrders checks the
 * token with DBUtil.CheckToken and selects the unit's orders joined to their product lines. The
 * rows are grouped into OrderDetail objects, each holding its OrderProdDtl list, and returned as
 * JSON in Result.Detail. OD_SendTime is then stamped with the current UTC time. An order is
 * selected only while OD_UpdateTime is at or after OD_SendTime and its order time falls after a
 * four-day cutoff, so stamping hides it until it is updated again.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Data.Odbc;
using FrimsFormDataLib.DB;


namespace FrimsFormDataLib.frims
{
    public class OrderDataPro
    {
        /// <summary>
        /// Same Result contract as message delivery: Title is "OK" only when at least one order is
        /// found, errors go into Detail, and a stamping failure is appended after the JSON.
        /// </summary>
        public Result GetOrders(string str1, int int1)
        {
            Result ret = new Result();
            string assetId = "";
            string tel = "";
            List<OrderDetail> list;

            string err = DBUtil.CheckToken(str1, int1, out assetId, out tel);
            if (err != "OK")
            {
                ret.Detail.Add(err);
                return ret;
            }

            err = GetOrdersFromDB(assetId, out list);
            if (err != "OK")
            {
                ret.Detail.Add(err);
                return ret;
            }

            if (list != null && list.Count > 0)
            {
                string msgStr = GetOrdersString(list);
                ret.Title = "OK";
                ret.Detail.Add(msgStr);

                err = SaveSendTime(list);
                if (err != "OK")
                {
                    ret.Detail.Add(err);
                }
            }
            return ret;
        }
        /// <summary>
        /// Info.msg starts as "OK" and becomes "Error" plus the message on failure, in which case
        /// the returned list is empty rather than null.
        /// </summary>
        public string GetOrdersFromDB(string assetId, out List<OrderDetail> list)
        {
            Info.msg = "OK";
            list = new List<OrderDetail>();

            try
            {
                DataTable dt;

                DbProcess db = new DbProcess();

                string sql = GetSelectOrdersSql(assetId);

                string err = db.GetData(Info.db_con, sql, out dt);
                if (err != null) Info.msg = "Error" + err;
                else
                {
                    list = SetOrderList(dt);

                }
            }
            catch (Exception e)
            {
                Info.msg = "Error" + e.Message;
            }
            finally
            {
            }
            return Info.msg;
        }

        string GetOrdersString(List<OrderDetail> list)
        {
            string msgs = "";
            if (list.Count > 0)
            {
                msgs = Json.Serialize(list);
            }
            return msgs;
        }

        string GetSelectOrdersSql(string assetId)
        {
            string beforeDate;
            StringBuilder builder;

            // The cutoff uses local time and keeps only the date. Run on the 10th at any hour, it
            // yields the 6th, and only orders whose OD_OrderTime is later than that date are
            // selected.
            DateTime dt = DateTime.Now;
            dt = dt.AddDays(-4);
            beforeDate = dt.ToString("yyyy-MM-dd");
            builder = new StringBuilder(3);
            // The left join keeps an order without product lines as a single row whose ProdDtl
            // columns are NULL; an order with three lines comes back as three rows.
            builder.Append("select * from OrderDetail as B left join ProdDtl as C on B.OD_ID = C.OD_ID where B.OD_UnitId='");
            builder.Append((assetId ?? "").Replace("'", "''"));
            builder.Append("' and B.OD_UpdateTime >= B.OD_SendTime");

            builder.Append(" and B.OD_OrderTime>'");
            builder.Append(beforeDate);
            // Ordering by OD_ID is required because SetOrderList merges only consecutive rows of
            // the same order.
            builder.Append("' order by B.OD_ID");
            return builder.ToString();
        }

        /// <summary>
        /// Runs one UPDATE per order over a single connection; the first failure stops the loop and
        /// earlier updates stay.
        /// </summary>
        public string SaveSendTime(List<OrderDetail> list)
        {
            Info.msg = "OK";
            OdbcConnection conn = null;
            OdbcCommand ocmd = null;

            try
            {
                conn = new OdbcConnection(Info.db_con);
                conn.Open();

                foreach (OrderDetail obj in list)
                {
                    string sql = GetUpdateOrdersSendTimeSql(obj);

                    ocmd = new OdbcCommand(sql, conn);
                    ocmd.ExecuteNonQuery();
                    ocmd.Dispose();
                }
            }
            catch (Exception e)
            {
                Info.msg = "Error" + e.Message;
            }
            finally
            {
                if (conn != null) conn.Close();
                if (ocmd != null) ocmd.Dispose();
            }
            return Info.msg;
        }

        string GetUpdateOrdersSendTimeSql(OrderDetail obj)
        {
            StringBuilder builder = new StringBuilder(5);
            builder.Append("update OrderDetail set OD_SendTime='");
            // The stamp is UTC, while the select's four-day cutoff is computed in local time.
            builder.Append(DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            builder.Append("' where OD_ID='");
            builder.Append(obj.OD_ID);
            builder.Append("'");
            return builder.ToString();
        }

        /// <summary>
        /// Groups the joined rows into orders by watching for OD_ID to change. Rows with ids 5, 5,
        /// 7 give two orders: the first with up to two product lines, the second with up to one.
        /// The placeholder starts with OD_ID 0, so leading rows with id 0 attach to it and never
        /// reach the list.
        /// </summary>
        public List<OrderDetail> SetOrderList(DataTable dt)
        {
            List<OrderDetail> list = new List<OrderDetail>();
            OrderDetail tmp = new OrderDetail();
            long ODId;
            foreach (DataRow dr in dt.Rows)
            {
                ODId = (long)Utilities.GetValue(dr, "OD_ID");
                if (tmp.OD_ID != ODId)
                {
                    tmp = new OrderDetail();
                    tmp.OD_ID = ODId;
                    SetOrderDetail(dr, tmp);

                    // The order is added before its first product line; because the list holds the
                    // same object, lines added later still appear in it.
                    list.Add(tmp);

                    SetOrderProdDtl(dr, tmp);
                }
                else
                {
                    SetOrderProdDtl(dr, tmp);
                }
            }
            return list;

        }
        /// <summary>
        /// OD_ID is set by the caller. Times are read as strings and passed on unparsed.
        /// </summary>
        public void SetOrderDetail(DataRow dr, OrderDetail obj)
        {
            obj.OD_DepartId = (short)Utilities.GetValue(dr, "OD_DepartId"); 
            obj.OD_OrderNo = (long)Utilities.GetValue(dr, "OD_OrderNo"); 
            obj.OD_SeqId = (short)Utilities.GetValue(dr, "OD_SeqId"); 
            obj.OD_DriverNo = (string)Utilities.GetValue(dr, "OD_DriverNo"); 
            obj.OD_UnitId = (string)Utilities.GetValue(dr, "OD_UnitId"); 
            obj.OD_Trailer = (string)Utilities.GetValue(dr, "OD_Trailer"); 
            obj.OD_Stop = (int)Utilities.GetValue(dr, "OD_Stop"); 
            obj.OD_Type = (int)Utilities.GetValue(dr, "OD_Type"); 
            obj.OD_Status = (int)Utilities.GetValue(dr, "OD_Status"); 
            obj.OD_SubStatus = (int)Utilities.GetValue(dr, "OD_SubStatus"); 
            obj.OD_Company = (string)Utilities.GetValue(dr, "OD_Company"); 
            obj.OD_Address1 = (string)Utilities.GetValue(dr, "OD_Address1"); 
            obj.OD_Address2 = (string)Utilities.GetValue(dr, "OD_Address2"); 
            obj.OD_City = (string)Utilities.GetValue(dr, "OD_City"); 
            obj.OD_Prov = (string)Utilities.GetValue(dr, "OD_Prov"); 
            obj.OD_Country = (string)Utilities.GetValue(dr, "OD_Country"); 
            obj.OD_Postal = (string)Utilities.GetValue(dr, "OD_Postal"); 
            obj.OD_Phone = (string)Utilities.GetValue(dr, "OD_Phone"); 
            obj.OD_Contact = (string)Utilities.GetValue(dr, "OD_Contact"); 
            obj.OD_OrderTime = (string)Utilities.GetValue(dr, "OD_OrderTime"); 
            obj.OD_Appt = (string)Utilities.GetValue(dr, "OD_Appt"); 
            obj.OD_Arrived = (string)Utilities.GetValue(dr, "OD_Arrived"); 
            obj.OD_Comp_Date = (string)Utilities.GetValue(dr, "OD_Comp_Date"); 
            obj.OD_Departed = (string)Utilities.GetValue(dr, "OD_Departed"); 
            obj.OD_TPcs = (int)Utilities.GetValue(dr, "OD_TPcs"); 
            obj.OD_TWgt = (double)Utilities.GetValue(dr, "OD_TWgt"); 
            obj.OD_TPlt = (int)Utilities.GetValue(dr, "OD_TPlt"); 
            obj.OD_TCube = (int)Utilities.GetValue(dr, "OD_TCube"); 
            obj.OD_Message1 = (string)Utilities.GetValue(dr, "OD_Message1"); 
            obj.OD_Message2 = (string)Utilities.GetValue(dr, "OD_Message2"); 
            obj.OD_Message3 = (string)Utilities.GetValue(dr, "OD_Message3");
        }

        /// <summary>
        /// A row whose ORTPID reads as 0 or less adds no line, so an order from the left join with
        /// no products keeps an empty list.
        /// </summary>
        public void SetOrderProdDtl(DataRow dr, OrderDetail obj)
        {
            long ORTPID = Utilities.GetLongValue(dr, "ORTPID");
            if (ORTPID > 0)
            {
                OrderProdDtl tmp = new OrderProdDtl();

                tmp.ORTPID = ORTPID;
                tmp.OD_ID = (long)Utilities.GetValue(dr, "OD_ID"); 
                tmp.OR_Pcs = (int)Utilities.GetValue(dr, "OR_Pcs"); 
                tmp.OR_Wgt = (double)Utilities.GetValue(dr, "OR_Wgt"); 
                tmp.OR_Plt = (int)Utilities.GetValue(dr, "OR_Plt"); 
                tmp.OR_Cube = (double)Utilities.GetValue(dr, "OR_Cube"); 
                tmp.OR_Description = (string)Utilities.GetValue(dr, "OR_Description"); 
                tmp.OR_Destination = (string)Utilities.GetValue(dr, "OR_Destination");
                obj.ProdDtl_List.Add(tmp);
            }
        }
    }
}//end of namespace
