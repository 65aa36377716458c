using UnityEngine;

public class CommonUtilBase
{
    // The binary table at path in Resources (a TextAsset), opened for reading.
    public static FileDataInputStream OpenFileDataInputStream(string path)
    {
        byte[] bytes = Resources.Load<TextAsset>(path).bytes;
        return new FileDataInputStream(new ByteArrayInputStream(bytes, bytes.Length));
    }
}
