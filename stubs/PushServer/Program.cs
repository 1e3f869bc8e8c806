// Stand-in for the push platform: starts its HTTP API and MQTT broker with the default settings.
using System;
using System.Threading.Tasks;
using PushServerStub;

var settings = new PushServerSettings();
var server = new PushServer(settings);
await server.StartAsync();
Console.WriteLine($"Push platform stand-in: HTTP on http://{settings.Host}:{settings.HttpPort}, MQTT broker on {settings.Host}:{settings.MqttPort}, appId {settings.AppId}. Ctrl+C stops it.");
var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (sender, e) =>
{
    e.Cancel = true;
    stopped.TrySetResult();
};
await stopped.Task;
await server.StopAsync();
