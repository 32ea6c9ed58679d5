/*
 * Runs the REST service as its host does and posts real multipart requests to it. RestService is a
 * class fixture, so one host serves every test in FormDataTests and is closed after the last one;
 * the constructor still resets the database before each test. Post adds the CellNo and MethodName
 * headers and returns the raw JSON text, which is compared to exact strings. Database rows and
 * saved files are then checked to show where each upload went.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.ServiceModel.Web;
using System.Text;
using Xunit;

namespace FrimsFormDataLib.Tests
{
    /// <summary>
    /// The REST form-data service, opened as its host opens it, on a free port of 127.0.0.1.
    /// </summary>
    public class RestService : IDisposable
    {
        public readonly string Address;
        readonly WebServiceHost host;

        public RestService()
        {
            // Port 0 lets the system pick a free port; the listener is stopped so the host can
            // bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            host = FormDataService.Open(Address);
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    public class FormDataTests : IClassFixture<RestService>
    {
        readonly string address;

        public FormDataTests(RestService service)
        {
            address = service.Address;
            Db.Reset();
        }

        string Post(string operation, HttpContent content, string cellNo = Db.Cell, string methodName = null)
        {
            using (HttpClient client = new HttpClient())
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, address + operation) { Content = content };
                if (cellNo != null) request.Headers.Add("CellNo", cellNo);
                if (methodName != null) request.Headers.Add("MethodName", methodName);
                // SendAsync does not throw on an error status, so the body is read whatever the
                // status code, and .Result blocks until it arrives.
                return client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// Arguments alternate name and value, so Form("Method", "X") gives one part; an odd count
        /// makes fields[i + 1] throw IndexOutOfRangeException.
        /// </summary>
        static MultipartFormDataContent Form(params string[] fields)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            for (int i = 0; i < fields.Length; i += 2)
                form.Add(new StringContent(fields[i + 1]), fields[i]);
            return form;
        }

        static MultipartFormDataContent WithFile(MultipartFormDataContent form, string fileName, string text)
        {
            // Giving a file name marks the part as a file, so the parser lists it among the files
            // rather than the parameters.
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(text)), "file", fileName);
            return form;
        }

        /// <summary>
        /// Detail comes before Title in the service's JSON; the message is inserted unescaped, so
        /// it must not contain quotes or backslashes.
        /// </summary>
        static string Error(string message)
        {
            return "{\"Detail\":[\"" + message + "\"],\"Title\":\"Error\"}";
        }

        const string Ok = "{\"Detail\":[],\"Title\":\"OK\"}";
        const string Gps = "43.65,-79.38,1765620000000,1765620000000,-18000000,76,12.5,90\n43.66,-79.39,1765620060000,1765620060000,-18000000,77,30,180";

        [Fact]
        public void GpsDataIsStoredForTheAssetOfTheCellNumber()
        {
            Assert.Equal(Ok, Post("UploadFormData", Form("Method", "UPL_FD_GPS_DATA", "GPS_DATA", Gps)));

            DataTable rows = Db.Rows("select Asset_ID, Loc_Lat, Loc_Long, Loc_Record_Time, Loc_Send, Loc_DateTime, Loc_Speed, Loc_Course from Location order by Loc_Record_Time");
            // Rows are sorted by record time, so row 0 is the first GPS line; Loc_Send comes back
            // as an int and the others as long or double.
            Assert.Equal(new object[] { 700L, 43.65, -79.38, 1765620000000L, -18000000, new DateTime(2025, 12, 13, 10, 0, 0), 12.5, 90.0 }, rows.Rows[0].ItemArray);
            Assert.Equal(2, rows.Rows.Count);
        }

        [Fact]
        public void ACapturedDocumentIsSavedAsAFileAndRecorded()
        {
            string result = Post("UploadFormData", WithFile(Form("Method", "UPL_FD_DOC_CAPTURE", "DOC_DATA", "2,Unit 12\nLeft door"), "doc.jpg", "jpeg bytes"));

            Assert.Equal("{\"Detail\":[],\"Title\":\"OK\"}", result);
            DataRow row = Db.Rows("select Asset_ID, DC_Type, DC_Url, DC_Note, DC_Unit from DocCapture").Rows[0];
            Assert.Equal(new object[] { 700L, 2, "Left door", "Unit 12" }, new[] { row[0], row[1], row[3], row[4] });
            // DC_Url holds the saved file's path, so the file's contents can be read straight from
            // it.
            Assert.Equal("jpeg bytes", File.ReadAllText((string)row["DC_Url"]));
        }

        [Fact]
        public void ACompletedOrderSavesItsStatusItsSubmitDataAndItsFile()
        {
            // A fresh name per run keeps the check from reading a file left behind earlier; the
            // file is saved under this name in the working directory.
            string name = "pod-" + Guid.NewGuid() + ".jpg";
            OrderTests.AddOrder(9001);
            string status = "[" + OrderTests.Update(9001, "1", "0", "1", "0", "") + "]";
            string submit = "[{\"ordId\":9001,\"dtUpate\":\"\\/Date(1765620000000)\\/\",\"datas\":[{\"osiTag\":\"TEMP\",\"osiId\":12,\"strValue\":\"3C\"}]}]";

            Assert.Equal(Ok, Post("UploadFormData", WithFile(Form("Method", "UPL_FD_ORD_COMPLETED", "Id", "9001", "OrderStatus", status, "OrderSubmit", submit), name, "proof")));

            Assert.Equal("proof", File.ReadAllText(name));
            File.Delete(name);
            // The completion time comes from the updatetime of the status JSON.
            Assert.Equal(new DateTime(2025, 12, 13, 10, 0, 0), Db.Scalar("select OD_Comp_Date from OrderDetail where OD_ID = 9001"));
            Assert.Equal(1L, Db.Scalar("select count(*) from OrderSubmitData where OD_ID = 9001 and OSI_ID = 12 and OSD_Value = '3C'"));
            // The AS400 queue row appears later, so WaitForAS400 polls for it.
            Assert.StartsWith("update FRIMS.QORDS set QCOMDT='20251213'", (string)OrderTests.WaitForAS400(1).Rows[0]["UA_SQL"]);
            Assert.Matches("^{\"Detail\":\\[\".+\"],\"Title\":\"Error\"}$", Post("UploadFormData", WithFile(Form("Method", "UPL_FD_ORD_COMPLETED", "OrderStatus", "{oops"), name, "proof")));
            File.Delete(name);
            // Without a file part, the call is refused with this message.
            Assert.Equal(Error("No Upload File"), Post("UploadFormData", Form("Method", "UPL_FD_ORD_COMPLETED", "OrderStatus", "9001,3")));
        }

        [Fact]
        public void MultiDataCarriesTheFormInsideItsFirstFile()
        {
            // The inner form is serialized with its own boundary and sent as the file part
            // "data.txt" of an outer form; two Location rows show that the inner form was
            // processed.
            byte[] inner = Form("Method", "UPL_FD_GPS_DATA", "GPS_DATA", Gps).ReadAsByteArrayAsync().Result;
            MultipartFormDataContent outer = new MultipartFormDataContent();
            outer.Add(new ByteArrayContent(inner), "data", "data.txt");

            Assert.Equal(Ok, Post("UploadMultiData", outer));

            Assert.Equal(2L, Db.Scalar("select count(*) from Location where Asset_ID = 700"));
        }

        [Fact]
        public void FormDataLoginGivesATokenAndTheDeviceInfo()
        {
            // The form login identifies the device by the CellNo header together with User and
            // Pswd.
            string result = Post("DownloadFormData", Form("Method", "LOG_IN_PRO", "User", "driver", "Pswd", "secret"));

            string token = (string)Db.Scalar("select Token from MngToken where Asset_ID = 700");
            // Detail[0] is the plain token and Detail[1] the device JSON as an escaped string;
            // cname is empty here, unlike the GetDeviceInfo answer in DeviceTests.
            Assert.Equal("{\"Detail\":[\"" + token + "\",\"{\\\"cid\\\":\\\"7\\\",\\\"cname\\\":\\\"\\\",\\\"cprolen\\\":\\\"9\\\",\\\"assetid\\\":\\\"700\\\",\\\"bbid\\\":\\\"BB700\\\"}\"],\"Title\":\"OK\"}", result);
            // This history row stores the asset's pin, "1234", while eLogin stores the cell
            // number.
            Assert.Equal(1L, Db.Scalar("select count(*) from DevHist where Asset_ID = 700 and Pin = '1234' and Token = ?", token));
            Assert.Equal(Error("The login data is not correct!"), Post("DownloadFormData", Form("Method", "LOG_IN_PRO", "User", "driver", "Pswd", "wrong")));
            Assert.Equal(Ok, Post("DownloadFormData", Form("Method", "LOG_OFF_PRO")));
            Assert.Equal(0L, Db.Scalar("select count(*) from MngToken where Asset_ID = 700"));
            // The logoff row stores the cell number as its Pin.
            Assert.Equal(1L, Db.Scalar("select count(*) from DevHist where Asset_ID = 700 and Pin = ? and Status = '0'", Db.Cell));
        }

        [Fact]
        public void FilesArePutIntoTheUploadFolder()
        {
            // Backslashes are turned into '/' so the folder is made at the path the service uses
            // on a system whose separator is '/'.
            Directory.CreateDirectory(Comm.UP_FILE_PATH.Replace('\\', '/'));
            foreach (string operation in new[] { "UploadFormDataFile", "UploadImageFile", "GetFileInfo" })
            {
                string name = operation + "-" + Guid.NewGuid() + ".txt";

                // All three operations take the same form and save its file part under its own
                // file name.
                Assert.Equal(Ok, Post(operation, WithFile(Form("Note", "x"), name, operation)));

                Assert.Equal(operation, File.ReadAllText(Path.Combine(Comm.UP_FILE_PATH, name)));
            }
        }

        [Fact]
        public void FormDataIsRefusedWithoutHeaderUserMethodFileOrItemData()
        {
            // Each refusal checks one requirement in turn: the CellNo header, a known cell, a
            // method valid for this operation, a file part, item data with its unit, and a
            // multipart body.
            Assert.Equal(Error("Header Data Error."), Post("UploadFormData", Form("Method", "UPL_FD_GPS_DATA", "GPS_DATA", Gps), null));
            Assert.Equal(Error("Permission Denied."), Post("UploadFormData", Form("Method", "UPL_FD_GPS_DATA", "GPS_DATA", Gps), "5550000000"));
            Assert.Equal(Error("Wrong Method."), Post("UploadFormData", Form("Method", "UPL_FD_UNKNOWN")));
            Assert.Equal(Error("Wrong Method."), Post("DownloadFormData", Form("Method", "UPL_FD_GPS_DATA")));
            Assert.Equal(Error("No Upload File"), Post("UploadFormData", Form("Method", "UPL_FD_DOC_CAPTURE", "DOC_DATA", "2,Unit 12")));
            Assert.Equal(Error("Upload Item Data Error"), Post("UploadFormData", WithFile(Form("Method", "UPL_FD_DOC_CAPTURE", "DOC_DATA", "2"), "doc.jpg", "jpeg")));
            Assert.StartsWith("{\"Detail\":[\"Input Data Parser Error: ", Post("UploadFormData", new StringContent("GPS_DATA=1")));
            // None of the refused uploads stored a Location row.
            Assert.Equal(0L, Db.Scalar("select count(*) from Location"));
        }

        [Fact]
        public void AFailedUploadIsKeptUnderTheMethodNameHeader()
        {
            // Earlier kept files are deleted first, so the counts below see only this test's
            // files.
            string folder = SysInfo.instance.GetUploadDataFilePath();
            string pattern = "UPL_FD_DOC_CAPTURE_5550000000*.txt";
            foreach (string file in Directory.GetFiles(folder, pattern, SearchOption.AllDirectories))
                File.Delete(file);

            // An unknown cell makes the upload fail; the request text is then kept in a file named
            // from the MethodName header and the cell number.
            Post("UploadFormData", Form("Method", "UPL_FD_DOC_CAPTURE", "DOC_DATA", "2,Unit 12"), "5550000000", "UPL_FD_DOC_CAPTURE");

            string[] kept = Directory.GetFiles(folder, pattern, SearchOption.AllDirectories);
            Assert.Single(kept);
            Assert.Contains("2,Unit 12", File.ReadAllText(kept[0]));

            // A failing UploadMultiData request is kept the same way, adding a second file.
            Post("UploadMultiData", Form("Method", "UPL_FD_DOC_CAPTURE", "DOC_DATA", "3,Unit 14"), "5550000000", "UPL_FD_DOC_CAPTURE");

            kept = Directory.GetFiles(folder, pattern, SearchOption.AllDirectories);
            Assert.Equal(2, kept.Length);
            Assert.Contains(kept, file => File.ReadAllText(file).Contains("3,Unit 14"));
        }
    }
}
