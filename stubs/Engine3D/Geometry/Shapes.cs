// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D.Geometry): flat shapes as
// triangles of (x, y, value), 3 floats a vertex.
using System.Numerics;

namespace Solribex.Apresentacao.Engine3D.Geometry;

public class Polygon3D
{
	public Polygon3D()
	{
	}

	// A triangle fan from the first point: n points give n - 2 triangles.
	public Polygon3D(Vector2[] points, float value)
	{
		var vertices = new List<float>();

		for (var i = 1; i + 1 < points.Length; i++)
		{
			foreach (var point in new[] { points[0], points[i], points[i + 1] })
				vertices.AddRange([point.X, point.Y, value]);
		}

		Vertices = vertices.ToArray();
		Color = new Vector4(value, 0, 0, 0);
	}

	public float[]? Vertices { get; }

	// 0: the value in Color.X picks the colour from the legend; 1: Color is the colour.
	public int ColorType { get; }

	public Vector4 Color { get; }
}

public class Polyline3D
{
	public enum JointStyle
	{
		CornerMitter
	}

	public Polyline3D()
	{
	}

	public Polyline3D(Vector2[] points, float value, float thickness, JointStyle joint)
	{
		Vertices = Segments(points, thickness, value);
		Color = new Vector4(value, 0, 0, 0);
		Thickness = thickness;
	}

	// The third float of each vertex is 0, since the colour does not come from a value.
	public Polyline3D(Vector2[] points, Vector4 color, float size, JointStyle joint)
	{
		Vertices = Segments(points, size, 0);
		ColorType = 1;
		Color = color;
		Thickness = size;
	}

	public float[]? Vertices { get; }

	public int ColorType { get; }

	public Vector4 Color { get; }

	public float Thickness { get; }

	// One quad of the given width around each segment, as two triangles.
	private static float[] Segments(Vector2[] points, float thickness, float value)
	{
		var vertices = new List<float>();

		for (var i = 0; i + 1 < points.Length; i++)
		{
			var start = points[i];
			var end = points[i + 1];
			var direction = Vector2.Normalize(end - start);
			var side = new Vector2(-direction.Y, direction.X) * (thickness / 2);

			foreach (var point in new[] { start + side, start - side, end - side, end - side, end + side, start + side })
				vertices.AddRange([point.X, point.Y, value]);
		}

		return vertices.ToArray();
	}
}

public class Circle3D
{
	public Circle3D()
	{
	}

	public Circle3D(Vector2 position, float radius, float value)
	{
		Position = position;
		Radius = radius;
		Color = new Vector4(value, 0, 0, 0);
	}

	public Vector2 Position { get; }

	public float Radius { get; }

	public Vector4 Color { get; }
}
