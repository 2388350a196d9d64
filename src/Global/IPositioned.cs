/*
 * Contract for placed objects with position, scene object, type and trigger type, plus the
 * nearness check and the interaction calls that Building implements.
 */
using App.Utils;
using UnityEngine;

namespace App.Global
{
    public interface IPositioned
    {
        public float X { get; set; }
        public float Y { get; set; }
        public GameObject GameObject { get; set; }
        public string Type { get;  set; }
        public TriggerType TriggerType { get;  set; }
        public bool IsNearby(float x, float y);
        public string GetAssociatePrefab();
        public void Interact(Participation participation);
        public void CheckAndInteract(Participation participation);
    }
}
