/*
 * Wraps one MQTTnet client for a single broker. The constructor turns an MQTTConnectModel into
 * client options. Connect drops any previous client, creates a new one, attaches the disconnect,
 * message and connect handlers, and then connects. It must run before Subscribe, UnSubscribe or
 * Publish, which quietly return while no client exists. Connection changes and every received
 * message are passed on through MQTTActions, and connect failures propagate to the caller.
 */
using MQTTnet;
using MQTTnet.Client.Options;
using MQTTnet.Protocol;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Client;
using TELNERIO.Domain.Helpers;
using TELNERIO.MQTT.Model.MQTT;

namespace TELNERIO.MQTT.Logic
{
    public class MQTTClient
    {

        /// <summary>
        /// Public so that MessagePush can read IsConnected and swap the disconnect handler. Connect
        /// replaces it on every call, so a reference held elsewhere may point to a discarded
        /// client.
        /// </summary>
        public IMqttClient _client;
        private IMqttClientOptions _options;


        public MQTTClient(MQTTConnectModel model)
        {
            // Convert.ToInt32 receives the nullable Port boxed, so a null Port becomes 0 instead
            // of throwing.
            _options = new MqttClientOptionsBuilder()
                .WithTcpServer(model.Url, Convert.ToInt32(model.Port))
                .WithCredentials(model.Username, model.Password)
                .WithClientId(model.ClientId)
                .WithCleanSession(model.CleanSession)
                .WithKeepAlivePeriod(model.KeepAlivePeriod)
                .WithCommunicationTimeout(model.CommunicationTimeout)
                .Build();
        }

        public async Task SetClient()
        {

            await Connect();

        }

        public async Task Connect()
        {
            if (_options == null)
            {
                LogHelper.WriteLog("_options 为null", LogType.ERROR);
                return;
            }


            // Any existing client is disconnected and discarded, so every call builds a new client
            // and attaches the handlers to it before connecting.
            if (_client != null)
            {
                await _client.DisconnectAsync();
                _client = null;
            }


            if (_client == null)
            {

                var factory = new MqttFactory();
                _client = factory.CreateMqttClient();



            }

            //监听是否与MQTT 服务端断开
            _client.UseDisconnectedHandler(async e =>
            {
                Console.WriteLine("### DISCONNECTED FROM SERVER ###");
                // Waits five seconds before reporting false to the host; nothing in this handler
                // reconnects the client.
                await Task.Delay(TimeSpan.FromSeconds(5));
                try
                {
                    LogHelper.WriteLog("与服务端断开连接！", LogType.INFO);
                    MQTTActions.SendServerIsconnect(false);
                }
                catch
                {
                    Console.WriteLine("### RECONNECTING FAILED ###");
                }
            });

            // Every received message, whatever its topic, reaches the host as one formatted text
            // line holding the client id, the topic, the payload decoded as UTF-8, the QoS and the
            // retain flag, not as raw bytes.
            _client.UseApplicationMessageReceivedHandler(e =>
            {
                // 可以接收来自任意订阅消息
                MQTTActions.GetSubscribe($"收到来自客户端{e.ClientId}，主题为{e.ApplicationMessage.Topic}的消息：{Encoding.UTF8.GetString(e.ApplicationMessage.Payload)} ,QoS:{e.ApplicationMessage.QualityOfServiceLevel} ,Retain:{e.ApplicationMessage.Retain}");
            });

            // 连接成功之后的操作
            _client.UseConnectedHandler(async e =>
            {
                LogHelper.WriteLog("与服务端建立连接", LogType.INFO);
               

                MQTTActions.SendServerIsconnect(true);
            });

            // ConnectAsync throws when the broker refuses or cannot be reached; Connect has no
            // catch, so the exception goes to the caller.
            await _client.ConnectAsync(_options, CancellationToken.None); // Since 3.0.5 with CancellationToken



        }

        public async Task DisConnect()
        {
            // The client object is kept after disconnecting, so callers can still read
            // _client.IsConnected; a later Connect replaces it.
            if (_client == null)
                return;



            await _client.DisconnectAsync();
        }

        /// <summary>
        /// 订阅某个topic
        /// </summary>
        /// <param name="topicName"></param>
        /// <param name="qos"></param>
        /// <returns></returns>
        public async Task Subscribe(string topicName, MqttQualityOfServiceLevel qos = MqttQualityOfServiceLevel.AtLeastOnce)
        {
            // An empty topic, or a client not yet created, makes the call a silent no-op, and no
            // error reaches the caller.
            if (string.IsNullOrEmpty(topicName))
            {
                return;
            }

            if (_client == null)
            {
                return;
            }

            LogHelper.WriteLog($"订阅主题:{topicName}", LogType.WARN);
            await _client.SubscribeAsync(topicName, qos);
        }

        /// <summary>
        /// 取消订阅某个topic
        /// </summary>
        /// <param name="topicName"></param>
        /// <returns></returns>
        public async Task UnSubscribe(string topicName)
        {
            // Same silent no-op rules as Subscribe.
            if (string.IsNullOrEmpty(topicName))
            {
                return;
            }

            if (_client == null)
            {
                return;
            }
            LogHelper.WriteLog($"取消订阅主题:{topicName}", LogType.WARN);

            await _client.UnsubscribeAsync(topicName);
        }



        /// <summary>
        /// 发布某个topic
        /// </summary>
        /// <param name="topicName">topic名字</param>
        /// <param name="context">发布的内容</param>
        /// <param name="qos">服务质量</param>
        /// <returns></returns>
        public async Task Publish(string topicName, string context, MqttQualityOfServiceLevel qos = MqttQualityOfServiceLevel.AtLeastOnce)
        {
            if (string.IsNullOrEmpty(topicName))
            {
                return;
            }

            if (_client == null)
            {
                return;
            }
            MqttApplicationMessage msg = new MqttApplicationMessage();

            // The branches differ only in QoS. Every published message carries the retain flag, so
            // the broker keeps the latest one per topic for later subscribers. A value outside the
            // three levels keeps the empty message created above.
            switch (qos)
            {
                case MqttQualityOfServiceLevel.AtLeastOnce:
                    msg = new MqttApplicationMessageBuilder()
                        .WithTopic(topicName)
                        .WithPayload(context)
                        .WithAtLeastOnceQoS()
                        .WithRetainFlag(true)
                        .Build();
                    break;
                case MqttQualityOfServiceLevel.AtMostOnce:
                    msg = new MqttApplicationMessageBuilder()
                   .WithTopic(topicName)
                   .WithPayload(context)
                   .WithAtMostOnceQoS()
                   .WithRetainFlag(true)
                   .Build();
                    break;
                case MqttQualityOfServiceLevel.ExactlyOnce:
                    msg = new MqttApplicationMessageBuilder()
                .WithTopic(topicName)
                .WithPayload(context)
                .WithExactlyOnceQoS()
                .WithRetainFlag(true)
                .Build();
                    break;
                default:
                    break;
            }
            LogHelper.WriteLog($"发布主题:{topicName},内容为:{context}", LogType.WARN);

            await _client.PublishAsync(msg);
        }
    }
}
