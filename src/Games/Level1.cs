/*
 * Starting world for level 1: a chest holding a Sword, a house, a campfire, a wolf at (-19, 5)
 * with 100 life and a Sword lying at (-18, 12). The lying sword has no GameObject yet;
 * Room.UpdateGame clones one from the room data.
 */
using System.Collections.Generic;
using App.Buildings;
using App.Creatures;
using App.Items;

namespace App.Games
{
    public class Level1 : Game
    {
        public Level1() : base(1, "Le Petit Chaperon rouge")
        {
            List<Item> items = new()
            {
                new Sword()
            };
            
            Item item = new Sword();
            Chest chest = new Chest(-22, 11, items);
            House house = new House(11, -20);
            Campfire campfire = new Campfire(-19.5f, 9.5f);
            
            Wolf wolf = new Wolf(-19, 5, 100);
            
            PositionedItem pItem = new PositionedItem(-18, 12, null, item);
            PositionedItems = new List<PositionedItem> { pItem };
            Buildings = new List<Building> { chest, house, campfire };
            Creatures = new List<Creature> { wolf };
        }
    }
}
