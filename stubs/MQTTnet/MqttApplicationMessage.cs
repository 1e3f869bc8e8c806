// Stand-in for MQTTnet 3.x: the members that src/ calls, handing on to MQTTnet 5.2.0.1603.
using System.Text;
using MQTTnet.Protocol;

namespace MQTTnet.Protocol
{
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce = 0,
        AtLeastOnce = 1,
        ExactlyOnce = 2
    }
}

namespace MQTTnet
{
    public class MqttApplicationMessage
    {
        public string Topic { get; set; }
        public byte[] Payload { get; set; }
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
        public bool Retain { get; set; }
    }

    public class MqttApplicationMessageBuilder
    {
        private readonly MqttApplicationMessage m_message = new MqttApplicationMessage();

        public MqttApplicationMessageBuilder WithTopic(string topic)
        {
            m_message.Topic = topic;
            return this;
        }

        public MqttApplicationMessageBuilder WithPayload(string payload)
        {
            m_message.Payload = Encoding.UTF8.GetBytes(payload ?? string.Empty);
            return this;
        }

        public MqttApplicationMessageBuilder WithAtMostOnceQoS()
        {
            m_message.QualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce;
            return this;
        }

        public MqttApplicationMessageBuilder WithAtLeastOnceQoS()
        {
            m_message.QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce;
            return this;
        }

        public MqttApplicationMessageBuilder WithExactlyOnceQoS()
        {
            m_message.QualityOfServiceLevel = MqttQualityOfServiceLevel.ExactlyOnce;
            return this;
        }

        public MqttApplicationMessageBuilder WithRetainFlag(bool retain)
        {
            m_message.Retain = retain;
            return this;
        }

        /// <summary>
        /// Build hands back the same message object every time, so builder calls made after Build
        /// change messages already built; MQTTnet 3.x makes a new message on each Build.
        /// </summary>
        public MqttApplicationMessage Build()
        {
            return m_message;
        }
    }

    public class MqttApplicationMessageReceivedEventArgs
    {
        public MqttApplicationMessageReceivedEventArgs(string clientId, MqttApplicationMessage applicationMessage)
        {
            ClientId = clientId;
            ApplicationMessage = applicationMessage;
        }

        /// <summary>
        /// Id of the client that received the message.
        /// </summary>
        public string ClientId { get; }
        public MqttApplicationMessage ApplicationMessage { get; }
    }
}
