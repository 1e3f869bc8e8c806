/*
 * Response classes for the push service's HTTP calls. Each has a static _ID that keys it in
 * HttpMgr and EventMgr, and a static _URL built from the shared _BaseURL. Every class inherits
 * code and message from NetDataBase. ResetUrl switches all of the URLs to another base at run
 * time.
 */
using TELNERIO.Domain.Net;
using TELNERIO.MQTT.Model.NetReceive;
using TELNERIO.MQTT.Model.NetSend;

namespace TELNERIO.MQTT.Net
{
    /// <summary>
    /// 网络请求的数据处理类
    /// 请求类目前均继承自 NetDataBase
    /// </summary>
    public class NetData
    {

        #region 请求部分

        /// <summary>
        /// 网络请求类型数据基类，统一的一些字段
        /// </summary>
        public class NetDataBase
        {
            public int code;//网络请求状态，0正常 其它网络异常
                                   /// <summary>
            /// untiy 进行基类处理时特意加的变量，避免unity报错 找不到函数
            /// </summary>
            public virtual void Init() { }
            /// <summary>
            /// 后台返回失败原因
            /// 若请求类型包含XXResult子类型数据，则失败原因为XXResult.Reutn
            /// 若请求类型不包含XXResult，则失败原因为此字段；
            /// code服务器返回状态码，0正确其它有误
            /// </summary>
            public string message;
            public long requestTime;
            public int statusCode;
            public long requestTimeOut;
            /// <summary>
            /// Static and public, so ResetUrl and any other code can change it. Each _URL below is
            /// concatenated from it once, when its class is first used.
            /// </summary>
            public static string _BaseURL = "https://push.example";
        }

        public class MQTT_Register : NetDataBase
        {
            public static string _ID = "register";
            public static string _URL = _BaseURL + "/cpn/api/v3/client/register";

            /// <summary>
            /// Read by MQTT_RegisterCallBack, which saves it and uses it as the MQTT client id.
            /// </summary>
            public string openId;

            public V4Server v4server;
            public V6Server v6server;
            public int keepalive;
            public int expireTime;
            public object urlServer;
        }
        public class MQTT_GetServer : NetDataBase
        {
            public static string _ID = "getServer";
            public static string _URL = _BaseURL + "/cpn/api/v3/client/getServer";


            public V4Server v4server;
            public V6Server v6server;
            public int keepalive;
            public int expireTime;
            public object urlServer;
        }

        /// <summary>
        /// 暂时没用
        /// </summary>
        public class MQTT_BindMobile : NetDataBase
        {
            public static string _ID = "bindMobile";
            public static string _URL = _BaseURL + "/api/v3/client/bindMobile";
        }

        /// <summary>
        /// 暂时没用
        /// </summary>
        public class MQTT_UnBindMobile : NetDataBase
        {
            public static string _ID = "unBindMobile";
            public static string _URL = _BaseURL + "/api/v3/client/unBindMobile";
        }


        /// <summary>
        /// 用来调用PushPortal服务以及PUSHServer的相应配置接口
        /// </summary>
        public class MQTT_PushRegisterConfig : NetDataBase
        {
            public static string _ID = "pushRegisterConfig";
            public static string _URL = _BaseURL + "/gw/pushpro/ai/pushRegisterConfig";
            /// <summary>
            /// The failure reason of this reply is read from msg, not from the inherited message.
            /// </summary>
            public string msg;
        }




        #endregion
        #region 其它功能部分

        /// <summary>
        /// URL修改
        /// </summary>
        public static class MQTT_ResetUrl
        {
            /// <summary>
            /// 重设Url
            /// </summary>
            /// <param name="baseUrl"></param>
            public static void ResetUrl(string baseUrl)
            {
                // The old base is captured first because each _URL is rewritten by replacing that
                // text with the new base.
                string NetDataOldBase = NetDataBase._BaseURL;
                if (!baseUrl.Contains("https://") && !baseUrl.Contains("http://"))
                {
                    baseUrl = "https://" + baseUrl;
                }

                NetDataBase._BaseURL = baseUrl;
                // Replace swaps every occurrence of the old base, so an address already changed by
                // hand elsewhere is left as it is. Calling ResetUrl twice works because each call
                // starts from the current base.
                MQTT_Register._URL = MQTT_Register._URL.Replace(NetDataOldBase, baseUrl);
                MQTT_GetServer._URL = MQTT_GetServer._URL.Replace(NetDataOldBase, baseUrl);
                MQTT_BindMobile._URL = MQTT_BindMobile._URL.Replace(NetDataOldBase, baseUrl);
                MQTT_UnBindMobile._URL = MQTT_UnBindMobile._URL.Replace(NetDataOldBase, baseUrl);
                MQTT_PushRegisterConfig._URL = MQTT_PushRegisterConfig._URL.Replace(NetDataOldBase, baseUrl);
            }
        }
        #endregion

    }
}
