/*
 * One player's record in a room: an Id plus a JSON Data object whose "Person" entry mirrors the
 * Person property. Setting Data parses Person and setting Person writes it back. Changes made on
 * the Person object itself reach Data only through PushPersonToData, which must run before
 * Room.SendParticipationData.
 */
using App.Creatures;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace App.Global
{
    [System.Serializable]
    public class Participation
    {
        public int Id { get; set; }
        
        private JObject _data;
        public JObject Data
        {
            get => _data;
            set
            {
                _data = value;
                if (_data.ContainsKey("Person"))
                {
                    Person = _data["Person"].ToObject<Person>();
                }
            }
        }
        
        private Person _person;
        [JsonIgnore]
        public Person Person
        {
            get => _person;
            set
            {
                _person = value;
                _data["Person"] = JObject.FromObject(_person);
            }
        }

        /// <summary>
        /// Data is set before Person because the Person setter writes into _data; data without a
        /// "Person" entry makes this constructor throw.
        /// </summary>
        public Participation(int id, JObject data)
        {
            Id = id;
            Data = data;
            Person = Data["Person"].ToObject<Person>();
        }
        
        public void PushPersonToData()
        {
            _data["Person"] = JObject.FromObject(Person);
        }

        public override string ToString()
        {
            return $"id -> {Id}, GameObject -> {Person.GameObject}, Person -> {Person}, RightHand -> {Person.RightHandItem}";
        }
    }
}
