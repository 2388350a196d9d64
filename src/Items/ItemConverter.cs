/*
 * Maps the "Type" name Sword to Sword and Chest to Potion when TypeConverter reads an Item. Other
 * names throw JsonSerializationException.
 */
using System;
using App.Utils;
using Newtonsoft.Json;

namespace App.Items
{
    public class ItemConverter : TypeConverter<Item>
    {
        protected override Type ConcreteType(string type) => type switch
        {
            "Sword" => typeof(Sword),
            "Chest" => typeof(Potion),
            _ => throw new JsonSerializationException($"Type d'Item inconnu : {type}")
        };
    }
}
