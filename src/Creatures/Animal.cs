/*
 * Base for creatures that chase a player. FollowParticipation holds the followed participation's
 * Id, with -1 meaning none. Room.Update calls Lives each frame, which steps the animal toward that
 * player's Person and moves its GameObject to match.
 */
using App.Global;
using App.Utils;
using UnityEngine;

namespace App.Creatures
{
    public abstract class Animal : Creature
    {
        public int FollowParticipation { get; set; }
        
        /// <summary>
        /// Passed to Calculation.SmoothMove on every Lives call, and Lives runs once per frame, so
        /// the chase pace also follows the frame rate.
        /// </summary>
        private float _speed = 0.2f;
        
        public Animal(float x, float y, double life, string type, int followParticipation, TriggerType triggerType) : base(x, y, life, type, triggerType)
        {
            FollowParticipation = followParticipation;
        }
        
        public void Lives()
        {
            if (FollowParticipation != -1)
            {
                // A player who has left is no longer found, and the wolf stays where it is.
                Participation participation =
                    Room.Instance.participations.Find(p => p.Id == FollowParticipation);
                if (participation != null)
                {
                    Vector2 currentPosition = new Vector2(X, Y);
                    Vector2 targetPosition = new Vector2(participation.Person.X, participation.Person.Y);

                    Vector2 newPosition = Calculation.SmoothMove(currentPosition, targetPosition, _speed);
                    
                    GameObject.transform.position = newPosition;
                    
                    // X and Y are kept equal to the transform, so IsNearby and the serialized room
                    // data see the new position.
                    X = newPosition.x;
                    Y = newPosition.y;
                }
            }
        }
    }
}
