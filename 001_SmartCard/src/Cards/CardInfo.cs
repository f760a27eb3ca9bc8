/*
 * Data contract carrying a card's status code and name, serialized under the keys "cardstatus" and
 * "name".
 */
using System.Runtime.Serialization;

namespace Cards
{
    [DataContract()]
    public class CardInfo

    {
        [DataMember(Name = "cardstatus")]
        public int CardStatus { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
