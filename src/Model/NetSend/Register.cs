/*
 * Fields of a register request. Subscribe fills one from the host's values, adds sn, os, timestamp
 * and sign, and sends them as a signed query string.
 */
using System.ComponentModel;

namespace TELNERIO.MQTT.Model.NetSend
{
    [Description("平台也没设计好有哪些字段，约定好MQTT部署好讨论")]
    public class Register
    {
        public string appId;
        public string phone;
        public string sn;
        public string os;
        public string appVersion="V2.0.3";
        public string sdkVersion;
        public int net;//0 4G 1 ADSL 2 宽带 3 代表其他
        public long timestamp;
        public string sign;
    }
}
