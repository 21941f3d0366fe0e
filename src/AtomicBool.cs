/*
 * Stores a boolean as an int (1 true, 0 false) so threads can read and write it atomically.
 */
using System.Threading;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia;

internal sealed class AtomicBool
{
    private int value;

    public AtomicBool(bool initialValue = false)
    {
        value = initialValue ? 1 : 0;
    }    

    public bool Get()
    {
        // Swapping 0 for 0 changes nothing, so this acts as an atomic read.
        return Interlocked.CompareExchange(ref value, 0, 0) == 1;
    }   

    public void Set(bool newValue)
    {
        Interlocked.Exchange(ref value, newValue ? 1 : 0);
    } 
}
