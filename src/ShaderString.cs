/*
 * Builds once the uniform names for the color, min and max of a 32-entry ranges array, so each
 * lookup returns a cached string instead of formatting a new one.
 */
namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia
{
    public static class ShaderString
    {
        static string[] legendColor;
        static string[] legendMin;
        static string[] legendMax;

        static ShaderString()
        {
            legendColor = new string[32];
            legendMin = new string[32];
            legendMax = new string[32];

            for (int i = 0; i < 32; i++)
            {
                legendColor[i] = $"ranges[{i}].color";
                legendMin[i] = $"ranges[{i}].min";
                legendMax[i] = $"ranges[{i}].max";
            }
        }

        #region Color, Min & Max

        /// <summary>
        /// The index must be 0 to 31; any other value throws IndexOutOfRangeException.
        /// </summary>
        public static string GetColor(int i) => legendColor[i];

        public static string GetMin(int i) => legendMin[i];

        public static string GetMax(int i) => legendMax[i];

        #endregion
    }
}
