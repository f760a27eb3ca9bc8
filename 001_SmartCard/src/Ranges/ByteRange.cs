/*
 * Data contract describing a span of bytes by offset and length.
 */
using System.Runtime.Serialization;

namespace Ranges
{
    [DataContract()]
    public class ByteRange
    {
        [DataMember(Name = "length")]
        public int Length { get; set; }
        [DataMember(Name = "offset")]
        public int Offset { get; set; }

        public ByteRange()
        {
        }

        /// <summary>
        /// The offset comes first and the length second, the reverse of the order in which the
        /// properties are declared.
        /// </summary>
        public ByteRange(int o, int p)
        {
            Offset = o;
            Length = p;
        }
    }
}
