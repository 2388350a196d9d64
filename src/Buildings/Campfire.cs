/*
 * A campfire that adds 0.01 to a nearby person's life on each interaction.
 */
using App.Global;
using App.Utils;

namespace App.Buildings
{
    public class Campfire : Building
    {
        public Campfire(float x, float y) : base(x, y, default, "Campfire", TriggerType.OnApproach)
        {
        }

        public override void Interact(Participation participation)
        {
            participation.Person.Life += 0.01;
        }
    }
}
