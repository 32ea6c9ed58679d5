/*
 * Tests the device calls of FrimsDataDB against the shared database: login and logout, the token
 * check that later calls go through, the lookup by cell number, and the user check of upload
 * calls. xUnit builds a new instance for every test, so the constructor resets the tables before
 * each one. Phone supplies the encrypted strings a handset would send.
 */
using Encryption.Keys;
using Xunit;

namespace FrimsFormDataLib.Tests
{
    public class DeviceTests
    {
        readonly FrimsDataDB service = new FrimsDataDB();

        public DeviceTests()
        {
            // Every test starts from the same customer 7, department 70 and asset 700.
            Db.Reset();
        }

        [Fact]
        public void LoginRecordsTheDeviceAndAnswersTheEncryptedAssetAndToken()
        {
            string token = Phone.Login();

            Assert.Equal(6, token.Length);
            Assert.Equal(token, Db.Scalar("select Token from MngToken where Asset_ID = ?", Db.AssetId));
            // In the history row of an eLogin, the Pin column holds the cell number sent, not the
            // asset's pin.
            Assert.Equal(1L, Db.Scalar("select count(*) from DevHist where Asset_ID = ? and Token = ? and Pin = ? and Status = '1'", Db.AssetId, token, Db.Cell));
            Result again = service.eLogin(Phone.Encrypt(512, "driver,secret," + Db.Cell + ",123"), 6);
            // A second login replaces the token, so the answer is compared with the MngToken row
            // as it stands afterwards; the trailing 2 is the Asset_Type set in Reset.
            Assert.Equal("700," + Db.Scalar("select Token from MngToken") + ",0,0,0,0,0,2", new Key().Decryption(512, again.Detail[0]));
        }

        [Fact]
        public void LoginRefusesAWrongPasswordOrDigitSum()
        {
            Assert.Equal("Error", service.eLogin(Phone.Encrypt(512, "driver,wrong," + Db.Cell + ",123"), 6).Title);
            // The digits "123" add up to 6, so passing 7 must fail.
            Assert.Equal("Error", service.eLogin(Phone.Encrypt(512, "driver,secret," + Db.Cell + ",123"), 7).Title);
            // Without a fourth field, the sum 0 is refused as well.
            Assert.Equal("Error", service.eLogin(Phone.Encrypt(512, "driver,secret," + Db.Cell), 0).Title);
            // None of the refused logins leaves a token row behind.
            Assert.Equal(0L, Db.Scalar("select count(*) from MngToken"));
        }

        [Fact]
        public void LogoutRecordsTheFlagAndDropsTheToken()
        {
            string token = Phone.Login();

            Result result = service.eLogout(Phone.Token(token), 6, Db.Cell, 0);

            Expect.Ok(result);
            Assert.Equal(0L, Db.Scalar("select count(*) from MngToken"));
            Assert.Equal(1L, Db.Scalar("select count(*) from DevHist where Asset_ID = ? and Token = ? and Status = '0'", Db.AssetId, token));
        }

        [Fact]
        public void CheckTokenRefusesAWrongDigitSumNoCommaOrAnUnknownToken()
        {
            string token = Phone.Login();

            // Refused three ways: digit sum 7 instead of 6, a token with no comma, and a token
            // that is not stored.
            Assert.Equal("The Token is not correct!", service.GetNewOrders(Phone.Token(token), 7).Detail[0]);
            Assert.Equal("The Token is not correct!", service.GetNewOrders(Phone.Encrypt(256, token), 0).Detail[0]);
            Assert.Equal("The Token is not correct!", service.GetNewOrders(Phone.Token("999999"), 6).Detail[0]);
            // eLogout puts "Error" in front of the same message that GetNewOrders returns bare.
            Assert.Equal("ErrorThe Token is not correct!", service.eLogout(Phone.Token("999999"), 6, Db.Cell, 0).Detail[0]);
            // The refusals leave the stored token unchanged.
            Assert.Equal(token, Db.Scalar("select Token from MngToken"));
        }

        [Fact]
        public void GetDeviceInfoAnswersTheCustomerAndAssetOfTheCellNumber()
        {
            Result result = service.GetDeviceInfo(Db.Cell);

            Expect.Ok(result);
            Assert.Equal("{\"cid\":\"7\",\"cname\":\"Acme Freight\",\"cprolen\":\"9\",\"assetid\":\"700\",\"bbid\":\"BB700\"}", result.Detail[0]);
            Assert.Equal("Cell Number is not existing in system.", service.GetDeviceInfo("5550000000").Detail[0]);
        }

        [Fact]
        public void TenAndElevenDigitFormsOfAPhoneFindTheSameAsset()
        {
            // Asset 701 stores an 11-digit phone, while asset 700 stores 10 digits; both lookup
            // forms must reach both assets.
            Db.Exec("insert into Asset (Asset_ID, Dept_ID, Asset_Phone) values (?, ?, ?)", 701L, 70L, "15559876543");

            Assert.Contains("\"assetid\":\"700\"", service.GetDeviceInfo("1" + Db.Cell).Detail[0]);
            Assert.Contains("\"assetid\":\"701\"", service.GetDeviceInfo("5559876543").Detail[0]);
            Assert.Contains("\"assetid\":\"701\"", service.GetDeviceInfo("15559876543").Detail[0]);
        }

        [Fact]
        public void CheckUserRefusesAnUnknownCellOrACustomerWithoutConnection()
        {
            Assert.Equal("Permission Denied.", service.UploadtWeight("5550000000", "{}").Detail[0]);

            // Clearing the customer's connection string is enough to make the user check answer
            // "Invalid Customer.".
            Db.Exec("update Customer set Cust_As_Cstr = null");
            Result result = service.UploadtWeight(Db.Cell, "{}");

            Assert.Equal("Invalid Customer.", result.Detail[0]);
            // A refused call writes no weight row.
            Assert.Equal(0L, Db.Scalar("select count(*) from WtData"));
        }
    }
}
