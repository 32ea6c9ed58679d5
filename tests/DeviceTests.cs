using System.Data;
using Xunit;

namespace FrimsFormDataLib.Tests
{
    public class DeviceTests
    {
        readonly FrimsDataDB service = new FrimsDataDB();

        public DeviceTests()
        {
            Db.Reset();
        }

        [Fact]
        public void GetDeviceInfoAnswersTheCustomerAndAssetOfTheCellNumber()
        {
            Result result = service.GetDeviceInfo(Db.Cell);

            Assert.Equal("OK", result.Title);
            Assert.Equal("{\"cid\":\"7\",\"cname\":\"Acme Freight\",\"cprolen\":\"9\",\"assetid\":\"700\",\"bbid\":\"BB700\"}", result.Detail[0]);
            Assert.Equal("Cell Number is not existing in system.", service.GetDeviceInfo("5550000000").Detail[0]);
        }
    }
}
