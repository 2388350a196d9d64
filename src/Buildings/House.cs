/*
 * A house building with the House type and OnApproach trigger, keeping the base no-op interaction.
 */
using App.Global;
using App.Utils;
using UnityEngine;

namespace App.Buildings
{
    public class House : Building
    {

        public House(float x, float y) : base(x, y, default, "House",TriggerType.OnApproach) { }

        public void Interact()
        {
            
        }
        
    }
}
