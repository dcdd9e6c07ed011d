// Stand-in for the Socket.IO part of the BestHTTP client library, handing on to the SocketIOClient
// package. Events, acks and errors reach their callbacks between frames, on the thread that runs them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.JSON;
using BestHTTP.SocketIO.Events;
using BestHTTP.SocketIO.Transports;
using SocketIOClient;
using SocketIOClient.Common;

namespace BestHTTP.SocketIO.Transports
{
    public enum TransportTypes
    {
        Polling,
        WebSocket
    }
}

namespace BestHTTP.SocketIO.Events
{
    public delegate void SocketIOCallback(Socket socket, Packet packet, params object[] args);

    public delegate void SocketIOAckCallback(Socket socket, Packet packet, params object[] args);
}

namespace BestHTTP.SocketIO
{
    public enum SocketIOEventTypes
    {
        Error = 4
    }

    public sealed class SocketOptions
    {
        public int ReconnectionAttempts { get; set; } = int.MaxValue;

        public TimeSpan ReconnectionDelay { get; set; } = TimeSpan.FromSeconds(1);

        public bool AutoConnect { get; set; } = true;

        public TransportTypes ConnectWith { get; set; } = TransportTypes.Polling;
    }

    public sealed class Packet
    {
        private readonly string payload;

        internal Packet(string payload)
        {
            this.payload = payload;
        }

        /// <summary>
        /// The message's JSON array as it came: ["event", arg1, …] for an event, [arg1, …] for an ack.
        /// </summary>
        public override string ToString()
        {
            return payload;
        }
    }

    public sealed class SocketManager
    {
        internal readonly SocketIOClient.SocketIO client;
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private bool closed;

        public Socket Socket { get; }

        /// <summary>
        /// The path of the URI is the Socket.IO path.
        /// </summary>
        public SocketManager(Uri uri, SocketOptions options)
        {
            // The reconnection delay is handed on as the client's longest wait between attempts;
            // in BestHTTP, ReconnectionDelay is the first wait and ReconnectionDelayMax is a
            // separate cap.
            client = new SocketIOClient.SocketIO(new Uri(uri.GetLeftPart(UriPartial.Authority)), new SocketIOOptions
            {
                Path = uri.AbsolutePath.TrimEnd('/'),
                ReconnectionAttempts = options.ReconnectionAttempts,
                ReconnectionDelayMax = (int)options.ReconnectionDelay.TotalMilliseconds,
                Transport = options.ConnectWith == TransportTypes.WebSocket ? TransportProtocol.WebSocket : TransportProtocol.Polling
            }, null);
            Socket = new Socket(this);
            client.OnAny((eventName, message) =>
            {
                List<object> items = (List<object>)Json.Decode(message.RawText);
                Post(() => Socket.Fire(eventName, message.RawText, items.Skip(1).ToArray()));
                return Task.CompletedTask;
            });
            client.OnConnected += (sender, e) => Post(() => Socket.Fire("connect", "[]"));
            client.OnDisconnected += (sender, reason) => Post(() => Socket.Fire("disconnect", "[]", reason));
            // Error callbacks get a plain string in args[0], both here and in Run; BestHTTP hands
            // them an Error object that holds a code and a message.
            client.OnError += (sender, error) => Post(() => Socket.Fire("error", "[]", error));
            if (options.AutoConnect)
            {
                Open();
            }
        }

        public void Open()
        {
            Run(client.ConnectAsync());
        }

        /// <summary>
        /// Disconnects and fires "disconnect"; nothing more reaches the callbacks after it.
        /// </summary>
        public void Close()
        {
            Run(client.DisconnectAsync());
            Socket.Fire("disconnect", "[]", "io client disconnect");
            closed = true;
        }

        internal void Post(Action action)
        {
            context.Post(state =>
            {
                if (!closed)
                {
                    action();
                }
            }, null);
        }

        /// <summary>
        /// A failed connect, emit or disconnect reaches the Error callbacks.
        /// </summary>
        internal async void Run(Task task)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                Post(() => Socket.Fire("error", "[]", e.Message));
            }
        }
    }

    public sealed class Socket
    {
        private readonly SocketManager manager;
        private readonly Dictionary<string, List<SocketIOCallback>> callbacks = new Dictionary<string, List<SocketIOCallback>>();

        internal Socket(SocketManager manager)
        {
            this.manager = manager;
        }

        public void On(string eventName, SocketIOCallback callback)
        {
            if (!callbacks.TryGetValue(eventName, out List<SocketIOCallback> list))
            {
                callbacks[eventName] = list = new List<SocketIOCallback>();
            }
            list.Add(callback);
        }

        public void On(SocketIOEventTypes type, SocketIOCallback callback)
        {
            On(type.ToString().ToLowerInvariant(), callback);
        }

        /// <summary>
        /// The server's ack reaches the callback, its packet holding the ack's arguments.
        /// </summary>
        public Socket Emit(string eventName, SocketIOAckCallback callback, params object[] args)
        {
            manager.Run(manager.client.EmitAsync(eventName, args, message =>
            {
                List<object> items = (List<object>)Json.Decode(message.RawText);
                manager.Post(() =>
                {
                    UnityEngine.Debug.Log("Socket.IO ack of " + eventName + ": " + message.RawText);
                    callback(this, new Packet(message.RawText), items.ToArray());
                });
                return Task.CompletedTask;
            }));
            return this;
        }

        internal void Fire(string eventName, string payload, params object[] args)
        {
            if (callbacks.TryGetValue(eventName, out List<SocketIOCallback> list))
            {
                foreach (SocketIOCallback callback in list)
                {
                    callback(this, new Packet(payload), args);
                }
            }
        }
    }
}
