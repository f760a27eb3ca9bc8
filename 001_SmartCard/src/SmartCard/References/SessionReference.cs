/*
 * A serializable record carrying a session reference string under the data member name sessionref.
 * The value is given to the constructor and stays publicly settable afterwards.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using EmptyContracts;

namespace Smartcard.References
{
    [DataContract]
    public class SessionReference : EmptyRecord
    {
        [DataMember(Name = "sessionref")]
        public string SessionRef { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SessionReference(string sessionRef)
        {
            SessionRef = sessionRef;
        }
    }
}
