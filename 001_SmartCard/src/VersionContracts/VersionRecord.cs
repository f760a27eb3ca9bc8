/*
 * Data contract holding a version string, serialized as "version", on top of the empty RootRecord
 * base; NetworkPortRecord extends it.
 */
using System.Runtime.Serialization;

namespace VersionContracts
{
    [DataContract]
    public class VersionRecord : BaseContracts.RootRecord
    {
        private string version;

        [DataMember(Name = "version")]
        public string Version
        {
            get
            {
                return version;
            }

            set
            {
                version = value;
            }
        }
    }
}
