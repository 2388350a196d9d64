/*
 * Serializable game state sent as room data: level, name and the lists of items, buildings and
 * creatures, which Level1 or JSON deserialization fills.
 */
using System.Collections.Generic;
using App.Buildings;
using App.Creatures;
using App.Items;

namespace App.Games
{
    public class Game
    {
        public int Level { get; set; }
        public string Name { get; set; }
        public List<PositionedItem> PositionedItems { get; set; }
        public List<Building> Buildings { get; set; }
        public List<Creature> Creatures { get; set; }
        
        public Game(int level, string name)
        {
            Level = level;
            Name = name;
        }
    }
}
