/*
 * Local player control, attached by Room.FixCameraOnParticipation to each new GameObject of the
 * local Person. Each frame it reads the movement keys and moves the cached position, then copies
 * it into the Person. It pushes and sends the participation data, moves the transform and checks
 * nearby OnApproach triggers. P throws the held item.
 */
using App.Items;
using App.Utils;
using UnityEngine;
using System.Linq;

namespace App.Global
{
    public class PlayerMovement : MonoBehaviour
    {
        /// <summary>
        /// Cached from the transform in Start. A fresh component comes with each new GameObject, so
        /// a respawn or prefab swap resyncs it.
        /// </summary>
        private Vector2 _position;
        public float moveSpeed = 3f;
        public Room room;

        public void SetRoom(Room val)
        {
            room = val;
        }

        private void Start()
        {
            _position = transform.position;
        }

        private void Update()
        {
            if (room == null) return;
            
            Participation myParticipation = room.GetMyParticipation();
            bool isMoving = false;
            Vector2 direction = Vector2.zero;
            
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            {
                direction.y = 1f;
                isMoving = true;
            }

            // Later checks win on opposite keys: S overrides W, and D overrides A.
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            {
                direction.y = -1f;
                isMoving = true;
            }

            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            {
                direction.x = -1f;
                isMoving = true;
            }

            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            {
                direction.x = 1f;
                isMoving = true;
            }
            
            if (Input.GetKeyDown(KeyCode.P))
            {
               myParticipation.Person.ThrowRightHandItem();
            }
            

            if (isMoving)
            {
                // Diagonals are not normalized: at moveSpeed 3 and deltaTime 0.02, each pressed
                // axis moves 0.06, so a diagonal step is about 1.41 times longer.
                _position += direction * (moveSpeed * Time.deltaTime);
                myParticipation.Person.X = _position.x;
                myParticipation.Person.Y = _position.y;
                myParticipation.PushPersonToData();

                room.SendParticipationData(true);
                transform.position = new Vector3(_position.x, _position.y);
                
                CheckActionsNearby();
            }
        }

        public void CheckActionsNearby()
        {
            Participation participation = room.GetMyParticipation();
            
            // Copies are iterated because PositionedItem.Interact removes and adds entries in
            // PositionedItems during the loop.
            foreach (PositionedItem pItem in room.Game.PositionedItems.ToList())
            {
                if (pItem.TriggerType == TriggerType.OnApproach)
                {
                    pItem.CheckAndInteract(participation);
                }
            }
            
            foreach (Buildings.Building building in room.Game.Buildings.ToList())
            {
                if (building.TriggerType == TriggerType.OnApproach)
                {
                    building.CheckAndInteract(participation);
                }
            }
            
            // Room.Update also calls CheckAndInteract on every creature each frame, whatever its
            // TriggerType.
            foreach (Creatures.Creature creature in room.Game.Creatures.ToList())
            {
                if (creature.TriggerType == TriggerType.OnApproach)
                {
                    creature.CheckAndInteract(participation);
                }
            }
        }
    }
}
