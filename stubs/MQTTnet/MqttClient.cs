// Stand-in for MQTTnet 3.x: the members that src/ calls, handing on to MQTTnet 5.2.0.1603.
extern alias MQTTnet5;
using System;
using System.Buffers;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Client.Options;
using MQTTnet.Protocol;
using Mqtt5 = MQTTnet5::MQTTnet;

namespace MQTTnet.Client
{
    /// <summary>
    /// Carries nothing here, whereas in MQTTnet 3.x it holds the connect result as
    /// AuthenticateResult.
    /// </summary>
    public class MqttClientConnectedEventArgs
    {
    }

    /// <summary>
    /// Empty here, while MQTTnet 3.x fills in whether the client was connected and the exception
    /// that ended the connection.
    /// </summary>
    public class MqttClientDisconnectedEventArgs
    {
    }

    public interface IMqttClient
    {
        bool IsConnected { get; }
        Task ConnectAsync(IMqttClientOptions options, CancellationToken cancellationToken);
        Task DisconnectAsync();
        Task SubscribeAsync(string topic, MqttQualityOfServiceLevel qualityOfServiceLevel);
        Task UnsubscribeAsync(string topic);
        Task PublishAsync(MqttApplicationMessage applicationMessage);
        /// <summary>
        /// Sets the one handler, raised inside ConnectAsync.
        /// </summary>
        IMqttClient UseConnectedHandler(Func<MqttClientConnectedEventArgs, Task> handler);
        /// <summary>
        /// Sets the one handler, raised on a thread of its own.
        /// </summary>
        IMqttClient UseDisconnectedHandler(Func<MqttClientDisconnectedEventArgs, Task> handler);
        IMqttClient UseApplicationMessageReceivedHandler(Action<MqttApplicationMessageReceivedEventArgs> handler);
    }

    internal class MqttClient : IMqttClient
    {
        private readonly Mqtt5.IMqttClient m_client;
        private Func<MqttClientConnectedEventArgs, Task> m_connectedHandler;
        private Func<MqttClientDisconnectedEventArgs, Task> m_disconnectedHandler;
        private Action<MqttApplicationMessageReceivedEventArgs> m_receivedHandler;

        internal MqttClient(Mqtt5.IMqttClient client)
        {
            m_client = client;
            m_client.ConnectedAsync += e => m_connectedHandler?.Invoke(new MqttClientConnectedEventArgs()) ?? Task.CompletedTask;
            m_client.DisconnectedAsync += e =>
            {
                var handler = m_disconnectedHandler;
                if (handler != null)
                {
                    // The disconnect event returns without waiting for this handler, whereas
                    // MQTTnet 3.x awaits the disconnected handler before going on.
                    Task.Run(() => handler(new MqttClientDisconnectedEventArgs()));
                }
                return Task.CompletedTask;
            };
            m_client.ApplicationMessageReceivedAsync += e =>
            {
                var message = e.ApplicationMessage;
                m_receivedHandler?.Invoke(new MqttApplicationMessageReceivedEventArgs(e.ClientId, new MqttApplicationMessage
                {
                    Topic = message.Topic,
                    Payload = message.Payload.ToArray(),
                    QualityOfServiceLevel = (MqttQualityOfServiceLevel)message.QualityOfServiceLevel,
                    Retain = message.Retain
                }));
                return Task.CompletedTask;
            };
        }

        public bool IsConnected => m_client.IsConnected;

        public Task ConnectAsync(IMqttClientOptions options, CancellationToken cancellationToken)
        {
            // Only options made by this stub's builder pass this cast; MQTTnet 3.x accepts any
            // IMqttClientOptions implementation.
            return m_client.ConnectAsync(((MqttClientOptions)options).Options, cancellationToken);
        }

        public Task DisconnectAsync()
        {
            return Mqtt5.MqttClientExtensions.DisconnectAsync(m_client);
        }

        public Task SubscribeAsync(string topic, MqttQualityOfServiceLevel qualityOfServiceLevel)
        {
            return Mqtt5.MqttClientExtensions.SubscribeAsync(m_client, topic, (MQTTnet5::MQTTnet.Protocol.MqttQualityOfServiceLevel)qualityOfServiceLevel);
        }

        public Task UnsubscribeAsync(string topic)
        {
            return Mqtt5.MqttClientExtensions.UnsubscribeAsync(m_client, topic);
        }

        public Task PublishAsync(MqttApplicationMessage applicationMessage)
        {
            return m_client.PublishAsync(new Mqtt5.MqttApplicationMessageBuilder()
                .WithTopic(applicationMessage.Topic)
                .WithPayload(applicationMessage.Payload)
                .WithQualityOfServiceLevel((MQTTnet5::MQTTnet.Protocol.MqttQualityOfServiceLevel)applicationMessage.QualityOfServiceLevel)
                .WithRetainFlag(applicationMessage.Retain)
                .Build());
        }

        public IMqttClient UseConnectedHandler(Func<MqttClientConnectedEventArgs, Task> handler)
        {
            m_connectedHandler = handler;
            return this;
        }

        public IMqttClient UseDisconnectedHandler(Func<MqttClientDisconnectedEventArgs, Task> handler)
        {
            m_disconnectedHandler = handler;
            return this;
        }

        public IMqttClient UseApplicationMessageReceivedHandler(Action<MqttApplicationMessageReceivedEventArgs> handler)
        {
            m_receivedHandler = handler;
            return this;
        }
    }
}
