/*
 * Room controller, kept as a single instance across scene loads. Start either creates a room from
 * Level1 through the API and joins it, or joins the numeric token chosen in the Menu. Joining
 * posts a new Person, loads the room state and participants, and subscribes to PusherService
 * events. Incoming events and UpdateGame only queue their Unity object changes in ActionsQueue.
 * Update drains that queue before the per-frame gameplay of strikes, creature interaction, animal
 * movement and campfires. Local changes go out through SendRoomData and SendParticipationData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.Buildings;
using App.Controller;
using App.Creatures;
using App.Games;
using App.Items;
using App.Services;
using App.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace App.Global
{
    public class Room : MonoBehaviour
    {
        /// <summary>
        /// Deferred work from message handlers and UpdateGame. Update runs every queued action in
        /// order at the start of the next frame, so clones and Destroy calls happen inside Unity's
        /// frame loop.
        /// </summary>
        public Queue<Action> ActionsQueue = new ();
        
        /// <summary>
        /// Set in Awake; Person, Wolf, Animal and PositionedItem reach the room through it.
        /// </summary>
        public static Room Instance { get; set; }
        public List<Participation> participations;
        
        public CinemachineCamera cinemachineCamera;
        private PusherService _pusherService;

        public int id;
        public int myParticipationId;
        /// <summary>
        /// Current game state; on the joining path it stays null until the UpdateGame action queued
        /// by ConnectToRoom runs.
        /// </summary>
        public Game Game;
        
        /// <summary>
        /// Holds back the gameplay part of Update until participations and the local id are filled.
        /// </summary>
        public bool isLoaded;
        
        private void Awake()
        {
            // A second Room, such as one brought by a reloaded Play scene, destroys itself and the
            // existing instance stays.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        
        private async void Start()
        {
            isLoaded = false;
            
            string token = PlayerPrefs.GetString("RoomToken");
            // Removed once read, so the value serves only this start.
            PlayerPrefs.DeleteKey("RoomToken");
            
            // Prefabs are loaded before any Clone call on the connect path.
            PrefabLoader.LoadAllPrefabs();
            
            if (token != "")
            {
                // The Menu keeps the token to digits; a non-numeric token would make Int32.Parse
                // throw.
                await ConnectToRoom(Int32.Parse(token));
                return;
            }
            
            // Only the creator builds Level1 locally; joiners get the game from the server's room
            // data.
            Game = new Level1();
            
            int roomToken = await CreateRoom();
            await ConnectToRoom(roomToken);
        }
        
        private async Task<int> CreateRoom()
        {
            JObject dataToSend = new JObject
            {
                ["data"] = JObject.FromObject(Game)
            };
            Debug.Log($"Création de la Room : {dataToSend}");
                
            (bool, JObject) value = await Request.Post(dataToSend, "/api/rooms");

            if (value.Item1)
            {
                // This is the number shown on the Token label and typed into the Menu to join.
                return value.Item2["token"].ToObject<int>();
            }
            
            throw new Exception("Erreur lors de la création de la Room.");
        }

        private async Task ConnectToRoom(int token)
        {
            // New joiners start at (-20, 12) with 100 life and an empty hand, the same point
            // Person.TakeDamage respawns to.
            var person = new Person(-20, 12, 100, null);
            var jsonPerson = JsonConvert.SerializeObject(person, Formatting.Indented);
            var jsonPersonObject = JObject.Parse(jsonPerson);
            
            JObject dataToSend = new JObject
            {
                ["roomToken"] = token,
                [ "data" ] = new JObject
                {
                    [ "Finished" ] = false,
                    [ "Person" ] = jsonPersonObject
                }
            };
            
            (bool, JObject) value = await Request.Post(dataToSend, "/api/participations");

            if (value.Item1)
            {
                id = value.Item2["room"]["id"].ToObject<int>();
                myParticipationId = value.Item2["id"].ToObject<int>();
                // Queued, not applied here: Game changes on the next Update, which drains the
                // queue before reading Game.
                UpdateGame(value.Item2["room"]["data"].ToObject<JObject>());
                
                string jsonResponse = value.Item2["room"].ToString();
                ParticipationCollection responseParticipation = JsonConvert.DeserializeObject<ParticipationCollection>(jsonResponse);
                
                participations = new List<Participation>();
                foreach (Participation participation in responseParticipation.Participations)
                {
                    // Each participant, the local one included, gets a GameObject cloned from its
                    // prefab at its stored position.
                    participation.Person.GameObject = PrefabLoader.Clone(participation.Person.GetAssociatePrefab(), participation.Person.X, participation.Person.Y);
                    
                    if (participation.Id == myParticipationId)
                    {
                        // This also attaches PlayerMovement, so only the local participant is
                        // steerable.
                        FixCameraOnParticipation(participation);
                    }
                    
                    participations.Add(participation);
                }
                
                await SubscribePusherEvents();
                
                GameObject.Find("Token").GetComponent<TMPro.TMP_Text>().text = $"Token : {token}";
                // Set last, after the queued game update and the subscriptions, so Update's
                // gameplay block sees complete state.
                isLoaded = true;
                
                return;
            }
                
            // The kept Room goes with the failed connect, so that the next Play scene's Room starts.
            Destroy(gameObject);
            SceneManager.LoadScene("Menu");
        }

        private async Task SubscribePusherEvents()
        {
            // There is one channel per room id, so events from other rooms are not received.
            _pusherService = new PusherService($"channel-room-{id}");
            await _pusherService.Initialize();

            _pusherService.BindEvent("event-room", ReceivePusherMessageRoom);
            _pusherService.BindEvent("event-newParticipation", ReceivePusherMessageNewParticipation);
            _pusherService.BindEvent("event-participation", ReceivePusherMessageParticipation);
            _pusherService.BindEvent("event-disconnect", ReceivePusherMessageDisconnect);
        }

        public int GetIndexOfPlayer(int playerId)
        {
            // Linear search by Id that throws when none matches; for example, Ids [4, 7, 9] give
            // index 1 for 7.
            int index = 0;
            foreach (Participation participation in participations)
            {
                if (participation.Id == playerId)
                {
                    return index;
                }

                index++;
            }

            throw new Exception($"Aucun Participation de possède l'Id {playerId}");
        }

        public void SendPusherMessage(JObject message, bool isRestricted)
        {
            _pusherService.SendMessage(message, isRestricted);
        }

        private void ReceivePusherMessageRoom(JObject message)
        {
            UpdateGame(message);
        }

        private void ReceivePusherMessageNewParticipation(JObject message)
        {
            Debug.Log($"Nouvelle Participation: {message}");
            // Parsed at once, but its GameObject is created and the list changed only inside the
            // queued action.
            Participation participation = message.ToObject<Participation>();
            
            ActionsQueue.Enqueue(() => {
                participation.Person.GameObject = PrefabLoader.Clone(participation.Person.GetAssociatePrefab(), participation.Person.X, participation.Person.Y);
            
                participations.Add(participation);
            });
        }

        private void ReceivePusherMessageParticipation(JObject message)
        {
            Participation participation = message.ToObject<Participation>();
                
            // Updates about the local participant are skipped, so this handler does not overwrite
            // local state.
            if (participation.Id != myParticipationId)
            {
                ActionsQueue.Enqueue(() => {
                    int index = GetIndexOfPlayer(participation.Id);
                    Destroy(participations[index].Person.GameObject);
                    
                    // The whole record is replaced and its object rebuilt, so a changed hand item
                    // also changes the prefab.
                    participation.Person.GameObject = PrefabLoader.Clone(participation.Person.GetAssociatePrefab(), participation.Person.X, participation.Person.Y);
                    participations[index] = participation;
                });
            }
        }

        private void ReceivePusherMessageDisconnect(JObject message)
        {
            int playerId = message["id"].ToObject<int>();
            
            // The index is looked up when the action runs, after the queued changes before it.
            ActionsQueue.Enqueue(() => {
                int index = GetIndexOfPlayer(playerId);
                Destroy(participations[index].Person.GameObject);
                participations.RemoveAt(index);
            });
            
        }

        public Participation GetMyParticipation()
        {
            // Throws while the local participation is not in the list.
            return participations[GetIndexOfPlayer(myParticipationId)];
        }
        
        private async void OnApplicationQuit()
        {
            if (PlayerPrefs.GetString("Mode") == "prod")
            {
                // Only in "prod" mode is the server told about the disconnect.
                await Request.Post(new JObject
                {
                    ["event"] = "event-disconnect",
                    ["participation"] = $"api/participations/{myParticipationId}"
                }, "/api/messages");
            }
            
            // A connect that failed or has not finished has no Pusher service yet.
            if (_pusherService != null)
            {
                await _pusherService.Disconnect();
            }
        }
        
        public void UpdateGame(JObject data)
        {
            JsonSerializerSettings settings = new ()
            {
                Converters = new List<JsonConverter>
                {
                    new ItemConverter(),
                    new BuildingConverter(),
                    new CreatureConverter()
                }
            };
            // ItemConverter and CreatureConverter are needed because Item and Creature are
            // abstract and cannot be constructed directly.
            Game newGame = JsonConvert.DeserializeObject<Game>(data.ToString(), settings);
            
            // Old objects are destroyed and new ones cloned at their stored positions through
            // GetAssociatePrefab, so a fighting Wolf, for example, appears as "Wolf-fight".
            ActionsQueue.Enqueue(() => {
                if (Game != null)
                {
                    foreach (PositionedItem pItem in Game.PositionedItems)
                    {
                        Destroy(pItem.GameObject);
                    }
                    foreach (Building building in Game.Buildings)
                    {
                        Destroy(building.GameObject);
                    }
                    foreach (Creature creature in Game.Creatures)
                    {
                        Destroy(creature.GameObject);
                    }
                }

                foreach (PositionedItem pItem in newGame!.PositionedItems)
                {
                    pItem.GameObject = PrefabLoader.Clone(pItem.GetAssociatePrefab(), pItem.X, pItem.Y);
                }
                foreach (Building building in newGame.Buildings)
                {
                    building.GameObject = PrefabLoader.Clone(building.GetAssociatePrefab(), building.X, building.Y);
                }
                foreach (Creature creature in newGame.Creatures)
                {
                    creature.GameObject = PrefabLoader.Clone(creature.GetAssociatePrefab(), creature.X, creature.Y);
                }
                
                // Game is swapped only after every new entry has its GameObject.
                Game = newGame;
            });
        }
        
        public void FixCameraOnParticipation(Participation participation)
        {
            // It is called after each fresh clone, so each local GameObject gets one
            // PlayerMovement.
            participation.Person.GameObject.AddComponent<PlayerMovement>().SetRoom(this);

            cinemachineCamera = FindFirstObjectByType<CinemachineCamera>();
            cinemachineCamera.LookAt = participation.Person.GameObject.transform;
            cinemachineCamera.Follow = participation.Person.GameObject.transform;
        }

        public void SendRoomData(bool isRestricted)
        {
            // The message carries the whole Game, which receivers rebuild through UpdateGame.
            JObject msg = new JObject
            {
                ["event"] = "event-room",
                ["room"] = $"api/rooms/{id}",
                ["data"] = JObject.FromObject(Game)
            };
            
            SendPusherMessage(msg, isRestricted);
            Debug.Log($"Nouvelle valeur de Room envoyée: {msg}");
        }

        public void SendParticipationData(bool isRestricted)
        {
            // Data is sent as it stands; callers run PushPersonToData first so that it reflects
            // the Person.
            JObject msg = new JObject
            {
                ["event"] = "event-participation",
                ["participation"] = $"api/participations/{myParticipationId}",
                ["data"] = GetMyParticipation().Data
            };
            
            SendPusherMessage(msg, isRestricted);
        }
        
        private void Update()
        {
            // Draining first puts state queued by events and UpdateGame in place before the
            // gameplay below reads Game.
            while (ActionsQueue.Count > 0)
            {
                ActionsQueue.Dequeue()();
            }
            
            // Limits an F press to one check per frame, made against the first creature in the
            // list.
            bool hasStruck = false;
            
            if (isLoaded)
            {
                // Life is rounded up for display, so 99.9 after one wolf bite still shows 100.
                GameObject.Find("Life").GetComponent<TMPro.TMP_Text>().text = $"Vie : {Math.Ceiling(GetMyParticipation().Person.Life)}";
             
                Participation participation = GetMyParticipation();
            
                // A copy is iterated because Wolf.TakeDamage removes a dead wolf from
                // Game.Creatures.
                foreach (Creature creature in Game.Creatures.ToList())
                {
                    if (Input.GetKeyDown(KeyCode.F) && !hasStruck)
                    {
                        hasStruck = true;
                        if (creature.IsNearby(participation.Person.X, participation.Person.Y))
                        {
                            participation.Person.Hit(creature);
                        }
                    }
                    
                    // Every creature gets CheckAndInteract each frame, whatever its TriggerType;
                    // this keeps the wolf biting.
                    creature.CheckAndInteract(GetMyParticipation());

                    if (creature is Animal animalCreature)
                    {
                        animalCreature.Lives();
                    }
                }

                foreach (Building building in Game.Buildings.ToList())
                {
                    // Campfires are checked every frame; other buildings are checked only when
                    // PlayerMovement sees a move.
                    if (building is Campfire)
                    {
                        building.CheckAndInteract(participation);
                    }
                }
            }
        }
    }
}
