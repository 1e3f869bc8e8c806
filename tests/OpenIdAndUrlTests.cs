/*
 * Tests where the SDK keeps its settings. Stored OpenIds are looked up by the current
 * LoginUserModel.phone. An OpenId list in OpenId.ini that fails to decrypt reads as not registered
 * and is replaced on the next write. ResetUrl rebuilds every platform URL from one base. Each test
 * that touches shared state puts it back in a finally block.
 */
using System;
using Newtonsoft.Json;
using TELNERIO.Domain;
using TELNERIO.Domain.Helpers;
using TELNERIO.MQTT.Helpers;
using TELNERIO.MQTT.Model;
using TELNERIO.MQTT.Net;
using Xunit;

namespace TELNERIO.MQTT.Tests
{
    [Collection("sdk")]
    public class OpenIdAndUrlTests
    {
        private readonly SdkFixture m_sdk;

        public OpenIdAndUrlTests(SdkFixture sdk)
        {
            m_sdk = sdk;
        }

        [Fact]
        public void OpenId_is_kept_per_phone()
        {
            string first = SdkFixture.NewPhone();
            OpenIdHelper.WriteOpenId("id-first");
            SdkFixture.NewPhone();
            OpenIdHelper.WriteOpenId("id-second");
            Assert.Equal("id-second", OpenIdHelper.GetOpenId());
            // Switching the phone back without writing shows that the first entry survived the
            // second write.
            LoginUserModel.phone = first;
            Assert.Equal("id-first", OpenIdHelper.GetOpenId());
        }

        [Fact]
        public void Entry_written_on_another_machine_reads_as_not_registered()
        {
            string phone = SdkFixture.NewPhone();
            OpenIdHelper.WriteOpenId("here");
            var ini = new IniHelper($"{AppDomain.CurrentDomain.BaseDirectory}IniConfig\\OpenId.ini");
            // The current encrypted value is kept so the finally block can put the file back as it
            // was.
            string stored = ini.IniReadValue("OpenIdInfo", "user");
            try
            {
                string list = JsonConvert.SerializeObject(new[] { new OpenIdModel { Phone = phone, OpenId = "elsewhere" } });
                // The list is valid JSON with an entry for this phone, but it is encrypted with a
                // different key, so GetOpenId must return empty rather than that entry's OpenId.
                ini.IniWriteValue("OpenIdInfo", "user", XXTeaHelper.Encrypt(list, "another machine"));
                Assert.Equal("", OpenIdHelper.GetOpenId());
                // The unreadable list gives way to a new one.
                OpenIdHelper.WriteOpenId("again");
                Assert.Equal("again", OpenIdHelper.GetOpenId());
            }
            finally
            {
                ini.IniWriteValue("OpenIdInfo", "user", stored);
            }
        }

        [Fact]
        public void ResetUrl_rebuilds_every_url_and_adds_a_missing_scheme()
        {
            try
            {
                // No scheme is given, so https is added; each of the five URLs keeps its own path
                // prefix after the host and port.
                NetData.MQTT_ResetUrl.ResetUrl("push.test:9443");
                Assert.Equal("https://push.test:9443/cpn/api/v3/client/register", NetData.MQTT_Register._URL);
                Assert.Equal("https://push.test:9443/cpn/api/v3/client/getServer", NetData.MQTT_GetServer._URL);
                Assert.Equal("https://push.test:9443/api/v3/client/bindMobile", NetData.MQTT_BindMobile._URL);
                Assert.Equal("https://push.test:9443/api/v3/client/unBindMobile", NetData.MQTT_UnBindMobile._URL);
                Assert.Equal("https://push.test:9443/gw/pushpro/ai/pushRegisterConfig", NetData.MQTT_PushRegisterConfig._URL);
                // A base that already has http keeps it instead of being turned into https.
                NetData.MQTT_ResetUrl.ResetUrl("http://push.other");
                Assert.Equal("http://push.other/cpn/api/v3/client/register", NetData.MQTT_Register._URL);
            }
            finally
            {
                NetData.MQTT_ResetUrl.ResetUrl(m_sdk.BaseUrl);
            }
        }
    }
}
