/*
 * Maps the "Type" name Wolf to Wolf and Chaperon to Person for TypeConverter. Any other name
 * throws JsonSerializationException.
 */
using System;
using App.Utils;
using Newtonsoft.Json;

namespace App.Creatures
{
    public class CreatureConverter : TypeConverter<Creature>
    {
        protected override Type ConcreteType(string type) => type switch
        {
            "Wolf" => typeof(Wolf),
            "Chaperon" => typeof(Person),
            _ => throw new JsonSerializationException($"Type de Creature inconnu : {type}")
        };
    }
}
