/*
 * Base for holdable items: Type also names the prefab cloned for it, and Use reports whether the
 * item survives a hit, false by default.
 */
namespace App.Items
{
    public abstract class Item
    {
        public string Type { get; set; }
        public int Strength { get; set; }


        protected Item(string type, int strength)
        {
            Type = type;
            Strength = strength;
        }

        public int GetStrength()
        {
            return Strength;
        }

        public virtual bool Use()
        {
            return false;
        }
    }
}
