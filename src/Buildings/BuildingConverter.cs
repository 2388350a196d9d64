/*
 * Maps the "Type" names Chest, House and Campfire to their Building classes for TypeConverter. Any
 * other name throws JsonSerializationException.
 */
using System;
using App.Utils;
using Newtonsoft.Json;

namespace App.Buildings
{
    public class BuildingConverter : TypeConverter<Building>
    {
        protected override Type ConcreteType(string type) => type switch
        {
            "Chest" => typeof(Chest),
            "House" => typeof(House),
            "Campfire" => typeof(Campfire),
            _ => throw new JsonSerializationException($"Type de Building inconnu : {type}")
        };
    }
}
