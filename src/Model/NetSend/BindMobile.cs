/*
 * Fields of a bindMobile request, with timestamp and sign as in the other signed requests.
 */
namespace TELNERIO.MQTT.Model.NetSend
{
    public class BindMobile
    {
        public string appId;
        public string openId;
        public string accessCode;
        public string imsi;
        public int net;
        public long timestamp;
        public string sign;
    }
}
