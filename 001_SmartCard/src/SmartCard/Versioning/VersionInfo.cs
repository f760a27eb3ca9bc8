/*
 * A serializable record holding a version string under the data member name version, with no other
 * state of its own.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using EmptyContracts;

namespace Smartcard.Versioning
{
    [DataContract]
    public class VersionInfo : EmptyRecord
    {
        [DataMember(Name = "version")]
        public string Version { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
