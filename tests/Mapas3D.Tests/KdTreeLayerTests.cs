/*
 * Unit tests for KdTreeLayer's nearest-item queries for every LayerType. They go through the
 * private Layer wrapper, which adds unit squares or points carrying a value and reads back the
 * value of each emitted item. The tests cover the maxFind limit and nearest-first order, and reuse
 * of the last result while the query point has moved less than 30% of updateDistance. They also
 * cover the refusal of malformed shapes and the storing of shapes larger than one geometryCount
 * growth step.
 */
using System.Numerics;
using Solribex.Apresentacao.Engine3D.Geometry;
using Solribex.Maquina.Cadastro.Mapas3D.Avalonia;
using Xunit;
using LayerType = Solribex.Maquina.Cadastro.Mapas3D.Avalonia.KdTreeLayer.LayerType;

namespace Mapas3D.Tests;

public class KdTreeLayerTests
{
	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	public void OnlyTheMaxFindNearestItemsAreDrawnNearestFirstWhileTheArrayGrows(int type)
	{
		// geometryCount 1 means the vertex array has to grow to hold the second and third items.
		var layer = new Layer((LayerType)type, geometryCount: 1, updateDistance: 0, maxFind: 2);
		layer.Add(new Vector2(0, 0), 1);
		layer.Add(new Vector2(10, 0), 2);
		layer.Add(new Vector2(1, 0), 3);

		// From the origin the squares at 0 and 1 are nearest; the one at 10 is left out because
		// maxFind is 2.
		Assert.Equal([1f, 3f], layer.Values(Vector2.Zero));
		// From (9, 0) the square at 10 comes first and the one at 1 second.
		Assert.Equal([2f, 3f], layer.Values(new Vector2(9, 0)));
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	public void TheLastResultIsReusedWithinThirtyPercentOfTheUpdateDistance(int type)
	{
		var layer = new Layer((LayerType)type, geometryCount: 10, updateDistance: 10, maxFind: 5);
		layer.Add(Vector2.Zero, 1);
		Assert.Equal([1f], layer.Values(Vector2.Zero));

		// 30% of updateDistance 10 is 3, so a query at 2.9 reuses the old result and misses the
		// new item, while one at 3.1 queries again and finds the new square first.
		layer.Add(new Vector2(2.9f, 0), 2);
		Assert.Equal([1f], layer.Values(new Vector2(2.9f, 0)));
		Assert.Equal([2f, 1f], layer.Values(new Vector2(3.1f, 0)));
	}

	[Fact]
	public void ShapesWithoutVerticesColouredByColourOrQuadsNotOfSixVerticesAreRefused()
	{
		var quads = new Layer(LayerType.Quad, 10, 0, 10);
		// Quads with no vertices, three corners or five corners are each refused; only the square
		// added next is found.
		quads.Tree.AddQuad(new Polygon3D());
		quads.Tree.AddQuad(new Polygon3D([Vector2.Zero, Vector2.UnitX, Vector2.One], 7));
		quads.Tree.AddQuad(new Polygon3D([Vector2.Zero, Vector2.UnitX, Vector2.One, Vector2.UnitY, -Vector2.UnitX], 8));
		quads.Add(Vector2.Zero, 1);
		Assert.Equal([1f], quads.Values(Vector2.Zero));

		var polygons = new Layer(LayerType.Polygon, 10, 0, 10);
		// An empty polygon, an empty polyline and a polyline given a Vector4 colour are refused;
		// only the polyline valued 2 is kept.
		polygons.Tree.AddPolygon(new Polygon3D());
		polygons.Tree.AddPolyline(new Polyline3D());
		polygons.Tree.AddPolyline(new Polyline3D([Vector2.Zero, Vector2.UnitX], Vector4.One, 1, Polyline3D.JointStyle.CornerMitter));
		polygons.Tree.AddPolyline(new Polyline3D([Vector2.Zero, Vector2.UnitX], 2, 1, Polyline3D.JointStyle.CornerMitter));
		Assert.Equal([2f], polygons.Values(Vector2.Zero));
	}

	[Fact]
	public void PolygonsAndPolylinesLongerThanOneGrowthStepAreStored()
	{
		var layer = new Layer(LayerType.Polygon, geometryCount: 1, updateDistance: 0, maxFind: 10);
		// A ten-vertex polygon and a four-vertex polyline each need more room than one growth step
		// of a layer with geometryCount 1.
		layer.Tree.AddPolygon(new Polygon3D(Enumerable.Range(0, 10).Select(i => new Vector2(MathF.Cos(i * 0.6f), MathF.Sin(i * 0.6f))).ToArray(), 4));
		layer.Tree.AddPolyline(new Polyline3D([Vector2.Zero, Vector2.UnitX, Vector2.One, Vector2.UnitY], 5, 1, Polyline3D.JointStyle.CornerMitter));

		// A shape emits several 18-float groups with the same value, so Distinct and Order reduce
		// the result to which shapes appear.
		Assert.Equal([4f, 5f], layer.Values(Vector2.Zero).Distinct().Order());
	}

	/// <summary>
	/// A KdTreeLayer of one type that takes unit squares (or points) and reads back the value of each item it would draw.
	/// </summary>
	private sealed class Layer(LayerType type, uint geometryCount, float updateDistance, int maxFind)
	{
		/// <summary>
		/// Every layer uses Data.Legend, so only the geometry and the values differ between tests.
		/// </summary>
		public KdTreeLayer Tree { get; } = new(type, geometryCount, updateDistance, maxFind, Data.Legend());

		public void Add(Vector2 corner, float value)
		{
			// The square spans corner to corner + (1, 1), and the value is passed as its Polygon3D
			// value.
			var square = new Polygon3D([corner, corner + Vector2.UnitX, corner + Vector2.One, corner + Vector2.UnitY], value);
			switch (type)
			{
				case LayerType.Circle:
					// Circle layers store a point of size 1 at the corner instead of a square.
					Tree.AddPoint(corner, 1, value);
					break;
				case LayerType.Quad:
					Tree.AddQuad(square);
					break;
				default:
					Tree.AddPolygon(square);
					break;
			}
		}

		public List<float> Values(Vector2 position)
		{
			uint used;
			var floats = type switch
			{
				LayerType.Circle => Tree.GetVerticesCircles(position, out used),
				LayerType.Quad => Tree.GetVerticesQuads(position, out used),
				_ => Tree.GetVerticesPolygons(position, out used),
			};
			// A circle item is 6 vertices of 5 floats, 30 in all, with its value fifth. Other
			// items are 6 vertices of 3 floats, 18 in all, with the value third. With used 60 on a
			// circle layer, items 0 and 1 are read from floats 4 and 34.
			var (stride, value) = type == LayerType.Circle ? (30, 4) : (18, 2);
			// used counts floats, not items, and floats past it are ignored.
			return Enumerable.Range(0, (int)used / stride).Select(i => floats[i * stride + value]).ToList();
		}
	}
}
