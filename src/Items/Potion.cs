/*
 * Item with Type "Chest", the prefab name it is cloned under, and strength 1.
 */
namespace App.Items
{
    public class Potion : Item
    {
        public Potion() : base("Chest", 1)
        {
        }
    }
}
