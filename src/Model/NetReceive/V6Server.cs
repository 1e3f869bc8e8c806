/*
 * Same fields as V4Server, received alongside it in register and getServer replies.
 */
using System;

namespace TELNERIO.MQTT.Model.NetReceive
{
    [Serializable]
    public class V6Server
    {
        public string ip;
        public int port;
        public string user;
        public string password;
    }
}
