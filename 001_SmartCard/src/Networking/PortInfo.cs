/*
 * Data contract carrying a single port number, serialized under "port".
 */
using System.Runtime.Serialization;

namespace Networking
{
    [DataContract()]
    public class PortInfo : BaseContracts.RootRecord

    {
        [DataMember(Name = "port")]
        public int Port { get; set; }
    }
}
