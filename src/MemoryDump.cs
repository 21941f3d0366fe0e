/*
 * Tallies byte counts per string key in one static dictionary: Alloc adds to a key's total, Free
 * lowers or zeroes it, and GetEnumerator yields the current totals.
 */
using System.Collections.Generic;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia;

class MemoryDump
{
    private static readonly Dictionary<string, uint> memoryMap = new Dictionary<string, uint>();

    public static void Alloc(string identifier, uint bytes)
    {
        if (memoryMap.TryGetValue(identifier, out var bytes0))
        {
            memoryMap[identifier] = bytes0 + bytes;
        }
        else
        {
            memoryMap[identifier] = bytes;
        }
    }

    public static void Free(string identifier, uint bytes)
    {
        // Keys never passed to Alloc are ignored here.
        if (memoryMap.TryGetValue(identifier, out var bytes0))
        {
            memoryMap[identifier] = bytes0 - bytes;
        }
    }

    public static void Free(string identifier)
    {
        // Unlike the other overload, this creates the key at zero when it is absent.
        memoryMap[identifier] = 0;
    }

    public static IEnumerable<KeyValuePair<string, uint>> GetEnumerator()
    {
        foreach (var entry in memoryMap)
        {
            yield return entry;
        }
    }
}
