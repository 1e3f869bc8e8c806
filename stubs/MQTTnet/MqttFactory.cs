// Stand-in for MQTTnet 3.x: the members that src/ calls, handing on to MQTTnet 5.2.0.1603.
extern alias MQTTnet5;
using MQTTnet.Client;

namespace MQTTnet
{
    public class MqttFactory
    {
        public IMqttClient CreateMqttClient()
        {
            return new MqttClient(new MQTTnet5::MQTTnet.MqttClientFactory().CreateMqttClient());
        }
    }
}
