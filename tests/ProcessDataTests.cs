/*
 * Exercises the FrimsDataDB service methods and the CubeDataPro cube store against a test database
 * that the Db helper resets before each test. Each test seeds rows with Db.Exec, calls a service
 * method with Db.Cell, or with the cell encrypted through Phone.Encrypt where the method expects
 * that, and then checks two things: the Result text in Detail and the rows that Db.Rows reads
 * back. Several tests feed bad input one case at a time to pin down the order of the checks and
 * the exact message each one returns.
 */
using System;
using System.Data;
using Encryption.Keys;
using FrimsFormDataLib.cube;
using Xunit;

namespace FrimsFormDataLib.Tests
{
    public class ProcessDataTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own
        /// service object.
        /// </summary>
        readonly FrimsDataDB service = new FrimsDataDB();

        /// <summary>
        /// Because xUnit creates an instance per test, this constructor runs before every test, and
        /// Db.Reset gives each one a fresh database regardless of test order.
        /// </summary>
        public ProcessDataTests()
        {
            Db.Reset();
        }

        [Fact]
        public void ExtraServiceItemsOfTheCustomerAreListed()
        {
            Db.Exec("insert into OrdExtraServicesItem (OESI_ID, OESI_Name, OESI_Name_Fr, OESI_Type, OESI_AddDay, OESI_Note, Cust_ID, OESI_Item, OESI_Unit) values (?, ?, ?, ?, ?, ?, ?, ?, ?)",
                3L, "Tailgate", "Hayon", "1", "0", "", 7L, "TG", "each");
            string expected = "{\"Oesi_Id\":\"3\",\"Oesi_Name\":\"Tailgate\",\"Oesi_Type\":\"1\",\"Oesi_Addday\":\"0\",\"Oesi_Note\":\"\",\"Cust_Id\":\"7\",\"Oesi_Item\":\"TG\",\"Oesi_Unit\":\"each\",\"Oesi_Name_Fr\":\"Hayon\"}";

            // The detail is compared as an exact string, so it fixes the JSON key order as well as
            // the values, for example Oesi_Name_Fr coming last.
            Assert.Equal(expected, service.GetOrdExtrSvcItem(Db.Cell).Detail[0]);
            Result mockup = service.GetMockupExtrSvcItem(Db.Cell);
            Expect.Ok(mockup);
            Assert.Contains("\"Oesi_Name\":\"Tailgate\"", mockup.Detail[0]);
            // An unknown cell returns the no-data message here, not the Permission Denied that the
            // upload methods give.
            Assert.Equal("No Extra Service Item Data for Pin.", service.GetOrdExtrSvcItem("5550000000").Detail[0]);
        }

        [Fact]
        public void ExtraServiceDataIsCheckedThenReachesTheGivenTSql()
        {
            // These calls fix the order of the checks: empty data first, then empty para, then the
            // cell lookup, then the data format. Valid JSON such as an empty array still fails the
            // format check.
            Assert.Equal("The Data is null or empty.", service.UploadOrdExtrSvcData(Db.Cell, "", "9001").Detail[0]);
            Assert.Equal("The Para is null or empty.", service.UploadOrdExtrSvcData(Db.Cell, "[]", "").Detail[0]);
            Assert.Equal("Permission Denied.", service.UploadOrdExtrSvcData("5550000000", "[]", "9001").Detail[0]);
            Assert.Equal("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Order Extrs Service Data format Error.\"}", service.UploadOrdExtrSvcData(Db.Cell, "[]", "9001").Detail[0]);

            // The data passes every check. The test takes the DB-keyed error, which carries para
            // 9001 as its Id, as the sign that the call reached the database step.
            Result result = service.UploadOrdExtrSvcData(Db.Cell, "[{\"id\":\"3\",\"value\":\"2\"}]", "9001");

            Assert.Equal("{\"Key\":\"DB\",\"Id\":\"9001\",\"Msg\":\"Database Set Data Operation Error.\"}", result.Detail[0]);
        }

        [Fact]
        public void DailyLogTypesAreListedAndDailyLogsStored()
        {
            Db.Exec("insert into DailyLog_Type (DLT_ID, DLT_Name, DLT_Name_Fr, DLT_Status, DLT_Note, Cust_ID) values (?, ?, ?, ?, ?, ?)", 4L, "Fuel", "Carburant", "1", "", 7L);

            Assert.Equal("{\"Dlt_Id\":\"4\",\"Dlt_Name\":\"Fuel\",\"Dlt_Status\":\"1\",\"Dlt_Note\":\"\",\"Cust_Id\":\"7\",\"Dlt_Name_Fr\":\"Carburant\"}", service.GetDailyLogType(Db.Cell).Detail[0]);
            // DlStamp is given in milliseconds. The row read back shows it stored both as a
            // yyyyMMdd day string in DL_Day and as a DateTime in DL_Stamp.
            Expect.Ok(service.UploadDailyLog(Db.Cell, "[{\"DlPin\":\"1234\",\"DlUser\":\"driver\",\"DlName\":\"Fuel\",\"DlApp\":1,\"DlType\":4,\"DlMode\":2,\"DlStamp\":1765620000000,\"DlNote\":\"full tank\"}]"));

            DataTable logs = Db.Rows("select DL_Pin, DL_Type, DL_Day, DL_Stamp, DL_Note from DailyLog");
            Assert.Equal(new object[] { "1234", 4, "20251213", new DateTime(2025, 12, 13, 10, 0, 0), "full tank" }, logs.Rows[0].ItemArray);
            Assert.StartsWith("Upload Daily Log Error: ", service.UploadDailyLog(Db.Cell, "not json").Detail[0]);
            string badStamp = "{\"DlPin\":\"1234\",\"DlStamp\":900000000000000}";
            // The batch holds an out-of-range stamp followed by a valid entry, and the call
            // returns the save error for the whole batch.
            Assert.Equal("Error for saving Daily Log Data into FRIMS Database.", service.UploadDailyLog(Db.Cell, "[" + badStamp + ",{\"DlPin\":\"1234\",\"DlStamp\":1765620000000}]").Detail[0]);
        }

        [Fact]
        public void DeviceDataIsCheckedThenReachesTheGivenTSql()
        {
            Assert.Equal("Upload Device Data Fomat Error.", service.UploadDeviceData(Db.Cell, "not json").Detail[0]);

            Result result = service.UploadDeviceData(Db.Cell, "[{\"Type\":\"APP\",\"Id\":\"version\",\"Data\":\"1.2\"}]");

            Assert.Equal("Error", result.Title);
            Assert.StartsWith("DB Operation Error: ", result.Detail[0]);
        }

        /// <summary>
        /// Builds one pickup-scan JSON where only ScanTime and Note vary. Order number 5001 and
        /// asset 700 stay fixed, so repeated calls target the same order.
        /// </summary>
        static string Scan(long scanTime, string note)
        {
            return "{\"AssetId\":700,\"OrderId\":9001,\"OrdNo\":5001,\"OrdPcs\":4,\"OrdWt\":800,\"OrdSkid\":2,\"DesTrm\":12,\"DesTrmRrv\":\"ON\",\"DesCity\":\"Toronto\","
                + "\"Shipper\":\"Maple Foods\",\"Consignee\":\"Acme\",\"Collect\":0,\"ScanTime\":" + scanTime + ",\"OrdDate\":20251213,\"OrdTime\":100000,\"Note\":\"" + note + "\"}";
        }

        /// <summary>
        /// Worked numbers: 1179999 − 1000000 = 179999, which is under 180000, so the second scan
        /// overwrites the first row. 1359999 − 1179999 = 180000, which is not under it, so the
        /// third scan returns Ok but leaves the row as it was.
        /// </summary>
        [Fact]
        public void PickupScanOfTheSameOrderUpdatesOnlyWithin180000()
        {
            Expect.Ok(service.UploadOrdPickupScanData(Db.Cell, Scan(1000000, "first")));
            Expect.Ok(service.UploadOrdPickupScanData(Db.Cell, Scan(1179999, "second")));
            // After the update, OPS_Updated still reads false.
            Assert.Equal(new object[] { 1179999L, "second", false }, Db.Rows("select OPS_ScanTime, OPS_Note, OPS_Updated from OrderPickupScan").Rows[0].ItemArray);

            // This call reports success, yet the single-row check below shows that it neither
            // updated the row nor added one.
            Expect.Ok(service.UploadOrdPickupScanData(Db.Cell, Scan(1359999, "third")));

            DataTable scans = Db.Rows("select OPS_AssetId, OPS_OrderNo, OPS_Pcs, OPS_DesPrv, OPS_ScanTime, OPS_Note from OrderPickupScan");
            // The DesTrmRrv value from the input ends up in OPS_DesPrv.
            Assert.Equal(new object[] { 700L, 5001, 4, "ON", 1179999L, "second" }, scans.Rows[0].ItemArray);
            Assert.Single(scans.Rows);
            Assert.StartsWith("OrderPickupScan Error: ", service.UploadOrdPickupScanData(Db.Cell, "not json").Detail[0]);

            // A temporary check constraint makes any zero-piece save fail, so the error message
            // can be tested on both the update path and the insert path. The finally block drops
            // it again.
            Db.Exec("alter table OrderPickupScan add constraint OPS_Pcs_Counted check (OPS_Pcs > 0)");
            try
            {
                string error = "Error for saving Order Pickup Scan Data into FRIMS Database.";
                // ScanTime 1200000 is 20001 after the stored 1179999, so this call takes the
                // update path.
                Assert.Equal(error, service.UploadOrdPickupScanData(Db.Cell, Scan(1200000, "update").Replace("\"OrdPcs\":4", "\"OrdPcs\":0")).Detail[0]);
                // Changing the order number to 5002 means no row matches, so this call takes the
                // insert path.
                Assert.Equal(error, service.UploadOrdPickupScanData(Db.Cell, Scan(1200000, "insert").Replace("\"OrdPcs\":4", "\"OrdPcs\":0").Replace("5001", "5002")).Detail[0]);
            }
            finally
            {
                Db.Exec("alter table OrderPickupScan drop constraint OPS_Pcs_Counted");
            }
        }

        [Fact]
        public void SelectItemsAndSmsNoticesAreReadByTheirId()
        {
            Db.Exec("insert into SelectItemMng (List_Id, Data_Nm, Name_En, Name_Fr) values (?, ?, ?, ?)", 5L, "DMG", "Damaged", "Endommage");
            Db.Exec("insert into ShortMessageMng (ID, Phone, Email, Body) values (?, ?, ?, ?)", 3L, "5557654321", "ops@example.com", "Load ready");
            // These two methods take the cell encrypted with Phone.Encrypt at 256, while most
            // other methods take Db.Cell as plain text.
            string cell = Phone.Encrypt(256, Db.Cell);

            Assert.Equal("{\"DataName\":\"DMG\",\"NameEn\":\"Damaged\",\"NameFr\":\"Endommage\"}", service.GetSelectItemData(cell, "5").Detail[0]);
            Assert.Equal("No Select Data for paramerter.", service.GetSelectItemData(cell, "6").Detail[0]);
            Assert.Equal("Permission Denied.", service.GetSelectItemData(Phone.Encrypt(256, "5550000000"), "5").Detail[0]);
            // A non-numeric id gets past validation and fails in the database query, which gives
            // the DB operation error rather than the no-data message.
            Assert.Equal("The DB operation error.", service.GetSelectItemData(cell, "five").Detail[0]);
            Assert.Equal("{\"Phone\":\"5557654321\",\"Email\":\"ops@example.com\",\"Body\":\"Load ready\"}", service.GetNoticeSmsInfo(cell, "3").Detail[0]);
            Assert.Equal("Permission Denied.", service.GetNoticeSmsInfo(Phone.Encrypt(256, "5550000000"), "3").Detail[0]);
        }

        [Fact]
        public void WeightIsStoredForTheCustomer()
        {
            Expect.Ok(service.UploadtWeight(Db.Cell, "{\"prono\":\"88123\",\"weight\":\"950\",\"pcs\":\"3\",\"skid\":\"1\",\"uuid\":\"w-1\",\"trmNo\":\"12\",\"user\":\"driver\",\"status\":\"N\"}"));

            // The stored Cust_ID 7 comes from the cell's customer, not from the JSON. Pieces and
            // weight are stored as the strings sent.
            Assert.Equal(new object[] { 7L, Db.Cell, "w-1", "88123", "3", "950" }, Db.Rows("select Cust_ID, WT_Phone, WT_Guid, WT_ProNo, WT_Pcs, WT_Wgt from WtData").Rows[0].ItemArray);
        }

        /// <summary>
        /// The ITEM placeholder is replaced in each test, either with a numeric item id so the
        /// insert succeeds or with text so it fails.
        /// </summary>
        const string Inspection = "{\"InspPara\":{\"Asset_ID\":\"700\",\"Record_UtcTime\":\"1765620000000\",\"Record_DateTime\":\"2025-12-13 10:00\",\"Location\":\"Yard\",\"Loc_Lat\":\"43.6\",\"Loc_Long\":\"-79.4\","
            + "\"Truck_Maker\":\"Volvo\",\"Truck_Plate\":\"AB123\",\"Trailer1_Plate\":\"TR9\",\"Odometer_Read\":\"120000\"},\"InspDataList\":[{\"InspItem_ID\":\"ITEM\",\"Defect_Truck\":\"0\",\"Repair_Truck\":\"0\",\"Defect_Trailer1\":\"1\"}]}";
        const string InspHx = "{\"InspHxHead\":{\"Asset_ID\":\"700\",\"InspHx_Type\":\"1\",\"InspHx_UtcTime\":\"1765620000000\",\"Loc_Lat\":\"43.6\",\"Loc_Long\":\"-79.4\",\"Trailer_No\":\"TR9\"},"
            + "\"InspHxDataList\":[{\"InspItem_ID\":\"ITEM\",\"Insp_Status\":\"OK\",\"Insp_Note\":\"tires\"}]}";

        [Fact]
        public void InspectionItemsAreListedAndInspectionsStored()
        {
            Db.Exec("insert into InspectionItem (InspItem_ID, ItemName, IncludeTrailer) values (?, ?, ?)", 8L, "Brakes", true);

            Assert.Equal("{\"InspItem_ID\":8,\"ItemName\":\"Brakes\",\"IncludeTrailer\":true}", service.GetInspectionItem(Db.Cell).Detail[0]);
            Expect.Ok(service.UploadInspectionData(Db.Cell, Inspection.Replace("ITEM", "8")));
            Expect.Ok(service.UploadInspHx(Db.Cell, InspHx.Replace("ITEM", "8")));

            // Repair_Trailer1 is missing from the input and is stored as DBNull. Defect_Trailer1
            // keeps the string "1".
            Assert.Equal(new object[] { 8L, 700L, "TR9", "1", DBNull.Value }, Db.Rows("select InspItem_ID, Asset_ID, Trailer1_Plate, Defect_Trailer1, Repair_Trailer1 from InspectionData").Rows[0].ItemArray);
            Assert.Equal(new object[] { 8L, "TR9", "OK", "tires" }, Db.Rows("select InspItem_ID, Trailer_No, Insp_Status, Insp_Note from InspectionHx").Rows[0].ItemArray);
        }

        [Fact]
        public void AFailedInspectionInsertIsReported()
        {
            // A non-numeric InspItem_ID makes the insert fail, and both upload methods report it
            // with the DB Operation Error prefix.
            Assert.StartsWith("DB Operation Error: ", service.UploadInspectionData(Db.Cell, Inspection.Replace("ITEM", "brakes")).Detail[0]);
            Assert.StartsWith("DB Operation Error: ", service.UploadInspHx(Db.Cell, InspHx.Replace("ITEM", "brakes")).Detail[0]);
            // For this method, text that is not JSON gets its own format message rather than the
            // DB error.
            Assert.Equal("Input Data Fromat Error.", service.UploadInspHx(Db.Cell, "not json").Detail[0]);
        }

        [Fact]
        public void ScanDataIsQueuedForTheAS400()
        {
            string app = Phone.Encrypt(256, Db.Cell);
            string data = "[{\"Qsacpy\":\"7\",\"Qsaord\":\"5001\",\"QproNo\":\"88123\",\"Qpcs\":\"3\"}]";

            // The para is the value 43 encrypted with Phone.Encrypt at 128. The same data with 42
            // is refused below, so the decrypted para decides whether the data is accepted.
            Expect.Ok(service.UploadData(app, Phone.Encrypt(128, "43"), data));

            DataTable rows = Db.Rows("select UA_TYPE, UA_Data from UptoScanOrdAS400");
            // UA_TYPE holds the Qsacpy value, and the whole input item is kept as JSON text in
            // UA_Data.
            Assert.Equal("7", rows.Rows[0]["UA_TYPE"]);
            Assert.Contains("\"Qsaord\":\"5001\"", (string)rows.Rows[0]["UA_Data"]);
            Assert.Equal("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Input Data is wrong format.\"}", service.UploadData(app, Phone.Encrypt(128, "42"), data).Detail[0]);
            // An empty para is caught before any decryption and reported with the DATA key.
            Assert.Equal("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Para is null or empty.\"}", service.UploadData(app, "", data).Detail[0]);
        }

        [Fact]
        public void OrderSubmitItemsAreGroupedByOrderType()
        {
            string sql = "insert into OrderSubmitItem (OSI_ID, Dept_ID, OSI_Tag, OSI_DisplayName, OSI_OrderType, OSI_SeqNo) values (?, ?, ?, ?, ?, ?)";
            Db.Exec(sql, 1L, 70L, "SIGN", "Signature", "D", "1");
            Db.Exec(sql, 2L, 70L, "NAME", "Name", "D", "2");
            Db.Exec(sql, 3L, 70L, "SEAL", "Seal", "P", "1");

            Result result = service.GetOrdSubmitItem(Db.Cell);

            Expect.Ok(result);
            // The three seeded rows share one department but fall into two order types, D and P.
            // Each type becomes one JSON array in Detail, in the same order as the seeded rows.
            Assert.Equal(2, result.Detail.Count);
            Assert.StartsWith("[{\"OSI_ID\":\"1\",\"OSI_Tag\":\"SIGN\"", result.Detail[0]);
            Assert.Contains("{\"OSI_ID\":\"2\",\"OSI_Tag\":\"NAME\"", result.Detail[0]);
            Assert.StartsWith("[{\"OSI_ID\":\"3\",\"OSI_Tag\":\"SEAL\"", result.Detail[1]);
        }

        [Fact]
        public void EmptyInputIsRefusedWithItsMessage()
        {
            // Each method words its empty-input message differently. The strings are asserted
            // exactly, so callers that match on them depend on this exact wording.
            Assert.Equal("The Cell Number is null or empty.", service.GetDeviceInfo("").Detail[0]);
            Assert.Equal("The Cell Number is null or empty.", service.GetOrdExtrSvcItem("").Detail[0]);
            Assert.Equal("The Cell No is null or empty.", service.GetMockupExtrSvcItem("").Detail[0]);
            Assert.Equal("The Pin is null or empty.", service.GetDailyLogType("").Detail[0]);
            Assert.Equal("The Pin is null or empty.", service.GetOrdSubmitItem("").Detail[0]);
            Assert.Equal("Input Data is null or empty.", service.UploadDailyLog(Db.Cell, "").Detail[0]);
            Assert.Equal("Input Data is null or empty.", service.UploadDeviceData(Db.Cell, "").Detail[0]);
            Assert.Equal("Input Data is null or empty.", service.UploadOrdPickupScanData(Db.Cell, "").Detail[0]);
            Assert.Equal("Input Data is null or empty.", service.GetSelectItemData("", "5").Detail[0]);
            Assert.Equal("Input Data is null or empty.", service.GetNoticeSmsInfo(Phone.Encrypt(256, Db.Cell), "").Detail[0]);
            Assert.Equal("Input Inspection Data is null or empty.", service.UploadInspectionData(Db.Cell, "").Detail[0]);
            Assert.Equal("Input Inspection History Data is null or empty.", service.UploadInspHx(Db.Cell, "").Detail[0]);
            Assert.Equal("Input Data is null or empty.", service.UploadGetOrderData(Db.Cell, "").Detail[0]);
        }

        [Fact]
        public void CubeJsonIsSavedIntoMinovioMobile()
        {
            // The cube table lives on a separate connection, Db.Cube, and Db.Reset does not clear
            // it, so this test truncates it first to start empty.
            Db.ExecOn(Db.Cube, "truncate SaveCubeJson");
            CubeDataPro cube = new CubeDataPro();

            // Both save methods return null on success and return an error message string on
            // failure.
            Assert.Null(cube.SaveCubeJsonData(Db.Cube, Db.Cell, "{\"cube\":12}"));
            Assert.Null(cube.SaveCubeJsonUpdated(Db.Cube, Db.Cell, "{\"cube\":14}"));

            // UpdateDay compares the AddDate and Updated columns as a boolean. Sorting by Json
            // puts the cube 12 row first.
            DataTable rows = Db.RowsOn(Db.Cube, "select Phone, Json, Updated, UpdateDay = AddDate, length(AddTime) from SaveCubeJson order by Json");
            Assert.Equal(new object[] { Db.Cell, "{\"cube\":12}", DBNull.Value, DBNull.Value, 4 }, rows.Rows[0].ItemArray);
            // Only the Updated variant sets Updated to "1" and writes a matching day. The plain
            // save leaves both fields null, and both rows get a four-character AddTime.
            Assert.Equal(new object[] { Db.Cell, "{\"cube\":14}", "1", true, 4 }, rows.Rows[1].ItemArray);
            // Pointing the connection string at port 1 makes the connection fail, and the method
            // returns its connection error message instead of throwing.
            Assert.Equal("Database Connection Error.", cube.SaveCubeJsonData(Db.Cube.Replace("Port=5432", "Port=1"), Db.Cell, "{}"));
        }
    }
}
