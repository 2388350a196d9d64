/*
 * Item with Type "Sword" and strength 2; it keeps Item.Use, so one hit consumes it.
 */
namespace App.Items
{
    public class Sword : Item
    {
        public Sword() : base("Sword", 2)
        {
        }
    }
}
