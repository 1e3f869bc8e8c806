using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using PushServerStub;
using TELNERIO.Domain;
using TELNERIO.Domain.Net;
using TELNERIO.MQTT.Logic;
using TELNERIO.MQTT.Model.NetSend;
using TELNERIO.MQTT.Net;
using Xunit;

namespace TELNERIO.MQTT.Tests
{
    /// <summary>
    /// The SDK's state is static and each MessagePush listens for the life of the process, so the
    /// tests run one after another against one MessagePush and one stand-in platform on free ports.
    /// </summary>
    public class SdkFixture : IAsyncLifetime
    {
        public static readonly MessagePush Push = new MessagePush();
        public readonly PushServerSettings Settings = new PushServerSettings { HttpPort = FreePort(), MqttPort = FreePort() };
        public PushServer Server;
        public string BaseUrl;

        public async Task InitializeAsync()
        {
            NetConfig.appsecret = Settings.AppSecret;
            NetConfig.mqttDecryptAppsecret = Settings.MqttSecret;
            NetRegister.Init();
            Server = new PushServer(Settings);
            await Server.StartAsync();
            BaseUrl = $"http://{Settings.Host}:{Settings.HttpPort}";
            NetData.MQTT_ResetUrl.ResetUrl(BaseUrl);
        }

        public Task DisposeAsync() => Server.StopAsync();

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A phone of its own for this run, so that no OpenId is stored for it yet.
        /// </summary>
        public static string NewPhone() => LoginUserModel.phone = "1" + Random.Shared.NextInt64(1_000_000_000, 9_999_999_999);

        public Register Reg() => new Register { appId = Settings.AppId, phone = LoginUserModel.phone };

        /// <summary>
        /// The first host notice that matches, within 10 s.
        /// </summary>
        public static Task<T> Notice<T>(Action<Action<T>> setHandler, Func<T, bool> match)
        {
            var notice = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            setHandler(value =>
            {
                if (match(value))
                {
                    notice.TrySetResult(value);
                }
            });
            return notice.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }

        public static Task<(int code, string msg)> NetError() => Notice<(int, string)>(h => MQTTActions.SendNetErrorHandle = (code, msg) => h((code, msg)), _ => true);

        public static async Task Disconnect()
        {
            if (Push.m_MQTTClient?._client?.IsConnected == true)
            {
                await Push.m_MQTTClient.DisConnect();
            }
        }

        /// <summary>
        /// Registers a new phone and waits for the connected notice.
        /// </summary>
        public async Task RegisterAndConnect(string topic)
        {
            await Disconnect();
            NewPhone();
            Task<bool> connected = Notice<bool>(h => MQTTActions.SendServerIsconnectHandle = h, isConnect => isConnect);
            Assert.Equal("", await Push.Subscribe(topic, Reg()));
            await connected;
        }
    }

    [CollectionDefinition("sdk")]
    public class SdkCollection : ICollectionFixture<SdkFixture>
    {
    }
}
