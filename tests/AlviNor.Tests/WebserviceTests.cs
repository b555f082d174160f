/*
 * Calls the web service helpers directly: cleaning a raw reply, checking a reply for errors and
 * reading one key from a pipe-separated reply.
 */
using Xamarin.Forms;
using Xunit;
using static AlviNor.Tests.AppFixture;

namespace AlviNor.Tests
{
    [Collection("App")]
    public class WebserviceTests
    {
        /// <summary>
        /// Each access resolves the service through DependencyService, so the tests use the
        /// instance the app registered.
        /// </summary>
        static WebserviceClass Webservice => DependencyService.Get<WebserviceClass>();

        /// <summary>
        /// One leading mark is stripped: "??x=1" and "?-x=1" both give "x=1", while a lone "?" and
        /// null come back unchanged.
        /// </summary>
        [Theory]
        [InlineData("?out0=1", "out0=1")]
        [InlineData("??x=1", "x=1")]
        [InlineData("?-x=1", "x=1")]
        [InlineData("out0=1", "out0=1")]
        [InlineData("?", "?")]
        [InlineData(null, null)]
        public void CleanResponseDropsTheLeadingMarks(string reply, string cleaned)
        {
            Assert.Equal(cleaned, Webservice.cleanResponse(reply));
        }

        [Fact]
        public void StatusCheckRejectsErrorsOfflineAndNoReply()
        {
            // statusCheck returns a task, and .Result blocks until its value is ready.
            Assert.True(Webservice.statusCheck("out0=1|timer=0").Result);
            Assert.False(Webservice.statusCheck(null).Result);
            Assert.False(Webservice.statusCheck("OFFLINE").Result);
            var mark = Mark;
            // The ERR case runs inside Ui with the current page as an argument, and it must print
            // the unrecognised-device alert.
            Assert.False(Ui(() => Webservice.statusCheck("ERR", (ContentPage)Screen)).Result);
            Assert.True(Printed(mark, "Alert \"Avviso\": Il dispositivo non è riconosciuto."));
        }

        [Theory]
        [InlineData("?lan_ip=127.0.0.1:81|lan_rssi=-60", "lan_ip", "127.0.0.1:81")]
        [InlineData("fw=sw1418", "fw", "sw1418")]
        [InlineData("fw=sw1418", "lan_ip", "")]
        [InlineData(null, "fw", "")]
        public void StatusParamReadsAKeyOfAReply(string reply, string key, string value)
        {
            Assert.Equal(value, Webservice.statusParam(reply, key));
        }
    }
}
