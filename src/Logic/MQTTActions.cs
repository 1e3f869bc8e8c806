/*
 * Static hooks through which the MQTT code reports to the host: the host assigns the three
 * delegates, and each method passes its arguments to its delegate or does nothing when the
 * delegate is unset.
 */
using System;

namespace TELNERIO.MQTT.Logic
{
    public class MQTTActions
    {
        public static Action<string> GetSubscribeHandler;
        public static Action<int,string> SendNetErrorHandle;
        public static Action<bool> SendServerIsconnectHandle;
        public static void GetSubscribe(string payLoad)
        {
            GetSubscribeHandler?.Invoke(payLoad);
        }

        public static void SendNetError(int code,string msg)
        {
            SendNetErrorHandle?.Invoke(code,msg);
        }

        public static void SendServerIsconnect(bool isConnect)
        {
            SendServerIsconnectHandle?.Invoke(isConnect);
        }
    }
}
