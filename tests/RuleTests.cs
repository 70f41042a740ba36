using AlohaSatelliteListener.Clients.TerminalApi;
using AlohaSatelliteListener.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlohaSatelliteListener.Tests
{
    public class RuleTests
    {
        [Fact]
        public void TicketIdSplitsBusinessDateAndNumberBothWays()
        {
            var fromInternal = new TicketId("20261214", (3 << 20) | 42);
            Assert.Equal("20261214-30042", fromInternal.ExternalId);
            var fromExternal = new TicketId("20261214-30042");
            Assert.Equal((3 << 20) | 42, fromExternal.InternalId);
            Assert.Equal("20261214", fromExternal.DOB);
            Assert.Equal(fromInternal, fromExternal);
        }

        private class Flag
        {
            [JsonConverter(typeof(BooleanJsonConverter))]
            public bool Value { get; set; }
        }

        [Theory]
        [InlineData("true", true)]
        [InlineData("\" Yes \"", true)]
        [InlineData("1", true)]
        [InlineData("\"n\"", false)]
        [InlineData("\"0\"", false)]
        [InlineData("false", false)]
        public void BooleanFlagsReadEveryForm(string json, bool expected)
        {
            Assert.Equal(expected, JsonConvert.DeserializeObject<Flag>("{\"Value\": " + json + "}").Value);
        }

        [Fact]
        public void DobIsReadFromAlohaIni()
        {
            TestHost.SetUp();
            Assert.Equal("20261214", Constants.DOB);
        }

        [Fact]
        public void CreatePaymentRequestSendsTicketIdAsExternalString()
        {
            var request = TerminalApiCreatePaymentRequest.FromPayment(new Payment { BusinessDate = "20261214", CheckId = (2 << 20) | 7, Status = Payment.PmtStatus.NEW });
            var json = JObject.Parse(new TerminalApiClient("localhost", "u", "p", System.TimeSpan.FromSeconds(1)).Serialize(request));
            Assert.Equal("20261214-20007", (string)json["sellemex_ticket_id"]);
            Assert.Equal("NEW", (string)json["status"]);
        }

        [Fact]
        public void ConfigAdapterFallsBackToDefaultsWhenItsDatabaseIsMissing()
        {
            var config = new DBAdapters.ConfigAdapter(System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid() + ".db"));
            Assert.Equal((-1, 1), (config.GetDeclineItemId(), config.GetNewOrderScreenId()));
        }
    }
}
