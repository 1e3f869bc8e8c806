/*
 * Fields of a getServer request; Subscribe sends the same keys, minus byUrl, as a signed string.
 */
namespace TELNERIO.MQTT.Model.NetSend
{
    public class GetServer
    {
        public string appId;
        public string openId;
        public int net;
        public long timestamp;
        public string sign;
        public int byUrl;
    }
}
