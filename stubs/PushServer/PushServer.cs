// Stand-in for the push platform: its HTTP API (register, getServer, pushRegisterConfig) and the
// MQTT broker that its replies name, on this machine. Not the platform itself.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Newtonsoft.Json;
using TELNERIO.Domain.Helpers;

namespace PushServerStub
{
    public class PushServerSettings
    {
        public string Host = "127.0.0.1";
        public int HttpPort = 8090;
        public int MqttPort = 1883;
        public string AppId = "demo-app";
        /// <summary>
        /// Key of the HMAC-SHA1 request sign.
        /// </summary>
        public string AppSecret = "demo-app-secret";
        /// <summary>
        /// XXTEA key of the broker password in the replies.
        /// </summary>
        public string MqttSecret = "demo-mqtt-secret";
        public string BrokerUser = "push-client";
        public string BrokerPassword = "push-password";
    }

    public class PushServer
    {
        private readonly PushServerSettings m_settings;
        // OpenIds issued, each with its phone
        private readonly ConcurrentDictionary<string, string> m_openIds = new ConcurrentDictionary<string, string>();
        private MqttServer m_broker;
        private HttpListener m_listener;

        public PushServer(PushServerSettings settings)
        {
            m_settings = settings;
        }

        public ICollection<string> OpenIds => m_openIds.Keys;

        public async Task StartAsync()
        {
            var options = new MqttServerOptionsBuilder()
                .WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Parse(m_settings.Host))
                .WithDefaultEndpointPort(m_settings.MqttPort)
                .Build();
            m_broker = new MqttServerFactory().CreateMqttServer(options);
            m_broker.ValidatingConnectionAsync += e =>
            {
                if (e.UserName != m_settings.BrokerUser || e.Password != m_settings.BrokerPassword)
                {
                    e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                }
                else if (!m_openIds.ContainsKey(e.ClientId))
                {
                    e.ReasonCode = MqttConnectReasonCode.ClientIdentifierNotValid;
                }
                return Task.CompletedTask;
            };
            await m_broker.StartAsync();

            m_listener = new HttpListener();
            m_listener.Prefixes.Add($"http://{m_settings.Host}:{m_settings.HttpPort}/");
            m_listener.Start();
            _ = Task.Run(Serve);
        }

        public async Task StopAsync()
        {
            m_listener.Close();
            await m_broker.StopAsync();
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_listener.GetContextAsync();
                }
                catch (Exception) when (!m_listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string form = request.HttpMethod == "GET" ? request.Url.Query.TrimStart('?') : new StreamReader(request.InputStream).ReadToEnd();
            NameValueCollection p = HttpUtility.ParseQueryString(form);
            string route = $"{request.HttpMethod} {request.Url.AbsolutePath}";
            object reply = route switch
            {
                "GET /cpn/api/v3/client/register" => Register(p),
                "POST /cpn/api/v3/client/getServer" => GetServer(p),
                "POST /gw/pushpro/ai/pushRegisterConfig" => PushRegisterConfig(p),
                _ => null
            };
            context.Response.StatusCode = reply == null ? 404 : 200;
            string json = JsonConvert.SerializeObject(reply ?? new { code = 404, message = "not found" });
            Console.WriteLine($"{route} -> {json}");
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(json));
            context.Response.Close();
        }

        private object Register(NameValueCollection p)
        {
            object error = CheckSign(p, "appId", "appVersion", "net", "os", "phone", "sdkVersion", "sn", "timestamp");
            if (error != null)
            {
                return error;
            }
            if (string.IsNullOrEmpty(p["phone"]) || string.IsNullOrEmpty(p["sn"]))
            {
                return new { code = 1003, message = "phone and sn are required" };
            }
            string openId = Guid.NewGuid().ToString("N");
            m_openIds[openId] = p["phone"];
            return Server(openId);
        }

        private object GetServer(NameValueCollection p)
        {
            object error = CheckSign(p, "appId", "net", "openId", "timestamp");
            if (error != null)
            {
                return error;
            }
            return m_openIds.ContainsKey(p["openId"] ?? string.Empty) ? Server(p["openId"]) : new { code = 1004, message = "unknown openId" };
        }

        private object PushRegisterConfig(NameValueCollection p)
        {
            return m_openIds.ContainsKey(p["terminalOpenId"] ?? string.Empty) ? new { code = 0, msg = "ok" } : new { code = 1004, msg = "unknown openId" };
        }

        /// <summary>
        /// Null when the appId is known and the sign is the HMAC-SHA1, under the app's secret, of
        /// name=value of the named parameters joined with '&amp;'; else the error reply.
        /// </summary>
        private object CheckSign(NameValueCollection p, params string[] names)
        {
            if (p["appId"] != m_settings.AppId)
            {
                return new { code = 1001, message = "unknown appId" };
            }
            string text = string.Join("&", names.Select(n => $"{n}={p[n]}"));
            return HmacSHAHelper.HMACSHA1TextToString(text, m_settings.AppSecret) == p["sign"] ? null : new { code = 1002, message = "bad sign" };
        }

        /// <summary>
        /// The broker to connect to, its password XXTEA-encrypted with the MQTT secret.
        /// </summary>
        private object Server(string openId)
        {
            var v4server = new { ip = m_settings.Host, port = m_settings.MqttPort, user = m_settings.BrokerUser, password = XXTeaHelper.Encrypt(m_settings.BrokerPassword, m_settings.MqttSecret) };
            return new { code = 0, openId, v4server, keepalive = 60, expireTime = 86400 };
        }
    }
}
