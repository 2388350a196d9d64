/*
 * Base for placed world objects: holds a position, a type string that doubles as the prefab name,
 * and a trigger type. CheckAndInteract runs the overridable Interact only when the participant's
 * person is within distance 1.
 */
using App.Global;
using App.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace App.Buildings
{
    public class Building : IPositioned
    {
        public float X { get; set; }
        public float Y { get; set; }

        /// <summary>
        /// Newtonsoft skips this when serializing, so saved data holds only position, type and
        /// trigger type.
        /// </summary>
        [JsonIgnore]
        public GameObject GameObject { get; set; }

        public string Type { get; set; }
        public TriggerType TriggerType { get; set; }


        public Building(float x, float y, GameObject gameObject, string type, TriggerType triggerType)
        {
            this.X = x;
            this.Y = y;
            this.GameObject = gameObject;
            this.Type = type;
            this.TriggerType = triggerType;
        }

        public bool IsNearby(float x, float y)
        {
            // Strict less-than: a person at distance exactly 1 is not nearby.
            return Calculation.GetDistance(x, y, X, Y) < 1;
        }
        
        public string GetAssociatePrefab()
        {
            return Type;
        }

        public virtual void Interact(Participation participation)
        {
            
        }

        public void CheckAndInteract(Participation participation)
        {
            if (this.IsNearby(participation.Person.X, participation.Person.Y))
            {
                Interact(participation);
            }
        }
    }
}
