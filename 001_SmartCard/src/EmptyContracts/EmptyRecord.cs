/*
 * Data contract with no members, so serializing it yields an object with no fields.
 */
using System.Runtime.Serialization;

namespace EmptyContracts
{
    [DataContract]
    public class EmptyRecord
    {
    }
}
