// A host program: registers (or reconnects) through the SDK, subscribes a topic, publishes a
// message to it and prints what arrives, then unsubscribes and disconnects.
// Arguments: phone topic message [platform URL]
using System;
using System.Threading.Tasks;
using TELNERIO.Domain;
using TELNERIO.Domain.Net;
using TELNERIO.MQTT.Logic;
using TELNERIO.MQTT.Model.NetSend;
using TELNERIO.MQTT.Net;

string phone = args.Length > 0 ? args[0] : "13800000000";
string topic = args.Length > 1 ? args[1] : "demo/news";
string message = args.Length > 2 ? args[2] : "hello";
string platformUrl = args.Length > 3 ? args[3] : "http://127.0.0.1:8090";

// The app's keys, as the push platform hands them out (here the stand-in's defaults)
NetConfig.appsecret = "demo-app-secret";
NetConfig.mqttDecryptAppsecret = "demo-mqtt-secret";
LoginUserModel.phone = phone;

var connected = new TaskCompletionSource();
var received = new TaskCompletionSource();
var ended = new TaskCompletionSource();
MQTTActions.SendServerIsconnectHandle = isConnect =>
{
    Console.WriteLine($"connected: {isConnect}");
    (isConnect ? connected : ended).TrySetResult();
};
MQTTActions.SendNetErrorHandle = (code, msg) =>
{
    Console.WriteLine($"error {code}: {msg}");
    ended.TrySetResult();
};
MQTTActions.GetSubscribeHandler = payLoad =>
{
    Console.WriteLine($"received: {payLoad}");
    received.TrySetResult();
};

NetRegister.Init();
NetData.MQTT_ResetUrl.ResetUrl(platformUrl);
var push = new MessagePush();
await push.Subscribe(topic, new Register { appId = "demo-app", phone = phone });
if (await Task.WhenAny(connected.Task, ended.Task, Task.Delay(TimeSpan.FromSeconds(15))) != connected.Task)
{
    Console.WriteLine("not connected");
    return 1;
}

// Connected: this call subscribes the topic given above
await push.Subscribe(topic);
await push.m_MQTTClient.Publish(topic, message);
await Task.WhenAny(received.Task, Task.Delay(TimeSpan.FromSeconds(5)));
await push.m_MQTTClient.UnSubscribe(topic);
await push.m_MQTTClient.DisConnect();
// The SDK tells of the disconnect after its 5 s delay
await Task.WhenAny(ended.Task, Task.Delay(TimeSpan.FromSeconds(10)));
return received.Task.IsCompleted ? 0 : 1;
