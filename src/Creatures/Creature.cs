/*
 * Shared state for everything alive in a game: position, prefab type, trigger type and a life
 * value held between 0 and 100. CheckAndInteract calls the overridable Interact only when a
 * participant is in range. Person and Wolf override Hit and TakeDamage for combat.
 */
using System;
using App.Global;
using App.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace App.Creatures
{
    public abstract class Creature : IPositioned
    {
        public float X { get; set; }
        public float Y { get; set; }
        
        [JsonIgnore]
        public GameObject GameObject { get; set; }
        public string Type { get; set; }
        public TriggerType TriggerType { get; set; }

        private double _life;

        public double Life
        {
            get => _life;
            // Clamped, so damage stops at 0 and healing at 100; for example, 0.05 minus 0.1 gives
            // 0, and TakeDamage then returns false.
            set => _life = Math.Clamp(value, 0, 100);
        }

        public Creature(float x, float y, double life, string type, TriggerType triggerType)
        {
            X = x;
            Y = y;
            Type = type;
            Life = life;
            TriggerType = triggerType;
        }

        public bool IsNearby(float x, float y)
        {
            // In range means strictly less than 1 unit, as measured by Calculation.GetDistance.
            return Calculation.GetDistance(x, y, X, Y) < 1;
        }

        public virtual string GetAssociatePrefab()
        {
            return Type;
        }

        public virtual void Interact(Participation participation)
        {
        }
        
        public void CheckAndInteract(Participation participation)
        {
            if (IsNearby(participation.Person.X, participation.Person.Y))
            {
                Interact(participation);
            }
        }

        public virtual void Hit(Creature victim)
        {
        }

        public virtual bool TakeDamage(double damage)
        {
            Life -= damage;
            return Life > 0;
        }
    }
}
