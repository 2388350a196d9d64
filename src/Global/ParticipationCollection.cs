/*
 * Reads the room JSON's "goodParticipations" array into Participation objects for ConnectToRoom.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace App.Global
{
    [System.Serializable]
    public class ParticipationCollection
    {
        [JsonProperty("goodParticipations")]
        public List<Participation> Participations { get; set; }
    }
}
