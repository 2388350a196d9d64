/*
 * A chest holding a list of items; interacting hands the first item to a nearby person with an
 * empty right hand and refreshes their visuals and shared data.
 */
using System.Collections.Generic;
using App.Global;
using App.Items;
using App.Utils;
using JetBrains.Annotations;

namespace App.Buildings
{
    public class Chest : Building
    {
        public List<Item> Items { get; set; }
        
        public Chest(float x, float y, List<Item> items) : base(x, y, default, "Chest", TriggerType.OnApproach)
        {
            this.Items = items;
        }
        
        public override void Interact(Participation participation)
        {
            TakeFirstItem(participation);
        }
        
        /// <summary>
        /// An empty chest, or a player whose hand is full, does nothing and sends no updates.
        /// </summary>
        public void TakeFirstItem(Participation participation)
        {
            // Items must not be null; the Count check only covers an empty list.
            if (Items.Count > 0 && participation.Person.RightHandItem == null)
            {
                var item = this.Items[0];
                this.Items.RemoveAt(0);
                participation.Person.RightHandItem = item;
                participation.PushPersonToData();
                // The person's object is destroyed and recloned from its prefab at the same
                // position after the item change, so the camera must then be re-fixed on the new
                // object.
                PrefabLoader.DestroyObject(participation.Person.GameObject);
                participation.Person.GameObject = PrefabLoader.Clone(participation.Person.GetAssociatePrefab(), participation.Person.X,
                    participation.Person.Y);
                Room.Instance.FixCameraOnParticipation(participation);
                
                Room.Instance.SendRoomData(false);
                Room.Instance.SendParticipationData(false);
            }
        }
    }
}
