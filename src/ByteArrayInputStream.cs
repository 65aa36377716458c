using System.IO;

// An input stream over the first size bytes of an array.
public class ByteArrayInputStream : MemoryStream
{
    public ByteArrayInputStream(byte[] bytes, int size) : base(bytes, 0, size, false)
    {
    }
}
