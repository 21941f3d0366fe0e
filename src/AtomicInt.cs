/*
 * Wraps an int whose reads and writes go through Interlocked so threads see whole values.
 */
using System.Threading;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia;

internal sealed class AtomicInt
{
    private int value;

    public AtomicInt(int initialValue = 0)
    {
        value = initialValue;
    }

    public int Get()
    {
        // Acts as an atomic read.
        return Interlocked.CompareExchange(ref value, 0, 0);
    }

    public void Set(int newValue)
    {
        Interlocked.Exchange(ref value, newValue);
    }
}
