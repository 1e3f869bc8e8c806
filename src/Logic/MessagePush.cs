/*
 * Drives the push-service handshake and the MQTT connection for the host. Subscribe sends a
 * register request when no OpenId is stored for the current phone; otherwise it sends a getServer
 * request signed with the stored OpenId. The HTTP replies come back through EventMgr to the
 * callbacks wired in the constructor. Both reply callbacks hand the returned server to
 * MQTTConnect, which builds a fresh MQTTClient with m_openId as its client id. The register path
 * first saves the new OpenId and posts a pushRegisterConfig request. Errors at each step are
 * reported to the host through MQTTActions.SendNetError.
 */
using MQTTnet.Protocol;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TELNERIO.Domain;
using TELNERIO.Domain.Event;
using TELNERIO.Domain.Helpers;
using TELNERIO.Domain.Net;
using TELNERIO.MQTT.Helpers;
using TELNERIO.MQTT.Model.MQTT;
using TELNERIO.MQTT.Model.NetReceive;
using TELNERIO.MQTT.Model.NetSend;
using TELNERIO.MQTT.Net;
namespace TELNERIO.MQTT.Logic
{
    [Description("消息推送对外接口")]
    public class MessagePush
    {
        public MQTTClient m_MQTTClient;
        private string m_openId;
        private string m_topicName;
        /// <summary>
        /// Ticket list shared by the two connect callbacks. Each callback adds max+1 and keeps
        /// waiting only while its ticket is the largest, so a newer callback makes older ones stop
        /// waiting.
        /// </summary>
        public List<int> m_connectList = new List<int>();

        public MessagePush()
        {

            // The listener keys are the same request IDs that are passed to HttpMgr below.
            EventMgr.AddListener(NetData.MQTT_Register._ID, MQTT_RegisterCallBack);
            EventMgr.AddListener(NetData.MQTT_BindMobile._ID, MQTT_BindMobileCallBack);
            EventMgr.AddListener(NetData.MQTT_GetServer._ID, MQTT_GetServerCallBack);
            EventMgr.AddListener(NetData.MQTT_PushRegisterConfig._ID, MQTT_PushRegisterConfigCallBack);

        }
        ~MessagePush()
        {
            EventMgr.RemoveListener(NetData.MQTT_Register._ID, MQTT_RegisterCallBack);
            EventMgr.RemoveListener(NetData.MQTT_BindMobile._ID, MQTT_BindMobileCallBack);
            EventMgr.RemoveListener(NetData.MQTT_GetServer._ID, MQTT_GetServerCallBack);
            EventMgr.RemoveListener(NetData.MQTT_PushRegisterConfig._ID, MQTT_PushRegisterConfigCallBack);
            m_MQTTClient = null;
        }
        /// <summary>
        ///  Api SDK使用的接口
        /// </summary>
        /// <param name="topicName">定制的topicname</param>
        /// <param name="regData">注册信息，本地没有OpenId时用于发起注册 http 请求</param>
        public async Task<string> Subscribe(string topicName, Register regData = null)
        {
            string errMsg = string.Empty;

            // Once connected, a call only subscribes, and it uses the topic stored by the earlier
            // call rather than this argument. The first call only stores the topic and starts the
            // handshake, so subscribing takes a second call made after the connection is up.
            if (m_MQTTClient != null && m_MQTTClient._client.IsConnected)
            {
                await MQTTSubscribe(m_topicName);
                return errMsg;
            }


            m_topicName = topicName;


            //先读取OpenId是否存在
            var tempOpenId = OpenIdHelper.GetOpenId();

            // An empty result sends the call down the register path, and that includes the empty
            // string GetOpenId returns on any read error.
            bool isRegister = string.IsNullOrEmpty(tempOpenId);
            //如果没有，则判断是否包含注册的相关参数，
            if (isRegister)
            {
                if (regData != null)
                {

                    Register reg = new Register();
                    reg.appId = regData.appId;

                    reg.phone = regData.phone;
                    //制造唯一guid
                    reg.sn = Guid.NewGuid().ToString();
                    var utf8 = new System.Text.UTF8Encoding();
                    byte[] buffer = utf8.GetBytes($"{ComputerSignHelper.GetOSName()} {ComputerSignHelper.GetOSVersion()}");
                    var osname = utf8.GetString(buffer);
                    reg.os = osname;
                    reg.appVersion = regData.appVersion;
                    reg.sdkVersion = string.Empty;
                    //网络爱你之类型 0 4G 1 ADSL 2 宽带 3 代表其他
                    reg.net = 0;
                    reg.timestamp = DateTimeHelper.GetMillitSecTimeStamp();
                    // The keys are in alphabetical order. HmacSHAHelper.HMACSHA1TextToString signs
                    // exactly this string with NetConfig.appsecret, and the result is appended as
                    // sign. The signed string itself is sent as the query, so any change to a
                    // value or its position must be made before signing.
                    string signText = $"appId={reg.appId}&appVersion={reg.appVersion}&net={reg.net}&os={reg.os}&phone={reg.phone}&sdkVersion={reg.sdkVersion}&sn={reg.sn}&timestamp={reg.timestamp}";
                    reg.sign = HmacSHAHelper.HMACSHA1TextToString(signText, NetConfig.appsecret);
                    signText = $"{signText}&sign={reg.sign}";

                    // Returns without waiting for the reply, which is handled in
                    // MQTT_RegisterCallBack; an empty errMsg only means that no local check
                    // failed.
                    HttpMgr.SendGetNormal(NetData.MQTT_Register._ID, NetData.MQTT_Register._URL, signText);
                    return errMsg;
                }
                else
                {
                    MQTTActions.SendNetError(0, "客户端注册时没有获取到关键信息");
               


                    return "客户端注册时没有获取到关键信息";

                }
            }
            else
            {
                // This branch reads regData.appId, so without regData the host gets the same error
                // as the register branch.
                if (regData == null)
                {
                    MQTTActions.SendNetError(0, "客户端注册时没有获取到关键信息");
                    return "客户端注册时没有获取到关键信息";
                }
                // The getServer request uses the same scheme with fewer keys, again in
                // alphabetical order, plus the stored OpenId; net is fixed at 0.
                string signTextAgain = $"appId={regData.appId}&net=0&openId={tempOpenId}&timestamp={DateTimeHelper.GetMillitSecTimeStamp()}";
                var signTextAgainSign = HmacSHAHelper.HMACSHA1TextToString(signTextAgain, NetConfig.appsecret);
                signTextAgain = $"{signTextAgain}&sign={signTextAgainSign}";
                // Set before the request so that MQTTConnect uses it as the client id when the
                // reply arrives.
                m_openId = tempOpenId;
                HttpMgr.SendPostNormal(NetData.MQTT_GetServer._ID, NetData.MQTT_GetServer._URL, signTextAgain);
                return errMsg;
            }

        }




        /// <summary>
        /// HTTP 注册服务回调
        /// </summary>
        /// <param name="pArg"></param>
        private void MQTT_RegisterCallBack(object pArg)
        {
            try
            {
                // Ticket example: with m_connectList holding 0 and 1, this callback takes 2, and
                // an empty list gives 0. The ticket is added even when the reply reports an error,
                // and it stays in the list unless a newer callback overtakes this one.
                int tempIndex = 0;
                if (m_connectList.Count > 0)
                {
                    tempIndex = m_connectList.Max() + 1;
                }
                m_connectList.Add(tempIndex);

                NetData.MQTT_Register _tempData = pArg as NetData.MQTT_Register;


                // A code of 0 means success. Anything else is passed to the host with the server's
                // message, and nothing is saved or connected.
                if (_tempData.code != 0)
                {
                    MQTTActions.SendNetError(_tempData.code, _tempData.message);
                    return;
                }

                string openId = _tempData.openId;
                // Saved before connecting, so a later Subscribe finds it and takes the getServer
                // path even if this connection fails.
                OpenIdHelper.WriteOpenId(openId);         // 先保存OpenId
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("terminalOpenId", openId);
            
                dic.Add("type", "1");
                HttpMgr.SendPost(NetData.MQTT_PushRegisterConfig._ID, NetData.MQTT_PushRegisterConfig._URL, dic);
                // Must be set before MQTTConnect runs, because MQTTConnect reads it as the client
                // id before its first await.
                m_openId = openId;
                Task connect = MQTTConnect(_tempData.v4server);
               
                // The loop ends on connection, when the connect has failed, or when a newer
                // callback takes over.
                while (m_MQTTClient != null && m_MQTTClient._client != null && !m_MQTTClient._client.IsConnected && !connect.IsCompleted)
                {
                    if (tempIndex != m_connectList.Max())
                    {
                        if (m_connectList.Contains(tempIndex))
                        {
                            m_connectList.Remove(tempIndex);
                        }
                        return;
                    }

                    // Blocks the calling thread in 50 ms steps while the connect is still in
                    // progress.
                    Thread.Sleep(50);
                }

                
 
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("MQTT 注册发生未知错误:" + e.Message, LogType.ERROR);


            }
        }

        /// <summary>
        /// 绑定手机回调
        /// </summary>
        /// <param name="pArg"></param>
        private void MQTT_BindMobileCallBack(object pArg)
        {
            // Only failures are acted on; a successful reply needs no action here.
            NetData.MQTT_BindMobile _tempData = pArg as NetData.MQTT_BindMobile;

            if (_tempData.code != 0)
            {
                MQTTActions.SendNetError(_tempData.code, _tempData.message);
                return;
            }
        }

        /// <summary>
        /// MQTT 假如注册内容时
        /// 明知道已经注册过了
        /// 则进行服务获取接口
        /// </summary>
        /// <param name="pArg"></param>
        private void MQTT_GetServerCallBack(object pArg)
        {
            try
            {
                // Same ticket scheme as MQTT_RegisterCallBack; here m_openId was already set by
                // Subscribe before the request went out.
                int tempIndex = 0;
                if (m_connectList.Count > 0)
                {
                    tempIndex = m_connectList.Max() + 1;
                }
                m_connectList.Add(tempIndex);



                NetData.MQTT_GetServer _tempData = pArg as NetData.MQTT_GetServer;
                if (_tempData.code != 0)
                {
                    MQTTActions.SendNetError(_tempData.code, _tempData.message);
                    return;
                }

                Task connect = MQTTConnect(_tempData.v4server);



                // Same exit conditions as in the register callback: connected, connect finished,
                // or overtaken by a newer ticket.
                while (m_MQTTClient != null && m_MQTTClient._client != null && !m_MQTTClient._client.IsConnected && !connect.IsCompleted)
                {
                    if (tempIndex != m_connectList.Max())
                    {
                        if (m_connectList.Contains(tempIndex))
                        {
                            m_connectList.Remove(tempIndex);
                        }
                        return;
                    }

                    Thread.Sleep(50);
                }



            }
            catch (Exception e)
            {
                LogHelper.WriteLog("MQTT 服务发生未知错误:" + e.Message, LogType.ERROR);
            }
        }


        /// <summary>
        /// mqtt 注册服务回调
        /// </summary>
        /// <param name="pArg"></param>
        private void MQTT_PushRegisterConfigCallBack(object pArg)
        {
            // As with bindMobile, only a failure is acted on; this reply carries its reason in msg
            // rather than in message.
            NetData.MQTT_PushRegisterConfig _tempData = pArg as NetData.MQTT_PushRegisterConfig;

            if (_tempData.code != 0)
            {
                MQTTActions.SendNetError(_tempData.code, _tempData.msg);
                return;
            }
        }



        private async Task MQTTConnect(V4Server v4Server)
        {
            try
            {
                // ClientId is read from m_openId here, so both callers set that field before
                // calling.
                MQTTConnectModel model = new MQTTConnectModel();
                model.ClientId = m_openId;
                model.Url = v4Server.ip;
                model.Port = v4Server.port;
                model.Username = v4Server.user;
                LogHelper.WriteLog("MQTT openId:" + m_openId, LogType.INFO);
                // The password arrives encrypted and is decrypted with
                // NetConfig.mqttDecryptAppsecret; every other value is copied from the server
                // reply as it is.
                var password = XXTeaHelper.Decrypt(v4Server.password, NetConfig.mqttDecryptAppsecret);
                model.Password = password;
                // Any previous connection is closed before the client is replaced, so two clients
                // never hold the same client id; its disconnect is not told to the host, which
                // hears of the new client instead.
                if (m_MQTTClient != null && m_MQTTClient._client.IsConnected)
                {
                    m_MQTTClient._client.UseDisconnectedHandler((Func<MQTTnet.Client.MqttClientDisconnectedEventArgs, Task>)null);
                    await m_MQTTClient.DisConnect();
                }

                m_MQTTClient = new MQTTClient(model);
              
                // Any failure here, including the connect, is caught, logged and reported to the
                // host through SendNetError.
                await m_MQTTClient.SetClient();


            }
            catch (Exception e)
            {
                LogHelper.WriteLog($"MQTT 建立连接时发生未知异常:{e.Message}", LogType.ERROR);
                MQTTActions.SendNetError(-1, e.Message);
            }
        }

        /// <summary>
        /// Called from Subscribe only after Subscribe has checked that m_MQTTClient exists.
        /// </summary>
        private async Task MQTTSubscribe(string topicName)
        {

            await m_MQTTClient.Subscribe(topicName, MqttQualityOfServiceLevel.AtLeastOnce);


        }
        private async Task MQTTUnsubscribe(string topicName)
        {

            await m_MQTTClient.UnSubscribe(topicName);

        }


    }

}
