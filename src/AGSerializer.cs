/*
 * Turns an object into bytes and back with BinaryFormatter. A failure in either direction is
 * rethrown as a plain Exception whose message holds the original exception text.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public static class AGSerializer
{
    public static byte[] ToByteArray(this object obj)
    {
        try
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }
        catch (Exception e)
        {
            throw new Exception($"Failed deserialization. E:{e}");
        }
    }

    public static T FromByteArray<T>(this byte[] data)
    {
        // A null array yields default(T), which is null for reference types, without touching the
        // formatter.
        if (data == null)
            return default(T);
        BinaryFormatter bf = new BinaryFormatter();
        using (var ms = new MemoryStream(data))
        {
            try
            {
                // A stream holding another type makes this cast fail, and that is rethrown like
                // any other deserialization error.
                return (T)bf.Deserialize(ms);
            }
            catch (Exception e)
            {
                throw new Exception($"Failed deserialization. E:{e}");
            }
        }
    }
}
