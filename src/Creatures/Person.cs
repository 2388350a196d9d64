/*
 * The player character, whose prefab depends on whether RightHandItem is held. Each change to the
 * hand or to life updates the Person and calls PushPersonToData, so Participation.Data holds the
 * new copy before SendParticipationData. It also replaces the GameObject and calls
 * FixCameraOnParticipation, so the camera and PlayerMovement move onto the new object.
 */
using App.Global;
using App.Items;
using App.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace App.Creatures
{
    public class Person : Creature
    {
        [JsonConverter(typeof(ItemConverter))]
        public Item RightHandItem { get; set; }
        
        public Person(float x, float y, double life, Item rightHandItem) : base(x, y, life, "Chaperon", TriggerType.Permanently)
        {
            RightHandItem = rightHandItem;
        }

        public override void Interact(Participation participation)
        {
        }
        
        public override string ToString()
        {
            return $"x: {X}, y: {Y}, life: {Life}, RightHandItem: {RightHandItem}, type: {Type}";
        }
        
        public override string GetAssociatePrefab()
        {
            // Any held item gives "Chaperon-sword", whatever its type.
            return RightHandItem != null ? "Chaperon-sword" : "Chaperon";
        }
        
        public void ThrowRightHandItem()
        {
            if (RightHandItem != null)
            {
                Item item = RightHandItem;
                RightHandItem = null;
                Room.Instance.GetMyParticipation().PushPersonToData();
                
                PrefabLoader.DestroyObject(GameObject);
                GameObject = PrefabLoader.Clone(GetAssociatePrefab(), X, Y);
                Room.Instance.FixCameraOnParticipation(Room.Instance.GetMyParticipation());
                
                // Dropped 2 units to the right, outside the pickup range of 1, so the player does
                // not pick it up again at once.
                var pItem = new PositionedItem(X + 2, Y, PrefabLoader.Clone(item.Type, X + 2, Y), item);
                Room.Instance.Game.PositionedItems.Add(pItem);

                Room.Instance.SendParticipationData(false);
                Room.Instance.SendRoomData(false);
            }
        }

        public override void Hit(Creature victim)
        {
            if (RightHandItem != null)
            {
                // Use reports whether the item survives. A Sword keeps Item.Use, which returns
                // false, so one hit with it deals 20 and then empties the hand.
                bool isReusable = RightHandItem.Use();
                Debug.Log("Je tape, force : 20");
                victim.TakeDamage(20);
                
                if (!isReusable)
                {
                    Debug.Log("No reusable");
                    RightHandItem = null;
                    Room.Instance.GetMyParticipation().PushPersonToData();
                    SwitchToBasicPrefab();
                    Room.Instance.SendParticipationData(false);
                }
                else
                {
                    Debug.Log("Reusable");
                }
            }
            else
            {
                Debug.Log("Je tape, force : 1");
                // Bare hands deal 1; for example, a wolf at 100 drops to 99.
                victim.TakeDamage(1);
            }
        }

        /// <summary>
        /// Death respawns the player at (-20, 12) with full life and no item, the point
        /// ConnectToRoom also spawns at. It returns false so that Wolf.Hit resets the wolf.
        /// </summary>
        public override bool TakeDamage(double damage)
        {
            Life -= damage;
            
            if (Life <= 0)
            {
                X = -20;
                Y = 12;
                Life = 100;
                RightHandItem = null;
                Room.Instance.GetMyParticipation().PushPersonToData();
                Room.Instance.SendParticipationData(false);
                
                PrefabLoader.DestroyObject(GameObject);
                GameObject = PrefabLoader.Clone(GetAssociatePrefab(), X, Y);
                Room.Instance.FixCameraOnParticipation(Room.Instance.GetMyParticipation());

                return false;
            }

            return true;
        }

        /// <summary>
        /// Used after the hand changes, since the prefab name depends on RightHandItem.
        /// </summary>
        public GameObject SwitchToBasicPrefab()
        {
            PrefabLoader.DestroyObject(GameObject);
            GameObject = PrefabLoader.Clone(GetAssociatePrefab(), X, Y);
            Room.Instance.FixCameraOnParticipation(Room.Instance.GetMyParticipation());
            return GameObject;
        }
    }
}
