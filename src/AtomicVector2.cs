/*
 * Packs a Vector2's two floats into one long so both components are read and written together
 * atomically, and an all-NaN pair marks the unset state.
 */
using System;
using System.Numerics;
using System.Threading;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia;

internal sealed class AtomicVector2
{
    private long packedValue;

    public AtomicVector2()
    {
        Set(new Vector2(float.NaN, float.NaN));
    }

    public AtomicVector2(float x, float y)
    {        
        Set(new Vector2(x, y));
    }

    public Vector2 Get()
    {
        long raw = Interlocked.Read(ref packedValue);
        // The low 32 bits hold X and the high 32 bits hold Y.
        float x = BitConverter.Int32BitsToSingle((int)(raw & 0xFFFFFFFF));
        float y = BitConverter.Int32BitsToSingle((int)(raw >> 32));
        return new Vector2(x, y);
    }

    public void Set(Vector2 value)
    {
        // The uint cast on X stops its sign bit from spreading into the high half, where Y sits.
        long raw = ((long)BitConverter.SingleToInt32Bits(value.Y) << 32) | (uint)BitConverter.SingleToInt32Bits(value.X);
        Interlocked.Exchange(ref packedValue, raw);
    }

    public bool IsNaN()
    {
        var pair = Get();
        return float.IsNaN(pair.X) && float.IsNaN(pair.Y);
    }
    
    public void Reset()
    {
        Set(new Vector2(float.NaN, float.NaN));
    }
}
