/*
 * Stand-in for the chat server, so that the library and its example can be tried: listens on
 * 127.0.0.1:PORT for any number of clients and prints each message that it reads. A client's
 * answer (SIP-C/4.0 ...) is only printed. A request is answered 200 OK with its I, Q and body,
 * then passed on to every connected client as a request of the server, from the sender's number.
 * dotnet run --project stubs/SipcServer -- PORT
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

var clients = new List<Socket>();
var callId = 0;
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine("listening on 127.0.0.1:" + args[0]);

for (var number = 1; ; number++)
{
    var client = listener.AcceptSocket();
    var sender = number;
    lock (clients)
    {
        clients.Add(client);
    }
    new Thread(() => Serve(client, sender)).Start();
}

/// 读取一个客户端的报文：头到空行为止，其后为 L 个字节的域
void Serve(Socket client, int sender)
{
    var buffer = new List<byte>();
    var chunk = new byte[4096];
    int read;
    while ((read = Receive(client, chunk)) > 0)
    {
        buffer.AddRange(chunk.Take(read));
        for (int end; (end = IndexOfBlankLine(buffer)) >= 0;)
        {
            var head = Encoding.UTF8.GetString(buffer.GetRange(0, end).ToArray());
            var length = int.TryParse(Value(head, "L"), out var l) ? l : 0;
            if (buffer.Count < end + 4 + length)
            {
                break;
            }

            var body = Encoding.UTF8.GetString(buffer.GetRange(end + 4, length).ToArray());
            buffer.RemoveRange(0, end + 4 + length);
            Console.WriteLine("<- client {0}\n{1}\n\n{2}\n", sender, head, body);
            if (head.StartsWith("SIP-C/4.0") == false)
            {
                Answer(client, sender, head, body);
            }
        }
    }

    lock (clients)
    {
        clients.Remove(client);
    }
    client.Dispose();
}

/// 回答请求，再把请求作为服务器的请求转给每个客户端
void Answer(Socket client, int sender, string head, string body)
{
    var method = head.Substring(0, head.IndexOf(' '));
    Send(client, Message("SIP-C/4.0 200 OK\r\nI: " + Value(head, "I") + "\r\nQ: " + Value(head, "Q") + "\r\n", body));

    var request = Message(string.Format("{0} {1} SIP-C/4.0\r\nF: {1}\r\nI: {2}\r\nQ: 1 {0}\r\n",
                                        method, sender, Interlocked.Increment(ref callId)),
                          body);
    lock (clients)
    {
        foreach (var target in clients)
        {
            Send(target, request);
        }
    }
}

string Message(string head, string body)
{
    var length = Encoding.UTF8.GetByteCount(body);
    return head + (length > 0 ? "L: " + length + "\r\n" : "") + "\r\n" + body;
}

string Value(string head, string name)
{
    var line = head.Split("\r\n").FirstOrDefault(h => h.StartsWith(name + ": "));
    return line == null ? "" : line.Substring(name.Length + 2);
}

int IndexOfBlankLine(List<byte> buffer)
{
    for (var i = 0; i + 3 < buffer.Count; i++)
    {
        if (buffer[i] == '\r' && buffer[i + 1] == '\n' && buffer[i + 2] == '\r' && buffer[i + 3] == '\n')
        {
            return i;
        }
    }
    return -1;
}

int Receive(Socket client, byte[] chunk)
{
    try
    {
        return client.Receive(chunk);
    }
    catch (SocketException)
    {
        return 0;
    }
}

void Send(Socket client, string text)
{
    try
    {
        lock (client)
        {
            client.Send(Encoding.UTF8.GetBytes(text));
        }
    }
    catch (SocketException)
    {
        Console.WriteLine("could not send to a client that has gone");
    }
}
