// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D.Renderer): the shape renderer,
// which keeps the shapes drawn in the current frame.
using Solribex.Apresentacao.Engine3D.Geometry;

namespace Solribex.Apresentacao.Engine3D.Renderer;

public static class PrimitiveRenderer
{
	private static readonly List<object> drawnShapes = new();
	private static Shader? triangleLinearLegendShader;
	private static Shader? circleLinearLegendShader;
	private static Batch? triangleBatchWithLegend;
	private static Batch? circleBatchWithLegend;

	// The Polygon3D, Polyline3D and Circle3D drawn since the last RendererCommand.ClearBuffers.
	public static IReadOnlyList<object> DrawnShapes => drawnShapes;

	public static void Begin(Camera camera, Transform cameraTransform)
	{
	}

	public static void End()
	{
	}

	public static void DrawPolygon(Polygon3D polygon)
	{
		drawnShapes.Add(polygon);
	}

	public static void DrawPolyline(Polyline3D polyline)
	{
		drawnShapes.Add(polyline);
	}

	public static void DrawCircle(Circle3D circle)
	{
		drawnShapes.Add(circle);
	}

	public static Shader GetTriangleLinearLegendShader() => triangleLinearLegendShader ??= new Shader("", "");

	public static Shader GetCircleLinearLegendShader() => circleLinearLegendShader ??= new Shader("", "");

	public static Batch GetTriangleBatchWithLegend() => triangleBatchWithLegend ??= new Batch();

	public static Batch GetCircleBatchWithLegend() => circleBatchWithLegend ??= new Batch();

	internal static void NewFrame()
	{
		drawnShapes.Clear();
		triangleBatchWithLegend?.Clear();
		circleBatchWithLegend?.Clear();
	}
}
