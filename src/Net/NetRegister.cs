/*
 * Pairs each request ID with its NetData class through HttpMgr.BindDataType. MessagePush's
 * callbacks cast their argument with as to the class bound to the same ID, so an argument of any
 * other type would reach them as null.
 */
using TELNERIO.Domain.Net;

namespace TELNERIO.MQTT.Net
{
    /// <summary>
    /// 网络协议模块 向域内注册 相关的请求ID 与 请求响应数据类模型
    /// </summary>
    public class NetRegister
    {
        public static void Init()
        {
            HttpMgr.BindDataType(NetData.MQTT_Register._ID, typeof(NetData.MQTT_Register));
            HttpMgr.BindDataType(NetData.MQTT_GetServer._ID, typeof(NetData.MQTT_GetServer));
            HttpMgr.BindDataType(NetData.MQTT_BindMobile._ID, typeof(NetData.MQTT_BindMobile));
            HttpMgr.BindDataType(NetData.MQTT_UnBindMobile._ID, typeof(NetData.MQTT_UnBindMobile));
            HttpMgr.BindDataType(NetData.MQTT_PushRegisterConfig._ID, typeof(NetData.MQTT_PushRegisterConfig));
        }
    }
}
