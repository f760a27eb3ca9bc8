/*
 * Data contract carrying a single version string, serialized under the key "version".
 */
using System;
using System.Runtime.Serialization;

namespace Versioning
{
    [DataContract()]
    public class VersionInfo : EmptyContracts.EmptyRecord

    {
        [DataMember(Name = "version")]
        public string Version { get; set; }
    }
}
