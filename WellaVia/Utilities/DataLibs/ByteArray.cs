/*
 * Collects bytes in a growable list. Each read of array returns a new copy, so changes to it never
 * reach the buffer.
 */
namespace WellaVia.Utilities.DataLibs;

class ByteArray
{
    List<byte> list = new List<byte>();

    public byte[] array
    {
        get { return list.ToArray(); }
    }

    public ByteArray()
    {
        list = new List<byte>();
    }

    public void Clear()
    {
        // Replaces the list instead of emptying it, so arrays already read stay unchanged.
        list = new List<byte>();
    }

    public void Add(byte item)
    {
        list.Add(item);
    }

    public void Add(params byte[] items)
    {
        list.AddRange(items);
    }

    public void Add(ByteArray byteArray)
    {
        // The copy is taken before adding, so passing this same instance doubles its contents
        // safely.
        list.AddRange(byteArray.array);
    }
}
