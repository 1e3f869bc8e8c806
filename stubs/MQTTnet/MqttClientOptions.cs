// Stand-in for MQTTnet 3.x: the members that src/ calls, handing on to MQTTnet 5.2.0.1603.
extern alias MQTTnet5;
using System;

namespace MQTTnet.Client.Options
{
    /// <summary>
    /// Declares no members here, while MQTTnet 3.x's interface exposes the client id, credentials,
    /// keep-alive and other settings.
    /// </summary>
    public interface IMqttClientOptions
    {
    }

    internal class MqttClientOptions : IMqttClientOptions
    {
        internal MQTTnet5::MQTTnet.MqttClientOptions Options;
    }

    public class MqttClientOptionsBuilder
    {
        private readonly MQTTnet5::MQTTnet.MqttClientOptionsBuilder m_builder = new MQTTnet5::MQTTnet.MqttClientOptionsBuilder();

        public MqttClientOptionsBuilder WithTcpServer(string server, int port)
        {
            m_builder.WithTcpServer(server, port);
            return this;
        }

        public MqttClientOptionsBuilder WithCredentials(string username, string password)
        {
            m_builder.WithCredentials(username, password);
            return this;
        }

        public MqttClientOptionsBuilder WithClientId(string clientId)
        {
            m_builder.WithClientId(clientId);
            return this;
        }

        public MqttClientOptionsBuilder WithCleanSession(bool cleanSession)
        {
            m_builder.WithCleanSession(cleanSession);
            return this;
        }

        public MqttClientOptionsBuilder WithKeepAlivePeriod(TimeSpan period)
        {
            m_builder.WithKeepAlivePeriod(period);
            return this;
        }

        public MqttClientOptionsBuilder WithCommunicationTimeout(TimeSpan timeout)
        {
            m_builder.WithTimeout(timeout);
            return this;
        }

        public IMqttClientOptions Build()
        {
            return new MqttClientOptions { Options = m_builder.Build() };
        }
    }
}
