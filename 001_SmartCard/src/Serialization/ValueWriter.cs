namespace Serialization
{
    /// <summary>
    /// Turns a command's bytes into the bytes sent to the card.
    /// </summary>
    public interface IValueWriter
    {
        byte[] Write(byte[] value);
    }

    /// <summary>
    /// Sends the bytes as they are.
    /// </summary>
    public class ValueWriter : IValueWriter
    {
        public byte[] Write(byte[] value)
        {
            return value;
        }
    }
}
