/*
 * Settings for one broker connection, read by the MQTTClient constructor. The defaults give a
 * clean session, a 10-second keep-alive and a 30-second communication timeout.
 */
using System;

namespace TELNERIO.MQTT.Model.MQTT
{
    public class MQTTConnectModel
    {
        public string ClientId;
        public string Url;
        public int? Port;
        public string Username;
        public string Password;

        public bool CleanSession = true;
        public TimeSpan KeepAlivePeriod = TimeSpan.FromSeconds(10);
        public TimeSpan KeepAliveSendInterval = TimeSpan.FromSeconds(30);
        public TimeSpan CommunicationTimeout = TimeSpan.FromSeconds(30);
    }
}
