/*
 * Keeps a caller-filled collection of geometry together with a legend and uploads that legend's
 * color ranges to a given shader. The constructor and the Legend setter refresh the cached range
 * array, and SendLegend walks that array after binding the shader.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Solribex.Apresentacao.Engine3D.Renderer;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Validation;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia;

public class GeometryLayerMutable<T>
{
    private ColorRange[] ranges;
    private LegendWithPaint legend;
    public Collection<T> Geometrys { get; set; } = new();

    public GeometryLayerMutable(LegendWithPaint legend)
    {                
        Requires.NotNull(legend);
        Visible = true;
        this.legend = legend;
        ranges = legend.GetRanges().ToArray();
    }

    public bool Visible { get; set; }
    public LegendWithPaint Legend
    {
        get => legend;
        set
        {
            legend = value;
            ranges = legend.GetRanges().ToArray();
        }
    }

    public void SendLegend(Shader shader)
    {
        // A null shader or a null legend makes the call return without binding anything.
        if (shader is null)
            return;

        if (Legend is null)
            return;

        // Binding first makes the uniform writes that follow apply to this shader.
        shader.Bind();
        for (int k = 0; k < ranges.Length; k++)
        {
            var v = new System.Numerics.Vector4(
                ranges[k].Color.Red / 255.0f,
                ranges[k].Color.Green / 255.0f,
                ranges[k].Color.Blue / 255.0f,
                ranges[k].Color.Alpha / 255.0f);
            shader.SetVector4f(ShaderString.GetColor(k), v);
            shader.SetFloat(ShaderString.GetMin(k), ranges[k].StartRange);
            shader.SetFloat(ShaderString.GetMax(k), ranges[k].EndRange);
        }
        // count tells the shader how many indexed ranges were set.
        shader.SetInteger("count", ranges.Length);
    }
}
