// A stand-in for the game's server and for the Pusher Channels service, in one program on this
// machine: rooms and participations kept in memory over HTTP (/api/...), and a Pusher websocket
// endpoint (/app/{key}) that publishes each change on the room's channel "channel-room-{id}".
// Not the real server. Usage: dotnet run --project stubs/Server [url], http://localhost:5080 by default.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

string url = args.FirstOrDefault() ?? "http://localhost:5080";
Console.WriteLine($"Stand-in game server and Pusher service on {url}");
GameServer.Create(url).Run();

public class GameServer
{
    private readonly HashSet<string> _devices = new();
    private readonly Dictionary<int, Room> _rooms = new();
    private readonly Dictionary<int, Participation> _participations = new();
    private readonly Dictionary<string, List<WebSocket>> _channels = new();
    private readonly SemaphoreSlim _sending = new(1);

    public static WebApplication Create(string url)
    {
        var server = new GameServer();
        WebApplicationBuilder builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        WebApplication app = builder.Build();
        app.Urls.Add(url);
        app.UseWebSockets();
        app.Use(server.CheckDevice);
        app.MapPost("/api/devices", server.CreateDevice);
        app.MapPost("/api/rooms", server.CreateRoom);
        app.MapPost("/api/participations", server.CreateParticipation);
        app.MapPost("/api/messages", server.Relay);
        // The {key} segment is never checked, so any application key connects, unlike Pusher
        // Channels, which refuses an unknown key.
        app.Map("/app/{key}", server.Connect);
        return app;
    }

    /// <summary>
    /// Every /api request but a device's registration carries a registered device token.
    /// </summary>
    private async Task CheckDevice(HttpContext context, RequestDelegate next)
    {
        string token = context.Request.Headers.Authorization.ToString().Replace("Bearer ", "");
        bool known;
        lock (this)
        {
            known = _devices.Contains(token);
        }
        if (context.Request.Path.StartsWithSegments("/api") && context.Request.Path != "/api/devices" && !known)
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }
        await next(context);
    }

    private JsonObject CreateDevice()
    {
        string token = Guid.NewGuid().ToString("N");
        lock (this)
        {
            _devices.Add(token);
        }
        return new JsonObject { ["token"] = token };
    }

    private JsonObject CreateRoom(JsonObject body)
    {
        lock (this)
        {
            int token;
            do
            {
                token = Random.Shared.Next(100000, 1000000);
            }
            while (_rooms.Values.Any(r => r.Token == token));

            var room = new Room(_rooms.Count + 1, token) { Data = body["data"]?.DeepClone() };
            _rooms[room.Id] = room;
            return new JsonObject { ["id"] = room.Id, ["token"] = token };
        }
    }

    private async Task<IResult> CreateParticipation(JsonObject body)
    {
        Participation participation;
        JsonObject answer;
        lock (this)
        {
            int token = (int)body["roomToken"];
            Room room = _rooms.Values.FirstOrDefault(r => r.Token == token);
            if (room == null)
            {
                return Results.NotFound();
            }

            participation = new Participation(_participations.Count + 1, room.Id) { Data = body["data"]?.DeepClone() };
            _participations[participation.Id] = participation;
            var good = new JsonArray(_participations.Values.Where(p => p.RoomId == room.Id && !p.Gone).Select(p => p.ToJson()).ToArray());
            answer = participation.ToJson();
            answer["room"] = new JsonObject
            {
                ["id"] = room.Id, ["token"] = room.Token, ["data"] = room.Data?.DeepClone(), ["goodParticipations"] = good
            };
        }
        await Publish(participation.RoomId, "event-newParticipation", participation.ToJson());
        return Results.Json(answer);
    }

    /// <summary>
    /// Keeps the data of a message on its room or participation and publishes it on the room's
    /// channel; event-disconnect marks the participation as gone.
    /// </summary>
    private async Task<IResult> Relay(JsonObject body)
    {
        string eventName = (string)body["event"];
        JsonNode data = body["data"]?.DeepClone();
        int roomId;
        JsonNode payload;
        lock (this)
        {
            if (body["room"] is JsonNode roomPath)
            {
                if (!_rooms.TryGetValue(IdOf(roomPath), out Room room))
                {
                    return Results.NotFound();
                }
                room.Data = data ?? room.Data;
                roomId = room.Id;
                payload = room.Data?.DeepClone();
            }
            else
            {
                if (!_participations.TryGetValue(IdOf(body["participation"]), out Participation participation))
                {
                    return Results.NotFound();
                }
                if (participation.Gone)
                {
                    return Results.StatusCode(StatusCodes.Status410Gone);
                }
                participation.Data = data ?? participation.Data;
                participation.Gone = eventName == "event-disconnect";
                roomId = participation.RoomId;
                payload = participation.Gone ? new JsonObject { ["id"] = participation.Id } : participation.ToJson();
            }
        }
        await Publish(roomId, eventName, payload);
        return Results.Json(new JsonObject());
    }

    private static int IdOf(JsonNode path) => int.Parse(((string)path).Split('/').Last());

    /// <summary>
    /// The Pusher Channels websocket protocol: connection, subscription, ping, and each published
    /// event to every subscriber of its channel.
    /// </summary>
    private async Task Connect(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }

        using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
        var established = new JsonObject { ["socket_id"] = $"{Environment.ProcessId}.{socket.GetHashCode()}", ["activity_timeout"] = 120 };
        await Send(socket, "pusher:connection_established", null, established);
        try
        {
            while (await Receive(socket) is JsonNode message)
            {
                // Only subscribe and ping get an answer here. pusher:unsubscribe is ignored,
                // whereas Pusher Channels drops the subscription on it.
                switch ((string)message["event"])
                {
                    case "pusher:subscribe":
                        string channel = (string)message["data"]?["channel"];
                        lock (this)
                        {
                            (_channels.TryGetValue(channel, out var subscribers) ? subscribers : _channels[channel] = new()).Add(socket);
                        }
                        await Send(socket, "pusher_internal:subscription_succeeded", channel, new JsonObject());
                        break;
                    case "pusher:ping":
                        await Send(socket, "pusher:pong", null, new JsonObject());
                        break;
                }
            }
            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }
        catch (WebSocketException)
        {
        }
        finally
        {
            lock (this)
            {
                foreach (List<WebSocket> subscribers in _channels.Values)
                {
                    subscribers.Remove(socket);
                }
            }
        }
    }

    private async Task Publish(int roomId, string eventName, JsonNode data)
    {
        string channel = $"channel-room-{roomId}";
        List<WebSocket> subscribers;
        lock (this)
        {
            subscribers = _channels.TryGetValue(channel, out var list) ? list.ToList() : new();
        }
        foreach (WebSocket socket in subscribers)
        {
            try
            {
                await Send(socket, eventName, channel, data);
            }
            catch (WebSocketException)
            {
            }
        }
    }

    /// <summary>
    /// Sends {event, channel, data} with the data as a JSON string, as Pusher does.
    /// </summary>
    private async Task Send(WebSocket socket, string eventName, string channel, JsonNode data)
    {
        var message = new JsonObject { ["event"] = eventName, ["data"] = data?.ToJsonString() ?? "null" };
        if (channel != null)
        {
            message["channel"] = channel;
        }
        await _sending.WaitAsync();
        try
        {
            await socket.SendAsync(Encoding.UTF8.GetBytes(message.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        finally
        {
            _sending.Release();
        }
    }

    private static async Task<JsonNode> Receive(WebSocket socket)
    {
        var buffer = new byte[16 * 1024];
        using var text = new MemoryStream();
        WebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(buffer, CancellationToken.None);
            text.Write(buffer, 0, result.Count);
        }
        while (!result.EndOfMessage);
        return result.MessageType == WebSocketMessageType.Close ? null : JsonNode.Parse(text.ToArray());
    }

    private record Room(int Id, int Token)
    {
        public JsonNode Data { get; set; }
    }

    private record Participation(int Id, int RoomId)
    {
        public JsonNode Data { get; set; }
        public bool Gone { get; set; }

        public JsonObject ToJson() => new() { ["id"] = Id, ["data"] = Data?.DeepClone() };
    }
}
