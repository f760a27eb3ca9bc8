/*
 * Data contract that adds an integer port, serialized as "port", to the version string it inherits
 * from VersionRecord.
 */
using System.Runtime.Serialization;
using VersionContracts;

namespace PortContracts
{
    [DataContract]
    public class NetworkPortRecord : VersionRecord
    {
        private int port;

        [DataMember(Name = "port")]
        public int Port
        {
            get
            {
                return port;
            }

            set
            {
                port = value;
            }
        }
    }
}
