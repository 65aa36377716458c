using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

// Reads the game's binary tables: a 4-byte header, the element count, a table of each element's offset, then
// the elements. Integers are big-endian; strings are UTF-8 behind a 1- or 2-byte big-endian length.
public class FileDataInputStream
{
    public static readonly byte[] Header = Encoding.ASCII.GetBytes("NVTB");
    private const int OffsetTable = 8;
    private readonly Stream stream;

    public FileDataInputStream(Stream stream)
    {
        this.stream = stream;
    }

    public void readHeader()
    {
        stream.Position = 0;
        if (!read(Header.Length).AsSpan().SequenceEqual(Header))
        {
            throw new InvalidDataException("not a table");
        }
    }

    public int readInt()
    {
        return BinaryPrimitives.ReadInt32BigEndian(read(4));
    }

    public void seekElementAt(int index)
    {
        stream.Position = OffsetTable + 4 * index;
        stream.Position = readInt();
    }

    public string readUtf8Len1()
    {
        return Encoding.UTF8.GetString(read(stream.ReadByte()));
    }

    public string readUtf8Len2()
    {
        return Encoding.UTF8.GetString(read(BinaryPrimitives.ReadUInt16BigEndian(read(2))));
    }

    private byte[] read(int count)
    {
        byte[] bytes = new byte[count];
        stream.ReadExactly(bytes);
        return bytes;
    }
}
