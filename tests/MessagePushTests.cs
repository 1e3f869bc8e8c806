using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading.Tasks;
using MQTTnet.Protocol;
using TELNERIO.Domain.Event;
using TELNERIO.Domain.Net;
using TELNERIO.MQTT.Helpers;
using TELNERIO.MQTT.Logic;
using TELNERIO.MQTT.Model.NetSend;
using TELNERIO.MQTT.Net;
using Xunit;

namespace TELNERIO.MQTT.Tests
{
    [Collection("sdk")]
    public class MessagePushTests
    {
        private readonly SdkFixture m_sdk;
        private static MessagePush Push => SdkFixture.Push;

        public MessagePushTests(SdkFixture sdk)
        {
            m_sdk = sdk;
        }

        /// <summary>
        /// Installs the subscribe handler and returns a task that completes with the first text for
        /// which match is true, within 10 s. Each text is queued before match runs, so match can
        /// look at a queue that already holds the current text. The handler keeps queuing after the
        /// task completes, until another test replaces it.
        /// </summary>
        private static Task<string> Received(ConcurrentQueue<string> texts, Func<string, bool> match)
        {
            return SdkFixture.Notice<string>(h => MQTTActions.GetSubscribeHandler = h, text =>
            {
                texts.Enqueue(text);
                return match(text);
            });
        }

        [Fact]
        public async Task Register_stores_an_issued_OpenId_and_connects()
        {
            await m_sdk.RegisterAndConnect("t/register");
            Assert.Contains(OpenIdHelper.GetOpenId(), m_sdk.Server.OpenIds);
        }

        [Fact]
        public async Task Registered_device_connects_through_getServer()
        {
            await m_sdk.RegisterAndConnect("t/again");
            // If this count is unchanged after reconnecting, no new OpenId was issued for the
            // second connect.
            int issued = m_sdk.Server.OpenIds.Count;
            await SdkFixture.Disconnect();
            Task<bool> connected = SdkFixture.Notice<bool>(h => MQTTActions.SendServerIsconnectHandle = h, isConnect => isConnect);
            await Push.Subscribe("t/again", new Register { appId = m_sdk.Settings.AppId });
            await connected;
            Assert.Equal(issued, m_sdk.Server.OpenIds.Count);
        }

        [Fact]
        public async Task Subscribe_while_connected_receives_pushes_on_the_stored_topic()
        {
            string topic = $"t/{Guid.NewGuid():N}";
            await m_sdk.RegisterAndConnect(topic);
            Task<string> received = Received(new ConcurrentQueue<string>(), _ => true);
            // The topic given here is not the one published to; the push is expected on the topic
            // stored at registration.
            await Push.Subscribe("t/ignored");
            await Push.m_MQTTClient.Publish(topic, "hello");
            string text = await received;
            Assert.Contains(topic, text);
            Assert.Contains("hello", text);
            // the client id
            Assert.Contains(OpenIdHelper.GetOpenId(), text);
        }

        [Fact]
        public async Task Publish_is_retained_at_each_qos()
        {
            string topic = $"t/{Guid.NewGuid():N}";
            await m_sdk.RegisterAndConnect(topic);
            MqttQualityOfServiceLevel[] levels = Enum.GetValues<MqttQualityOfServiceLevel>();
            // Each retained publish goes to its own subtopic, so the broker keeps one retained
            // message per level.
            foreach (MqttQualityOfServiceLevel qos in levels)
            {
                await Push.m_MQTTClient.Publish($"{topic}/{qos}", "retained", qos);
            }
            var texts = new ConcurrentQueue<string>();
            // Completes once one text per level is queued; with MQTT's three levels, the third
            // text brings the count to 3.
            Task<string> all = Received(texts, _ => texts.Count == levels.Length);
            // Subscribing after the publishes makes the broker send the retained messages. The
            // delivered QoS is the lower of the published and the granted level, so at ExactlyOnce
            // each message keeps its own level, which the checks below rely on.
            await Push.m_MQTTClient.Subscribe($"{topic}/#", MqttQualityOfServiceLevel.ExactlyOnce);
            await all;
            foreach (MqttQualityOfServiceLevel qos in levels)
            {
                Assert.Contains(texts, t => t.Contains($"{topic}/{qos}") && t.Contains($"QoS:{qos} ,Retain:True"));
            }
        }

        [Fact]
        public async Task Unsubscribed_topic_no_longer_reaches_host()
        {
            string topic = $"t/{Guid.NewGuid():N}";
            await m_sdk.RegisterAndConnect(topic);
            await Push.Subscribe(topic);
            var texts = new ConcurrentQueue<string>();
            Task<string> before = Received(texts, _ => true);
            await Push.m_MQTTClient.Publish(topic, "before");
            await before;
            // The handler from Received stays installed, so anything still delivered after
            // unsubscribing would land in texts.
            await Push.m_MQTTClient.UnSubscribe(topic);
            await Push.m_MQTTClient.Publish(topic, "after");
            // No notice is awaited for a message that should not arrive, so a fixed wait gives it
            // time to show up.
            await Task.Delay(1000);
            Assert.DoesNotContain(texts, t => t.Contains("after"));
        }

        [Fact]
        public async Task Disconnect_tells_the_host_after_the_delay()
        {
            await m_sdk.RegisterAndConnect("t/disconnect");
            var since = Stopwatch.StartNew();
            // An earlier client's notice may still be on its way; this one comes after the delay.
            Task<bool> disconnected = SdkFixture.Notice<bool>(h => MQTTActions.SendServerIsconnectHandle = h, isConnect => !isConnect && since.Elapsed > TimeSpan.FromSeconds(4.5));
            await Push.m_MQTTClient.DisConnect();
            // IsConnected turns false right away; only the host notice is delayed.
            Assert.False(Push.m_MQTTClient._client.IsConnected);
            await disconnected;
        }

        [Fact]
        public async Task Subscribe_without_regData_reports_and_returns_the_error()
        {
            await SdkFixture.Disconnect();
            // A fresh phone has no stored OpenId, and Subscribe is called without a Register.
            SdkFixture.NewPhone();
            var error = SdkFixture.NetError();
            string result = await Push.Subscribe("t/none");
            Assert.NotEmpty(result);
            // The returned error text and the message handed to the net error handler must be the
            // same, with code 0.
            Assert.Equal((0, result), await error);

            // with an OpenId stored
            OpenIdHelper.WriteOpenId("stored");
            error = SdkFixture.NetError();
            result = await Push.Subscribe("t/none");
            Assert.NotEmpty(result);
            Assert.Equal((0, result), await error);
        }

        [Fact]
        public async Task Refused_broker_connect_ends_the_reply_callback()
        {
            await SdkFixture.Disconnect();
            SdkFixture.NewPhone();
            var callbackDone = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // runs after the SDK's own callback has returned
            Action<object> after = _ => callbackDone.TrySetResult();
            EventMgr.AddListener(NetData.MQTT_Register._ID, after);
            // Only the MQTT decrypt secret is wrong; once the register callback has run, the
            // client is expected to stay disconnected.
            NetConfig.mqttDecryptAppsecret = "wrong secret";
            try
            {
                await Push.Subscribe("t/refused", m_sdk.Reg());
                await callbackDone.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.False(Push.m_MQTTClient._client.IsConnected);
            }
            finally
            {
                NetConfig.mqttDecryptAppsecret = m_sdk.Settings.MqttSecret;
                EventMgr.RemoveListener(NetData.MQTT_Register._ID, after);
            }
        }

        [Fact]
        public async Task Platform_error_codes_reach_host()
        {
            await SdkFixture.Disconnect();
            SdkFixture.NewPhone();
            var error = SdkFixture.NetError();
            NetConfig.appsecret = "wrong secret";
            try
            {
                await Push.Subscribe("t/sign", m_sdk.Reg());
                Assert.Equal((1002, "bad sign"), await error);
            }
            finally
            {
                NetConfig.appsecret = m_sdk.Settings.AppSecret;
            }

            // This case keeps the same phone and the restored secret, but stores an OpenId the
            // server never issued.
            OpenIdHelper.WriteOpenId("never-issued");
            error = SdkFixture.NetError();
            await Push.Subscribe("t/unknown", m_sdk.Reg());
            Assert.Equal((1004, "unknown openId"), await error);
        }

        [Fact]
        public async Task No_answer_reaches_host_as_error()
        {
            await SdkFixture.Disconnect();
            SdkFixture.NewPhone();
            var error = SdkFixture.NetError();
            // FreePort releases its port before returning, so nothing listens there and the HTTP
            // request gets no answer.
            NetData.MQTT_ResetUrl.ResetUrl($"http://{m_sdk.Settings.Host}:{SdkFixture.FreePort()}");
            try
            {
                await Push.Subscribe("t/down", m_sdk.Reg());
                Assert.NotEqual(0, (await error).code);
            }
            finally
            {
                NetData.MQTT_ResetUrl.ResetUrl(m_sdk.BaseUrl);
            }
        }
    }
}
