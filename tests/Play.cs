/*
 * Runs the game in-process for the tests. A static constructor starts the local game server once
 * and points the game's HTTP and WebSocket addresses at it. Each test instance then gets its own
 * PlayerPrefs file, starts the Menu scene and waits for the device token before the test body
 * runs. Helpers drive the game by 1/60 s frames with held keys, clicks and typing, and Until polls
 * while network replies arrive between frames. Other plays a remote player through the server's
 * HTTP API. Host and Room state are static, hence the assembly attribute turning off parallel
 * tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using App.Creatures;
using App.Global;
using App.Services;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the game as the example program does, with fresh PlayerPrefs, against the stand-in
    /// server on a free local port; another player is played through the server's HTTP API.
    /// </summary>
    public abstract class Play : IDisposable
    {
        private static readonly HttpClient Http = new();

        static Play()
        {
            // Port 0 lets the system pick a free port; the bound address is only known after
            // StartAsync, from server.Urls.
            WebApplication server = GameServer.Create("http://127.0.0.1:0");
            server.StartAsync().Wait();
            Request.BaseUrl = server.Urls.First();
            PusherService.Url = Request.BaseUrl.Replace("http", "ws") + "/app/test";
        }

        protected Play()
        {
            // A new file name per test keeps one test's stored device token from carrying into the
            // next.
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.prefs.json"));
            Scenes.Register();
            Host.Start("Menu");
            // The constructor returns only once the device is registered, so every test starts
            // with a token.
            Until(() => PlayerPrefs.HasKey("DeviceToken"));
        }

        protected static Participation Mine => Room.Instance.GetMyParticipation();

        protected static Person Me => Mine.Person;

        /// <summary>
        /// The label reads like "Token : 1234"; the last space-separated part is the number.
        /// </summary>
        protected static int Token => int.Parse(Text("Token").Split(' ').Last());

        protected static string[] Names => Host.Objects.Select(o => o.name).ToArray();

        /// <summary>
        /// xUnit disposes each test class instance after its test, so every test ends with
        /// Host.Quit.
        /// </summary>
        public void Dispose() => Host.Quit();

        protected static string Text(string name) => GameObject.Find(name).GetComponent<TMP_Text>().text;

        /// <summary>
        /// Clicks after a frame, as a player sees a scene before clicking in it.
        /// </summary>
        protected static void Click(string button)
        {
            Frames(1);
            GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
        }

        protected static void Type(string text)
        {
            foreach (char c in text)
            {
                // The field is looked up again for each character, and each append is a separate
                // set that fires onValueChanged.
                UnityEngine.Object.FindFirstObjectByType<TMP_InputField>().text += c;
            }
        }

        protected static void Create()
        {
            Click("Create");
            Loaded();
        }

        protected static void Loaded()
        {
            Until(() => Room.Instance != null && Room.Instance.isLoaded);
            // One more frame after loading lets scripts added during the load run their Start
            // before the test acts.
            Frames(1);
        }

        /// <summary>
        /// Runs frames of 1/60 s with the keys held.
        /// </summary>
        protected static void Frames(int count, params KeyCode[] held)
        {
            // The keys stay held for every frame of this call and are released at its end; 30
            // frames are half a second of game time.
            Host.Held.UnionWith(held);
            for (int i = 0; i < count; i++)
            {
                Host.Frame(1 / 60f);
            }
            Host.Held.Clear();
        }

        protected static void Press(KeyCode key)
        {
            // One frame follows, so the press is handled before the caller checks its effect.
            Host.Press(key);
            Frames(1);
        }

        /// <summary>
        /// Runs frames until done, letting the network answer between them.
        /// </summary>
        protected static void Until(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // The condition is checked before each frame, so no frame runs when it already holds;
            // after ten seconds the test fails.
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
                // The 5 ms pause lets replies from the server and the push connection arrive
                // between frames.
                Thread.Sleep(5);
                Frames(1);
            }
        }

        /// <summary>
        /// Lets what was sent arrive, and its echoes come back.
        /// </summary>
        protected static void Settle()
        {
            // About one second of wall time with frames running throughout; game time still
            // advances 1/60 s per frame, not with the clock.
            DateTime until = DateTime.UtcNow.AddSeconds(1);
            Until(() => DateTime.UtcNow > until);
        }

        protected static JObject Post(string path, JObject body, string device = "")
        {
            var message = new HttpRequestMessage(HttpMethod.Post, Request.BaseUrl + path)
            {
                Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json"),
                Headers = { { "Authorization", $"Bearer {device}" } }
            };
            HttpResponseMessage response = Http.Send(message);
            // An error status gives null instead of throwing.
            return response.IsSuccessStatusCode ? JObject.Parse(response.Content.ReadAsStringAsync().Result) : null;
        }

        protected class Other
        {
            /// <summary>
            /// Field initializers run before the constructor body, so the device is registered
            /// before Joined is posted with it.
            /// </summary>
            public readonly string Device = Post("/api/devices", new JObject())["token"].ToString();
            public readonly JObject Joined;

            public Other(int roomToken, Person person = null)
            {
                // Without a person, the newcomer stands at (0, 0) with life 100 and no item.
                Joined = Post("/api/participations", new JObject { ["roomToken"] = roomToken, ["data"] = Data(person ?? new Person(0, 0, 100, null)) }, Device);
            }

            public int Id => (int)Joined["id"];

            /// <summary>
            /// Null until the local room has received this participation, which is what the tests
            /// wait for with Until.
            /// </summary>
            public Participation InGame => Room.Instance.participations.Find(p => p.Id == Id);

            public void Send(string eventName, Person person = null)
            {
                var message = new JObject { ["event"] = eventName, ["participation"] = $"api/participations/{Id}" };
                if (person != null)
                {
                    message["data"] = Data(person);
                }
                Post("/api/messages", message, Device);
            }

            public void SendRoom(JObject game)
            {
                // The room is addressed by the id carried in the join response.
                Post("/api/messages", new JObject { ["event"] = "event-room", ["room"] = $"api/rooms/{Joined["room"]["id"]}", ["data"] = game }, Device);
            }

            private static JObject Data(Person person) => new() { ["Finished"] = false, ["Person"] = JObject.FromObject(person) };
        }
    }
}
