/*
 * Example: connects to a SIP-C/4.0 server, directly or through an HTTP proxy, sends one request,
 * prints its answer and, for a short while, what the server sends, answering each of those.
 * dotnet run --project example -- HOST PORT METHOD BODY [PROXYHOST:PROXYPORT [USER PASSWORD]]
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DallaTor;

var connection = new SipcConnection();
Action<SipcResponse> received = request =>
{
    Console.WriteLine("received {0}: {1}", request.Method, request.Body);
    connection.SendResponse(request);
};
connection.OnMessageReceived = received;
connection.OnNotifyReceived = received;

var connected = new TaskCompletionSource<bool>();
Action<ISipcConnection, bool> isComplete = (c, isSucceed) => connected.TrySetResult(isSucceed);
if (args.Length > 4)
{
    connection.Connect(args[4], args.Length > 5 ? args[5] : null, args.Length > 6 ? args[6] : null, args[0], args[1], isComplete);
}
else
{
    connection.Connect(args[0], args[1], isComplete);
}

if (connected.Task.Result == false)
{
    Console.WriteLine("not connected");
    return 1;
}
Console.WriteLine("connected");

var message = connection.CreateMessage(args[2]);
message.AddBody(args[3]);
connection.SendPackage(message, response =>
{
    Console.WriteLine(response.IsSendFail ? "send failed" : "answer: " + response.Status + " " + response.Body);
});

Thread.Sleep(2000);
connection.Clear();
return 0;
