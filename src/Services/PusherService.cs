/*
 * Keeps a websocket subscribed to one channel and passes that channel's events to bound handlers,
 * while outgoing messages go by HTTP POST instead. Initialize captures the caller's
 * synchronization context, connects, and starts Listen in the background; it returns once the
 * subscription is confirmed. Listen answers the protocol's own events and posts every other event
 * of the channel to the captured context, where Dispatch finds the handler. SendMessage chains the
 * POSTs so that they leave one at a time and in call order. Restricted messages are merged so that
 * only the newest is kept, and they go at most once per interval.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace App.Services
{
    /// <summary>
    /// Listens to one room's channel with the Pusher Channels protocol, and sends the game's
    /// messages to the server, which relays them on the channel.
    /// </summary>
    public class PusherService
    {
        /// <summary>
        /// The Pusher endpoint, with the application key.
        /// </summary>
        public static string Url { get; set; } = "ws://localhost:5080/app/chaperon";

        /// <summary>
        /// The least time between two restricted messages.
        /// </summary>
        private static readonly TimeSpan RestrictedInterval = TimeSpan.FromMilliseconds(100);

        private readonly string _channel;
        private readonly ClientWebSocket _socket = new();
        private readonly Dictionary<string, Action<JObject>> _handlers = new();
        /// <summary>
        /// This is the context captured by Initialize. Dispatches are posted here, so handlers run
        /// on that loop and not on the receiving thread.
        /// </summary>
        private SynchronizationContext _mainLoop;
        /// <summary>
        /// The tail of the chain of POSTs. Each new send awaits the one before it.
        /// </summary>
        private Task _sending = Task.CompletedTask;
        /// <summary>
        /// The newest restricted message not yet sent. While it is non-null, a delayed send is
        /// already scheduled.
        /// </summary>
        private JObject _latestRestricted;
        /// <summary>
        /// The earliest UTC time for the next restricted send. Its default is in the past, so the
        /// first restricted message goes at once.
        /// </summary>
        private DateTime _nextRestricted;

        public PusherService(string channel)
        {
            _channel = channel;
        }

        /// <summary>
        /// Connects and subscribes to the channel. Events then reach their handlers on the loop
        /// that called this.
        /// </summary>
        public async Task Initialize()
        {
            // Without a current context, a plain SynchronizationContext posts work to the thread
            // pool, so handlers would then run on pool threads.
            _mainLoop = SynchronizationContext.Current ?? new SynchronizationContext();
            await _socket.ConnectAsync(new Uri($"{Url}?protocol=7&client=chaperon&version=1.0"), CancellationToken.None);

            // With RunContinuationsAsynchronously, TrySetResult in Listen does not run the rest of
            // Initialize inline on the receiving thread.
            var subscribed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _ = Task.Run(() => Listen(subscribed));
            // If the socket closes or fails before the subscription succeeds, the finally block in
            // Listen cancels this task and Initialize throws.
            await subscribed.Task;
        }

        public void BindEvent(string eventName, Action<JObject> handler)
        {
            _handlers[eventName] = handler;
        }

        /// <summary>
        /// Sends the message through /api/messages, in order. A restricted message waits for the
        /// interval and gives way to a newer one; the newest always goes out, before any
        /// unrestricted message that follows it.
        /// </summary>
        public void SendMessage(JObject message, bool isRestricted)
        {
            if (!isRestricted)
            {
                // Any pending restricted message is flushed first, so it still goes out ahead of
                // the unrestricted one.
                SendLatestRestricted();
                Send(message);
                return;
            }

            // For example, restricted A at t=0 is sent at once and sets the next slot to 0.1 s. B
            // at 0.03 s is stored and waits 70 ms. C at 0.05 s replaces B without scheduling
            // again. At 0.1 s C is sent, and B never is.
            bool waiting = _latestRestricted != null;
            _latestRestricted = message;
            if (!waiting)
            {
                SendLatestRestrictedLater();
            }
        }

        public async Task Disconnect()
        {
            if (_socket.State == WebSocketState.Open)
            {
                await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
        }

        private async void SendLatestRestrictedLater()
        {
            // The wait is computed once, when the send is scheduled. Zero or less means no delay,
            // so the send happens during the call itself.
            TimeSpan wait = _nextRestricted - DateTime.UtcNow;
            if (wait > TimeSpan.Zero)
            {
                await Task.Delay(wait);
            }

            SendLatestRestricted();
        }

        private void SendLatestRestricted()
        {
            if (_latestRestricted != null)
            {
                Send(_latestRestricted);
                _latestRestricted = null;
                // Only an actual send moves the next slot, so a flush by an unrestricted message
                // also starts the interval.
                _nextRestricted = DateTime.UtcNow + RestrictedInterval;
            }
        }

        private void Send(JObject message)
        {
            _sending = SendAfter(_sending, message);
        }

        private static async Task SendAfter(Task previous, JObject message)
        {
            await previous;
            await Request.Post(message, "/api/messages");
        }

        private async Task Listen(TaskCompletionSource subscribed)
        {
            // Frames are gathered until EndOfMessage, so a message longer than the buffer is
            // assembled whole.
            var buffer = new byte[16 * 1024];
            try
            {
                while (_socket.State == WebSocketState.Open)
                {
                    using var text = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                        text.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }

                    JObject message = JObject.Parse(Encoding.UTF8.GetString(text.ToArray()));
                    string eventName = message["event"]?.ToString();
                    switch (eventName)
                    {
                        case "pusher:connection_established":
                            // The subscription can be requested only after the server has
                            // confirmed the connection.
                            await SendOnSocket("pusher:subscribe", new JObject { ["channel"] = _channel });
                            break;
                        case "pusher_internal:subscription_succeeded":
                            subscribed.TrySetResult();
                            break;
                        case "pusher:ping":
                            // Answering each ping keeps the server from dropping the connection.
                            await SendOnSocket("pusher:pong", new JObject());
                            break;
                        default:
                            // Events of other channels are ignored.
                            if (message["channel"]?.ToString() == _channel)
                            {
                                // The protocol carries data as a JSON string, so it is parsed a
                                // second time.
                                JObject data = JObject.Parse(message["data"].ToString());
                                _mainLoop.Post(_ => Dispatch(eventName, data), null);
                            }
                            break;
                    }
                }
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                // TrySetCanceled has no effect once the subscription has succeeded. It only fails
                // Initialize when the socket ends first.
                subscribed.TrySetCanceled();
            }
        }

        private void Dispatch(string eventName, JObject data)
        {
            // Events with no bound handler are dropped. BindEvent replaces an earlier handler of
            // the same name.
            if (_handlers.TryGetValue(eventName, out Action<JObject> handler))
            {
                handler(data);
            }
        }

        private Task SendOnSocket(string eventName, JObject data)
        {
            // Formatting.None gives a compact, single-line text frame.
            string message = new JObject { ["event"] = eventName, ["data"] = data }.ToString(Newtonsoft.Json.Formatting.None);
            return _socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
        }
    }
}
