/*
 * Tests the order and message calls of FrimsDataDB and the AS400 update queue fed by order
 * updates. AddOrder and Update build the order rows and status JSON that FormDataTests also uses.
 * Changes bound for the AS400 land in UptoAS400 later than the call returns, so WaitForAS400 polls
 * before the rows are checked. The constructor resets the database before each test.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using FrimsFormDataLib.model;
using System.Threading;
using Xunit;

namespace FrimsFormDataLib.Tests
{
    public class OrderTests
    {
        readonly FrimsDataDB service = new FrimsDataDB();

        public OrderTests()
        {
            Db.Reset();
        }

        /// <summary>
        /// OD_OrderNo is id + 1000, so order 9001 is order number 10001; unit "700" ties the order
        /// to the seeded asset.
        /// </summary>
        internal static void AddOrder(long id)
        {
            Db.Exec("insert into OrderDetail (OD_ID, OD_DepartId, OD_OrderNo, OD_SeqId, OD_UnitId, OD_Company, OD_TWgt, OD_OrderTime, OD_UpdateTime) values (?, ?, ?, ?, ?, ?, ?, ?, ?)",
                id, (short)70, id + 1000, (short)1, "700", "Maple Foods", 1200.5, DateTime.Now, new DateTime(2026, 1, 1));
        }

        [Fact]
        public void GetNewOrdersSendsTheOrdersWithTheirProductLinesOnce()
        {
            string token = Phone.Login();
            AddOrder(9001);
            AddOrder(9002);
            string prodDtl = "insert into ProdDtl (ORTPID, OD_ID, OR_Pcs, OR_Wgt, OR_Description) values (?, ?, ?, ?, ?)";
            Db.Exec(prodDtl, 1L, 9001L, 3, 450.0, "Skids");
            Db.Exec(prodDtl, 2L, 9002L, 1, 90.0, "Box");
            Db.Exec(prodDtl, 3L, 9001L, 2, 100.0, "Drums");

            Result result = service.GetNewOrders(Phone.Token(token), 6);

            Expect.Ok(result);
            Assert.Contains("\"OD_ID\":9001,\"OD_DepartId\":70,\"OD_OrderNo\":10001", result.Detail[0]);
            Assert.Contains("\"ProdDtl_List\":[{\"ORTPID\":1,\"OD_ID\":9001,\"OR_Pcs\":3,\"OR_Wgt\":450", result.Detail[0]);
            Assert.Contains("\"OD_ID\":9002", result.Detail[0]);
            // Each order appears exactly once, whatever number of product lines it has.
            Assert.Equal(2, Regex.Matches(result.Detail[0], "\"OD_DepartId\"").Count);
            // Orders already sent are not sent again.
            Assert.Empty(service.GetNewOrders(Phone.Token(token), 6).Detail);
        }

        [Fact]
        public void GetNewMessageSendsTheMessagesToTheAssetOnce()
        {
            string token = Phone.Login();
            // Msg_To 700 addresses the message to the logged-in asset.
            Db.Exec("insert into Messages (Msg_ID, Msg_From, Msg_To, Msg_Short, Msg_Info, Msg_TimeStamp, Msg_Urgent) values (?, ?, ?, ?, ?, ?, ?)",
                51L, 700L, 700L, "Call dispatch", "Dock 4 is closed", new DateTime(2026, 12, 1, 10, 0, 0), true);

            Result result = service.GetNewMessage(Phone.Token(token), 6);

            Expect.Ok(result);
            Assert.Contains("\"Msg_ID\":51,\"Msg_From\":700", result.Detail[0]);
            Assert.Contains("\"User\":\"driver\",\"Msg_Short\":\"Call dispatch\",\"Msg_Info\":\"Dock 4 is closed\",\"Msg_Urgent\":true", result.Detail[0]);
            // A message already sent is not sent again.
            Assert.Empty(service.GetNewMessage(Phone.Token(token), 6).Detail);
        }

        [Fact]
        public void GotAndDeletedOrdersAreTimed()
        {
            // Order ids come comma-separated after the cell number.
            Expect.Ok(service.UploadGetOrderData(Db.Cell, "9001,9002"));
            Expect.Ok(service.UploadDeleteOrder(Db.Cell, "9003"));

            Assert.Equal(2L, Db.Scalar("select count(*) from OrderGetTime where OD_ID in (9001, 9002) and OD_Get_Time is not null"));
            Assert.Equal(1L, Db.Scalar("select count(*) from OrderDeleteTime where OD_ID = 9003 and OD_Del_Time is not null"));
            // A non-numeric id yields the text of the failed number parse as the Detail.
            Assert.StartsWith("Input string", service.UploadGetOrderData(Db.Cell, "x").Detail[0]);
        }

        /// <summary>
        /// Builds one status update as JSON: orderno id + 1000, department 70, sequence 1, type P,
        /// updatetime 1765620000000 ms (10:00 UTC), and datas inserted as given.
        /// </summary>
        internal static string Update(long id, string status, string arrived, string completed, string departed, string datas)
        {
            return "{\"id\":\"" + id + "\",\"status\":\"" + status + "\",\"arrived\":\"" + arrived + "\",\"completed\":\"" + completed
                + "\",\"departed\":\"" + departed + "\",\"updatetime\":\"\\/Date(1765620000000)\\/\",\"departid\":\"70\",\"orderno\":\""
                + (id + 1000) + "\",\"seqid\":\"1\",\"type\":\"P\",\"datas\":[" + datas + "]}";
        }

        /// <summary>
        /// Polls up to 100 times at 100 ms, about 10 s, then returns the rows sorted by their SQL
        /// text, whatever count was reached.
        /// </summary>
        internal static DataTable WaitForAS400(int count)
        {
            for (int i = 0; i < 100 && (long)Db.Scalar("select count(*) from UptoAS400") < count; i++)
                Thread.Sleep(100);
            return Db.Rows("select UA_TYPE, UA_SQL from UptoAS400 order by UA_SQL");
        }

        [Fact]
        public void UpdateOrderStatusSetsArrivedCompletedAndDepartedAndQueuesTheAS400Updates()
        {
            string token = Phone.Login();
            AddOrder(9001);
            AddOrder(9002);
            AddOrder(9003);
            AddOrder(9004);
            // 9004 only sets status 1, 9001 is arrived, 9002 is completed with a SIGN value, and
            // 9003 is arrived, completed and departed.
            string data = "[" + Update(9004, "1", "0", "0", "0", "") + "," + Update(9001, "1", "1", "0", "0", "") + "," + Update(9002, "1", "0", "1", "0", "{\"osiTag\":\"SIGN\",\"osiId\":5,\"strValue\":\"J. Doe\"}")
                + "," + Update(9003, "1", "1", "1", "1", "") + "]";

            Result result = service.UpdateOrderStatus(Phone.Token(token), 6, data);

            Expect.Ok(result);
            DataTable orders = Db.Rows("select OD_SubStatus, OD_Status, OD_Arrived, OD_Comp_Date, OD_Departed, OD_UpdateTime from OrderDetail order by OD_ID");
            DateTime at = new DateTime(2025, 12, 13, 10, 0, 0);
            DateTime none = new DateTime(1900, 1, 1);
            // Rows follow OD_ID order: substatus 1 for arrived, 2 for completed and 3 with status
            // 3 for all three; unset times hold the none value.
            Assert.Equal(new object[] { 1, 0, at, none, none, at }, orders.Rows[0].ItemArray);
            Assert.Equal(new object[] { 2, 0, none, at, none, at }, orders.Rows[1].ItemArray);
            Assert.Equal(new object[] { 3, 3, at, at, at, at }, orders.Rows[2].ItemArray);
            Assert.Equal(1L, Db.Scalar("select count(*) from OrderSubmitData where OSI_ID = 5 and OD_ID = 9002 and OSD_Value = 'J. Doe' and OSI_Tag = 'SIGN'"));

            // Four statements are expected: the SIGN insert and one row for each of 9001, 9002 and
            // 9003.
            DataTable queued = WaitForAS400(4);
            Assert.Equal(4, queued.Rows.Count);
            foreach (DataRow row in queued.Rows)
                Assert.Equal("7", row["UA_TYPE"]);
            // Sorting by text puts the insert first; 202512131000 comes from updatetime, and
            // 'SIGN,J. Doe' joins the tag and the value.
            Assert.EndsWith("VALUES ('7','10002','1','70','P','SIGN,J. Doe','202512131000')", (string)queued.Rows[0]["UA_SQL"]);
            // QA sorts before QC and QD, so the arrival update is row 1; its where clause also
            // requires QARVTM='0'.
            Assert.Equal("update FRIMS.QORDS set QARVDT='20251213', QARVTM='1000' where QDIV#='70' and QSAORD='10001' and QSASEQ='1' and QPDFLG='P' and QARVTM='0'", queued.Rows[1]["UA_SQL"]);
            Assert.StartsWith("update FRIMS.QORDS set QCOMDT='20251213', QCOMTM='1000' where QDIV#='70' and QSAORD='10002'", (string)queued.Rows[2]["UA_SQL"]);
            // The departed order's statements share one row, joined by ';', with departure ahead
            // of completion.
            Assert.StartsWith("update FRIMS.QORDS set QDEPDT='20251213', QDEPTM='1000' where QDIV#='70' and QSAORD='10003' and QSASEQ='1' and QPDFLG='P' and QDEPTM='0';update FRIMS.QORDS set QCOMDT=", (string)queued.Rows[3]["UA_SQL"]);
        }

        [Fact]
        public void AS400UpdatesThatCannotBeQueuedAreKeptInTheRetryFile()
        {
            // The retry file is named for today under the server temporary path and deleted first,
            // so any content found comes from this test.
            string file = SysInfo.instance.GetServerTemporaryPath().Replace('\\', '/') + "/OrderUpdate_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            File.Delete(file);
            // Pointing the static db_con at port 1 makes queueing fail; finally restores it even
            // if the wait throws, so later tests reach the database.
            FieldInfo dbCon = typeof(Result).Assembly.GetType("FrimsFormDataLib.Info").GetField("db_con");
            dbCon.SetValue(null, Db.Brims.Replace("Port=5432", "Port=1"));
            try
            {
                new SaveOrderUpdate().Save(Json.GetList<OrderUpdateObj>("[" + Update(9001, "2", "0", "0", "0", "") + "]"));
                // Waits until the file exists and is non-empty, about 10 s at most.
                for (int i = 0; i < 100 && !(File.Exists(file) && new FileInfo(file).Length > 0); i++)
                    Thread.Sleep(100);
            }
            finally
            {
                dbCon.SetValue(null, Db.Brims);
            }

            // The file holds the insert that would have queued the update, with UA_TYPE '0'.
            Assert.StartsWith("insert into Brims.dbo.UptoAS400 (UA_TYPE, UA_SQL, UA_DATE) values ('0','update FRIMS.QORDS set QDSPDT='", File.ReadAllText(file));
        }

        [Fact]
        public void UpdateStatusTogetherSetsTheReadyStatusAndRefusesABadToken()
        {
            string token = Phone.Login();
            AddOrder(9001);

            // Status 2 sets OD_Status and takes OD_Ready_At from updatetime.
            Expect.Ok(service.UpdateStatusTogether(Phone.Token(token), 6, "[" + Update(9001, "2", "0", "0", "0", "") + "]"));
            Assert.Equal(new object[] { 2, new DateTime(2025, 12, 13, 10, 0, 0) }, Db.Rows("select OD_Status, OD_Ready_At from OrderDetail").Rows[0].ItemArray);
            Assert.StartsWith("update FRIMS.QORDS set QDSPDT='20251213', QDSPTM='1000' where", (string)WaitForAS400(1).Rows[0]["UA_SQL"]);

            // A digit sum of 5 is refused; UpdateStatusTogether gives the bare message, while
            // UpdateOrderStatus prefixes "Error".
            Assert.Equal("The Token is not correct!", service.UpdateStatusTogether(Phone.Token(token), 5, "[]").Detail[0]);
            Assert.Equal("ErrorThe Token is not correct!", service.UpdateOrderStatus(Phone.Token(token), 5, "[]").Detail[0]);
            // Text that is not JSON gives a Detail starting with "Error".
            Assert.StartsWith("Error", service.UpdateOrderStatus(Phone.Token(token), 6, "not json").Detail[0]);
        }
    }
}
