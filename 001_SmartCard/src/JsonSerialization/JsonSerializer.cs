/*
 * Round-trips objects through JSON with DataContractJsonSerializer, defaulting to UTF-8 when no
 * encoding is given.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Text;

namespace JsonSerialization {
    public static class JsonSerializer {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T FromJson<T>(String json)
        { return FromJsonWithEncoding<T>(json, Encoding.UTF8); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T FromJsonWithEncoding<T>(String json, Encoding encoding) {
           var serializer = new DataContractJsonSerializer(typeof(T));
           // The string is turned into bytes with the given encoding before the serializer reads
           // them from memory.
           using (var stream = new System.IO.MemoryStream(encoding.GetBytes(json)))
               return(T)serializer.ReadObject(stream); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String ToJson(Object value)
        { return ToJsonWithEncoding(value, Encoding.UTF8); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String ToJsonWithEncoding(Object value, Encoding encoding) {
           // The serializer is built for the runtime type of value, so a null value throws here,
           // and derived types serialize with their own members.
           var serializer = new DataContractJsonSerializer(value.GetType());
           using (var stream = new MemoryStream()) {
               serializer.WriteObject(stream, value); return encoding.GetString(stream.ToArray()); } }
   }
}
