/*
 * Keeps the four most recently added 2D vectors, oldest first; adding a fifth drops the oldest.
 */
using System.Numerics;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia
{
    internal sealed class CircularArray
    {
        private Queue<Vector2> array = new Queue<Vector2>();
        private int maxSize = 4;

        public CircularArray() { }

        /// <summary>
        /// True only once four values are held; until then Get returns fewer than four.
        /// </summary>
        public bool Enable()
        {
            return this.array.Count == 4;
        }

        public void Add(Vector2 value)
        {
            if (array.Count == maxSize)
            {
                array.Dequeue();
            }

            array.Enqueue(value);
        }

        public Vector2[] Get()
        {
            return array.ToArray();
        }
    }
}
