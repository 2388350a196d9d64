/*
 * An Animal that starts idle and attacks whoever comes within range. Room.Update calls
 * CheckAndInteract each frame, so a nearby player makes the wolf follow them, switch to the
 * "Wolf-fight" prefab and deal 0.1 damage per frame. The fight ends when that player dies and
 * respawns. The wolf removes itself from the game when its own life reaches 0.
 */
using App.Global;
using App.Utils;

namespace App.Creatures
{
    public class Wolf : Animal
    {
        public bool IsFighting { get; set; }
        
        public Wolf(float x, float y, double life) : base(x, y, life, "Wolf", -1, TriggerType.Permanently)
        {
            IsFighting = false;
        }
        
        public override string GetAssociatePrefab()
        {
            return IsFighting == false ? "Wolf" : "Wolf-fight";
        }

        public override void Interact(Participation participation)
        {
            // Only the first player to come near is followed; later players are hit but not
            // chased.
            if (FollowParticipation == -1)
            {
                FollowParticipation = participation.Id;
            }
            
            if (IsFighting == false)
            {
                IsFighting = true;
                PrefabLoader.DestroyObject(GameObject);
                GameObject = PrefabLoader.Clone(GetAssociatePrefab(), X, Y);
                Room.Instance.SendRoomData(false);
            }
            
            Hit(participation.Person);
        }

        public override void Hit(Creature victim)
        {
            // At 0.1 per frame, a player at 100 life lasts about 1000 frames next to the wolf.
            if (victim.TakeDamage(0.1) == false)
            {
                IsFighting = false;
                FollowParticipation = -1;
                PrefabLoader.DestroyObject(GameObject);
                GameObject = PrefabLoader.Clone(GetAssociatePrefab(), X, Y);
                Room.Instance.SendRoomData(false);
            }
        }

        public override bool TakeDamage(double damage)
        {
            Life -= damage;
            
            if (Life <= 0)
            {
                PrefabLoader.DestroyObject(GameObject);
                Room.Instance.Game.Creatures.Remove(this);
                Room.Instance.SendRoomData(false);
                return false;
            }

            return true;
        }
    }
}
