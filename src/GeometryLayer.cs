/*
 * Holds one GPU vector of geometry and draws it with a legend shader that colors geometry by value
 * ranges. The constructor and the Legend setter cache the legend's ranges as an array. Draw sends
 * those ranges to the shader for each batch, and it does nothing when the layer is hidden or has
 * no vector.
 */
using System.Linq;
using System.Numerics;
using Solribex.Apresentacao.Engine3D;
using Solribex.Apresentacao.Engine3D.Renderer;
using Solribex.Mathematics.Model.Drawing;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia;

internal sealed class GeometryLayer
{
    private VectorType vectorType;
    private ColorRange[] ranges;
    private LegendWithPaint legend;    

    public GeometryLayer(uint geometryCount, VectorType type, LegendWithPaint legend)
    {
        ImmutableGPUVector = new ImmutableGPUVector(geometryCount, type, VectorColorType.Uniform);
        Visible = true;
        this.legend = legend;
        ranges = legend.GetRanges().ToArray();
        vectorType = type;
    }

    public ImmutableGPUVector ImmutableGPUVector { get; set; }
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

    public void Draw(Camera camera, Transform worldTransform)
    {
        if (!Visible)
            return;

        if (ImmutableGPUVector is null)
            return;

        var batchs = ImmutableGPUVector.GetBatches();
        foreach (var p in batchs)
        {
            // Vector2 data is drawn with the circle shader and any other vector type with the
            // triangle shader.
            var shader = vectorType == VectorType.Vector2
                ? PrimitiveRenderer.GetCircleLinearLegendShader()
                : PrimitiveRenderer.GetTriangleLinearLegendShader();
            p.SetShader(shader);
            var projectionView = camera.GetProjectionViewMatrix(worldTransform);
            shader.Bind();
            shader.SetMatrix4f("uv_projectionView", projectionView);
            shader.SetMatrix4f("uv_transform", Matrix4x4.Identity);
            // Each range sets an indexed color, min and max uniform, with color bytes from 0 to
            // 255 scaled to floats from 0 to 1, so 255 becomes 1.0.
            for (int k = 0; k < ranges.Length; k++)
            {
                Vector4 v = new Vector4(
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
            p.Draw();
        }
    }

    public void Clear()
    {
        ImmutableGPUVector.Clear();
    }

    public float GetPaintSize()
    {
        // The size comes from the legend's first paint.
        return Legend.GetPaint(0).Size;
    }
}
