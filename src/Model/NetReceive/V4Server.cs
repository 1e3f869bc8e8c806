/*
 * Broker address and credentials returned by register and getServer; MQTTConnect decrypts password
 * before connecting.
 */
using System;

namespace TELNERIO.MQTT.Model.NetReceive
{
    [Serializable]
    public class V4Server
    {
        public string ip;
        public int port;
        public string user;
        public string password;//服务器返回的 是XXTEA 加密加盐【appSecrect】 base64 
    }
}
