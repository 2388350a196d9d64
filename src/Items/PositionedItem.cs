/*
 * An item lying in the world. Its OnApproach trigger makes PlayerMovement call CheckAndInteract
 * when the local player moves within 1 unit. Interact swaps it into the player's hand: a held item
 * is dropped 2 units to the right and the Person's data is pushed. The player's GameObject and
 * camera are rebuilt, this item is destroyed and removed, and room and participation data are both
 * sent.
 */
using App.Creatures;
using App.Global;
using App.Services;
using App.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace App.Items
{
    public class PositionedItem : IPositioned
    {
        public float X { get; set; }
        public float Y { get; set; }

        /// <summary>
        /// Not serialized. Room.UpdateGame sets it; Level1 and a swap drop leave it null until room
        /// data comes through UpdateGame.
        /// </summary>
        [JsonIgnore]
        public GameObject GameObject { get; set; }
        [JsonIgnore]
        public string Type { get; set; }

        public TriggerType TriggerType { get; set; }
        public Item Item { get; set; }

        public PositionedItem(float x, float y, GameObject gameObject, Item item)
        {
            X = x;
            Y = y;
            GameObject = gameObject;
            Item = item;
            TriggerType = TriggerType.OnApproach;
        }
        
        public string GetAssociatePrefab()
        {
            return Item.Type;
        }
        
        public void Interact(Participation participation)
        {
            if (participation.Person.RightHandItem != null)
            {
                Item item = participation.Person.RightHandItem;
                
                // Dropped outside the 1-unit range. The new entry is not checked in the current
                // pass, since CheckActionsNearby loops over a copy.
                PositionedItem pItem = new PositionedItem(participation.Person.X + 2, participation.Person.Y, null, item);
                Room.Instance.Game.PositionedItems.Add(pItem);
            }
            
            participation.Person.RightHandItem = Item;
            participation.PushPersonToData();
            
            PrefabLoader.DestroyObject(participation.Person.GameObject);
            participation.Person.GameObject = PrefabLoader.Clone(participation.Person.GetAssociatePrefab(), participation.Person.X, participation.Person.Y);
            
            Room.Instance.FixCameraOnParticipation(participation);
            PrefabLoader.DestroyObject(GameObject);
            Room.Instance.Game.PositionedItems.Remove(this);
            
            Room.Instance.SendRoomData(false);
            Room.Instance.SendParticipationData(false);
        }

        public bool IsNearby(float x, float y)
        {
            return Calculation.GetDistance(x, y, X, Y) < 1;
        }

        public void CheckAndInteract(Participation participation)
        {
            if (IsNearby(participation.Person.X, participation.Person.Y))
            {
                Interact(participation);
            }
        }
    }
}
