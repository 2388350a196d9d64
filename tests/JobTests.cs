/*
 * Plays the game end to end through its own scripts: each test starts from Play's fresh Menu
 * scene, runs 1/60 s frames with held or pressed keys, and checks the player, items, buildings and
 * wolf in Room.Instance.Game along with the object names in the scene. A second player is
 * simulated by Other through the server's HTTP API. The server's own view is read back by letting
 * a fresh Other join and inspecting the room it receives. Frame counts turn into distances at
 * three units a second, so 20 frames move one unit.
 */
using System.Linq;
using System.Threading;
using App.Buildings;
using App.Creatures;
using App.Games;
using App.Global;
using App.Items;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One test a job of JOBS.md, played through the game's own scripts.
    /// </summary>
    public class JobTests : Play
    {
        /// <summary>
        /// SingleOrDefault gives null once the wolf is gone and throws if the game ever holds two.
        /// </summary>
        private static Wolf Wolf => Room.Instance.Game.Creatures.OfType<Wolf>().SingleOrDefault();

        /// <summary>
        /// Level 1 puts the chest first among the buildings, as the creation test asserts; the cast
        /// throws otherwise.
        /// </summary>
        private static Chest Chest => (Chest)Room.Instance.Game.Buildings[0];

        [Fact]
        public void FirstStartRegistersOnceAndRequestsCarryTheToken()
        {
            // Read before quitting, so the final assertion shows that the restarted Menu kept the
            // stored token and did not register the device again.
            string device = PlayerPrefs.GetString("DeviceToken");
            Host.Quit();
            Host.Start("Menu");
            // The server answers a registered device only.
            Create();
            Assert.Equal(device, PlayerPrefs.GetString("DeviceToken"));
        }

        [Fact]
        public void TokenFieldKeepsDigitsOnly()
        {
            // Type sets the field once per character, so the letter reaches onValueChanged on its
            // own, as a keystroke would.
            Type("12a3");
            Assert.Equal("123", Object.FindFirstObjectByType<TMPro.TMP_InputField>().text);
        }

        [Fact]
        public void CreateRoomSpawnsThePlayerAndLevel1FromItsPrefabs()
        {
            Create();
            Assert.Matches(@"^Token : \d+$", Text("Token"));
            Assert.Equal("Vie : 100", Text("Life"));
            // The player spawns at (-20, 12); every distance in the movement tests below counts
            // from this point.
            Assert.Equal((-20f, 12f), (Me.X, Me.Y));
            Game game = Room.Instance.Game;
            Assert.IsType<Sword>(game.PositionedItems.Single().Item);
            Assert.IsType<Sword>(Assert.IsType<Chest>(game.Buildings[0]).Items.Single());
            Assert.IsType<House>(game.Buildings[1]);
            Assert.IsType<Campfire>(game.Buildings[2]);
            Assert.IsType<Wolf>(game.Creatures.Single());
            // From index 4 on, the names are the prefab clones in spawn order; the chest's sword
            // lives only in its Items and has no object of its own.
            Assert.Equal(new[] { "Chaperon(Clone)", "Sword(Clone)", "Chest(Clone)", "House(Clone)", "Campfire(Clone)", "Wolf(Clone)" }, Names[4..]);
        }

        [Fact]
        public void JoinBringsThePlayerInAndAnUnknownTokenBackToMenu()
        {
            // The room is created straight through the API with a throwaway Other's device; only
            // that Device is used, not its participation.
            int token = (int)Post("/api/rooms", new JObject { ["data"] = JObject.FromObject(new Level1()) }, new Other(0).Device)["token"];
            var other = new Other(token, new Person(-10, 0, 100, new Sword()));

            // The unknown token 99 must send the game back to the Menu before the real token is
            // typed.
            Type("99");
            Click("Join");
            Frames(1);
            Until(() => GameObject.Find("Menu") != null);
            Type(token.ToString());
            Click("Join");
            Loaded();

            // Two participations, this player and the other; the other's sword selects the
            // sword-holding prefab.
            Assert.Equal(token, Token);
            Assert.Equal(2, Room.Instance.participations.Count);
            Assert.Equal("Chaperon-sword(Clone)", other.InGame.Person.GameObject.name);
            Assert.Contains("Wolf(Clone)", Names);
        }

        [Fact]
        public void OtherPlayersArriveMovePickUpAndLeave()
        {
            Create();
            var other = new Other(Token, new Person(-10, 0, 100, null));
            Until(() => other.InGame != null);
            Assert.Equal("Chaperon(Clone)", other.InGame.Person.GameObject.name);

            // The update moves the other one unit right and one up and hands it a sword, which
            // must swap its figure to the sword prefab.
            other.Send("event-participation", new Person(-9, 1, 100, new Sword()));
            Until(() => other.InGame.Person.X == -9);
            Assert.Equal("Chaperon-sword(Clone)", other.InGame.Person.GameObject.name);
            Assert.Equal(new Vector3(-9, 1), other.InGame.Person.GameObject.transform.position);

            // A room message with no positioned items must remove the loose sword's object
            // locally.
            JObject game = JObject.FromObject(Room.Instance.Game);
            game["PositionedItems"] = new JArray();
            other.SendRoom(game);
            Until(() => !Names.Contains("Sword(Clone)"));

            // Two departures in the same frame each remove their own player.
            var third = new Other(Token);
            Until(() => third.InGame != null);
            other.Send("event-disconnect");
            third.Send("event-disconnect");
            // Both arrive before the next frame runs.
            Thread.Sleep(200);
            // Three participations must drop to exactly one, so neither departure may remove the
            // wrong player or leave one behind.
            Until(() => Room.Instance.participations.Count == 1);
            Assert.DoesNotContain("Chaperon-sword(Clone)", Names);
        }

        [Fact]
        public void MoveAtThreeUnitsASecondAndTheLastPositionArrives()
        {
            Create();
            // Sixty frames of 1/60 s with either left key make one second at three units a second:
            // x goes from -20 to -23.
            Frames(30, KeyCode.A);
            Frames(30, KeyCode.LeftArrow);
            Assert.Equal(-23, Me.X, 3);
            Assert.Equal(-23, Me.GameObject.transform.position.x, 3);
            Settle();

            // A fresh participant receives the room as the server holds it, which shows the last
            // position was sent after movement stopped.
            JToken seen = new Other(Token).Joined["room"]["goodParticipations"].Single(p => (int)p["id"] == Mine.Id);
            Assert.Equal(-23, (float)seen["data"]["Person"]["X"], 3);
        }

        [Fact]
        public void PickUpEquipsTheSwordAndDropsTheHeldItem()
        {
            Create();
            // 20 frames down is one unit, to y 11; 21 frames left is 1.05 units, to x -21.05,
            // where the chest's sword fills the empty hand.
            Frames(20, KeyCode.S);
            Frames(21, KeyCode.A);
            Assert.IsType<Sword>(Me.RightHandItem);
            Settle();

            // Held: the chest's sword. Up and right onto the loose one at (-18, 12).
            Frames(20, KeyCode.W);
            // 42 frames is 2.1 units, taking x from -21.05 to -18.95.
            Frames(42, KeyCode.D);
            Settle();
            Assert.IsType<Sword>(Me.RightHandItem);
            Assert.Equal("Chaperon-sword(Clone)", Me.GameObject.name);
            PositionedItem dropped = Room.Instance.Game.PositionedItems.Single();
            // Picking up with a full hand drops the held sword two units right of the player, both
            // in the game data and as an object.
            Assert.Equal((Me.X + 2, Me.Y), (dropped.X, dropped.Y));
            Assert.Equal(new Vector3(Me.X + 2, Me.Y), Host.Objects.Single(o => o.name == "Sword(Clone)").transform.position);
        }

        [Fact]
        public void ChestHandsOverItsSwordOnceToAnEmptyHandThenDoesNothing()
        {
            Create();
            // The loose sword first: a full hand leaves the chest's sword in it.
            Frames(21, KeyCode.D);
            Frames(20, KeyCode.S);
            Frames(62, KeyCode.A);
            Assert.Single(Chest.Items);

            // P throws the held sword away, and the next frame's step lets the now empty hand take
            // the chest's sword.
            Press(KeyCode.P);
            Frames(1, KeyCode.A);
            Assert.IsType<Sword>(Me.RightHandItem);
            Assert.Empty(Chest.Items);
            Assert.Equal("Chaperon-sword(Clone)", Me.GameObject.name);
            Settle();

            // Throwing again and stepping beside the emptied chest must leave the hand empty.
            Press(KeyCode.P);
            Frames(1, KeyCode.A);
            Assert.Null(Me.RightHandItem);
        }

        [Fact]
        public void ThrowDropsTheItemTwoUnitsRightAtOnce()
        {
            Create();
            Frames(21, KeyCode.D);
            Press(KeyCode.P);
            Assert.Null(Me.RightHandItem);
            Assert.Equal("Chaperon(Clone)", Me.GameObject.name);
            GameObject sword = Host.Objects.Single(o => o.name == "Sword(Clone)");
            Assert.Equal(new Vector3(Me.X + 2, Me.Y), sword.transform.position);
        }

        [Fact]
        public void CampfireHealsUpToAHundredEvenWhenTheWolfsPlayerHasLeft()
        {
            Create();
            var other = new Other(Token, new Person(-19, 5, 100, null));
            Until(() => other.InGame != null);
            JObject game = JObject.FromObject(Room.Instance.Game);
            // The wolf is made to follow the other player, who then leaves, so healing is checked
            // while the wolf follows a participation that no longer exists.
            game["Creatures"][0]["FollowParticipation"] = other.Id;
            other.SendRoom(game);
            Until(() => Wolf.FollowParticipation == other.Id);
            other.Send("event-disconnect");
            Until(() => other.InGame == null);

            // Down 2.5 units, to y 9.5; the healing below is measured from there.
            Frames(50, KeyCode.S);
            Me.Life = 50;
            // 100 frames heal exactly one point, 0.01 a frame. From 99.995, two frames would give
            // 100.015, so the exact 100 shows the cap.
            Frames(100);
            Assert.Equal(51, Me.Life, 6);
            Me.Life = 99.995;
            Frames(2);
            Assert.Equal(100, Me.Life);
        }

        [Fact]
        public void WolfFightsFollowsBitesAndKills()
        {
            Create();
            // 140 frames down is seven units, to y 5; the step right and the idle frame after it
            // start the fight.
            Frames(140, KeyCode.S);
            Frames(1, KeyCode.D);
            Frames(1);
            Assert.True(Wolf.IsFighting);
            Assert.Contains("Wolf-fight(Clone)", Names);
            Settle();
            double life = Me.Life;
            // Ten frames up move 0.5 units; one bite costs one life, and the wolf, now above y
            // 5.1, has followed.
            Frames(10, KeyCode.W);
            Assert.Equal(life - 1, Me.Life, 6);
            Assert.True(Wolf.Y > 5.1 && Wolf.IsNearby(Me.X, Me.Y));

            // A one-point bite outlasts 0.15 life, so the player respawns at the start with full
            // life and no item, and the wolf stops fighting and following (-1).
            Me.Life = 0.15;
            Frames(2);
            Assert.Equal((-20f, 12f, 100d, null), (Me.X, Me.Y, Me.Life, Me.RightHandItem));
            Assert.Equal((false, -1), (Wolf.IsFighting, Wolf.FollowParticipation));
        }

        [Fact]
        public void StrikeHitsTwentyWithTheItemOneBareAndKillsTheWolf()
        {
            Create();
            // The player takes the loose sword first, then walks seven units down to the wolf.
            Frames(21, KeyCode.D);
            Frames(140, KeyCode.S);
            Settle();
            // A strike with the sword deals 20 and uses the sword up; the bare strike that follows
            // deals 1.
            Press(KeyCode.F);
            Assert.Equal((80d, null), (Wolf.Life, Me.RightHandItem));
            Assert.Equal("Chaperon(Clone)", Me.GameObject.name);
            Press(KeyCode.F);
            Assert.Equal(79, Wolf.Life);

            Wolf.Life = 1;
            Press(KeyCode.F);
            // The killing strike removes the wolf from the game and the scene, and after Settle
            // from the room the server hands to newcomers.
            Assert.Empty(Room.Instance.Game.Creatures);
            Assert.DoesNotContain(Names, n => n.StartsWith("Wolf"));
            Settle();
            Assert.Empty(new Other(Token).Joined["room"]["data"]["Creatures"]);
        }

        [Fact]
        public void QuitSendsDisconnect()
        {
            Create();
            // Both values are read from the running game, so they are taken before Quit ends it.
            int token = Token, mine = Mine.Id;
            Host.Quit();
            Assert.DoesNotContain(new Other(token).Joined["room"]["goodParticipations"], p => (int)p["id"] == mine);
        }
    }
}
