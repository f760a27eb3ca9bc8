/*
 * Empty data contract with no serialized members, which VersionRecord extends.
 */
using System.Runtime.Serialization;

namespace BaseContracts
{
    [DataContract]
    public class RootRecord
    {
    }
}
