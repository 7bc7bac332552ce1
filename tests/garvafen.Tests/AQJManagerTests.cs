using garvafen.Model;
using System.IO;
using Xunit;

namespace garvafen.Tests
{
    public class AQJManagerTests
    {
        private static string WriteFile(string json)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, json);
            return path;
        }

        [Fact]
        public void WqjFileGivesTheDeviceAddress()
        {
            string ip = AQJManager.getAQJIP(WriteFile("{\"DEVICE\":{\"IP\":\"10.20.30.40\"}}"));

            Assert.Equal("10.20.30.40", ip);
            Assert.Equal(AQJManager.AqjResult.eOK, AQJManager.AQJResult);
        }

        [Theory]
        [InlineData("{\"HOST\":1,\"DEVICE\":{\"IP\":\"10.0.0.2\"}}")]
        [InlineData("{\"DEVICE\":{\"IP\":\"10.0.0.256\"}}")]
        [InlineData("{\"DEVICE\":{\"NAME\":\"x\"}}")]
        [InlineData("{\"DEVICE\":")]
        public void MalformedWqjFileGivesNoAddressAndFormatError(string json)
        {
            Assert.Equal("", AQJManager.getAQJIP(WriteFile(json)));
            Assert.Equal(AQJManager.AqjResult.eFormatError, AQJManager.AQJResult);
        }
    }
}
