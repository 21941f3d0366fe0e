/*
 * Headless tests for the shape layers of Mapa3DComponent. Collections of line, point and polygon
 * layers become Polyline3D, Circle3D and Polygon3D primitives, with colour, thickness, radius or
 * value taken from each layer's legend and selected column. Tests change the outer observable
 * collections, the shapes inside a layer, and a layer's Coluna, Legenda and Visivel. They then run
 * two frames and read PrimitiveRenderer.DrawnShapes through Shapes, which names each shape by its
 * metres north. The helpers at the end build shapes at a given northing with values in Coluna1 and
 * Coluna2.
 */
using System.Collections.ObjectModel;
using System.Numerics;
using Avalonia.Headless.XUnit;
using Solribex.Apresentacao.Engine3D.Geometry;
using Solribex.Apresentacao.Engine3D.Renderer;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.Mapas3D.Avalonia;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;
using Xunit;

namespace Mapas3D.Tests;

public class ShapeLayerTests
{
	private static readonly Vector4 Red = new(1, 0, 0, 1);
	private static readonly Vector4 Green = new(0, 1, 0, 1);
	/// <summary>
	/// The paint colour of Tinted, scaled from bytes to the 0 to 1 range.
	/// </summary>
	private static readonly Vector4 Tint = new Vector4(200, 150, 100, 50) / 255f;

	[AvaloniaFact]
	public void LineLayersAreDrawnAsPolylinesColouredAndSizedByTheLegend()
	{
		// Values 5 and 50 are expected to map through Data.Legend to Red and Green and to
		// thicknesses 1 and 2.
		var layer = new InformacaoShapeLinha { Legenda = Data.Legend(), Linhas = { Line(0, 5), Line(10, 50) } };
		Host.Show(new Mapa3DComponent { ColecaoDeInformacaoShapeLinhaMutable = [layer] });

		var drawn = Shapes.Drawn<Polyline3D>();
		Assert.Equal(2, drawn.Count);
		// The first line runs from the origin to 10 metres east of it, in scene units through
		// Shapes.Scene.
		Shapes.Near(new Polyline3D([Shapes.Scene(0), Shapes.Scene(0, 10)], Red, 1, Polyline3D.JointStyle.CornerMitter).Vertices!, drawn[0].Vertices!);
		Assert.Equal([Red, Green], drawn.Select(l => l.Color));
		Assert.Equal([1f, 2f], drawn.Select(l => l.Thickness));
	}

	[AvaloniaFact]
	public void PointLayersAreDrawnAsCirclesSizedByTheLegendWithTheirValue()
	{
		var layer = new InformacaoShapePonto { Legenda = Data.Legend(), Pontos = { Point(0, 5), Point(10, 50) } };
		Host.Show(new Mapa3DComponent { ColecaoDeInformacaoShapePontoMutable = [layer] });

		var drawn = Shapes.Drawn<Circle3D>();
		// Circles carry the raw value in Color.X rather than a legend colour, and their radius
		// comes from the legend: 0.3 for 5, 0.6 for 50.
		Assert.Equal([0, 10], Shapes.Points());
		Assert.True(Vector2.Distance(Shapes.Scene(10), drawn[1].Position) < 0.1f);
		Assert.Equal([0.3f, 0.6f], drawn.Select(c => c.Radius));
		Assert.Equal([5f, 50f], drawn.Select(c => c.Color.X));
	}

	[AvaloniaFact]
	public void PolygonLayersAreDrawnAsPolygonsWithTheirValue()
	{
		var layer = new InformacaoShapePoligono { Legenda = Data.Legend(), Poligonos = { Polygon(0, 5) } };
		Host.Show(new Mapa3DComponent { ColecaoDeInformacaoShapePoligonoMutable = [layer] });

		var drawn = Assert.Single(Shapes.Drawn<Polygon3D>());
		// Polygon vertices keep the order of the source square's corners.
		Shapes.Near(new Polygon3D([Shapes.Scene(0), Shapes.Scene(0, 5), Shapes.Scene(5, 5), Shapes.Scene(5)], 5).Vertices!, drawn.Vertices!);
		Assert.Equal(5, drawn.Color.X);
	}

	[AvaloniaFact]
	public void LineLayersFollowAddReplaceRemoveAndResetOfTheCollection()
	{
		var layers = new ObservableCollection<InformacaoShapeLinha> { Lines(0) };
		Host.Show(new Mapa3DComponent { ColecaoDeInformacaoShapeLinhaMutable = layers });

		layers.Add(Lines(10));
		Host.Frame(2);
		Assert.Equal([0, 10], Shapes.Lines());

		// Replacing index 1 must drop the old layer's shape and draw the new one in its place,
		// keeping the order.
		layers[1] = Lines(20);
		Host.Frame(2);
		Assert.Equal([0, 20], Shapes.Lines());

		// Removing index 0 must leave only the layer that was second.
		layers.RemoveAt(0);
		Host.Frame(2);
		Assert.Equal([20], Shapes.Lines());

		layers.Clear();
		Host.Frame(2);
		Assert.Empty(Shapes.Lines());
	}

	[AvaloniaFact]
	public void PointLayersFollowAddReplaceRemoveAndResetOfTheCollection()
	{
		var layers = new ObservableCollection<InformacaoShapePonto> { Points(0) };
		Host.Show(new Mapa3DComponent { ColecaoDeInformacaoShapePontoMutable = layers });

		layers.Add(Points(10));
		Host.Frame(2);
		Assert.Equal([0, 10], Shapes.Points());

		layers[1] = Points(20);
		Host.Frame(2);
		Assert.Equal([0, 20], Shapes.Points());

		layers.RemoveAt(0);
		Host.Frame(2);
		Assert.Equal([20], Shapes.Points());

		layers.Clear();
		Host.Frame(2);
		Assert.Empty(Shapes.Points());
	}

	[AvaloniaFact]
	public void PolygonLayersFollowAddReplaceRemoveAndResetOfTheCollection()
	{
		var layers = new ObservableCollection<InformacaoShapePoligono> { Polygons(0) };
		Host.Show(new Mapa3DComponent { ColecaoDeInformacaoShapePoligonoMutable = layers });

		layers.Add(Polygons(10));
		Host.Frame(2);
		Assert.Equal([0, 10], Shapes.Polygons());

		layers[1] = Polygons(20);
		Host.Frame(2);
		Assert.Equal([0, 20], Shapes.Polygons());

		layers.RemoveAt(0);
		Host.Frame(2);
		Assert.Equal([20], Shapes.Polygons());

		layers.Clear();
		Host.Frame(2);
		Assert.Empty(Shapes.Polygons());
	}

	[AvaloniaFact]
	public void LinesChangedInsideALayerAreRedrawnAndAReplacedLineKeepsItsColourAndThickness()
	{
		var first = new InformacaoShapeLinha { Legenda = Tinted(), Linhas = { Line(0, 5), Line(10, 5) } };
		var second = Lines(20);
		Host.Show(new Mapa3DComponent { ColecaoDeInformacaoShapeLinhaMutable = [first, second] });

		// Tinted has one range from 0 to 100, so the replacement valued 50 maps to the same paint:
		// colour Tint, thickness 3.
		first.Linhas[1] = Line(15, 50);
		Host.Frame(2);
		// The replacement keeps the index of the line it replaced, so it is drawn second.
		Assert.Equal([0, 15, 20], Shapes.Lines());
		var replaced = Shapes.Drawn<Polyline3D>()[1];
		Assert.Equal(Tint, replaced.Color);
		Assert.Equal(3, replaced.Thickness);

		second.Linhas.Add(Line(30, 5));
		Host.Frame(2);
		Assert.Contains(30, Shapes.Lines());

		// Removing the first line of the first layer leaves the replacement at 15 and the line
		// added to the second layer at 30.
		first.Linhas.RemoveAt(0);
		Host.Frame(2);
		Assert.Equal([15, 30], Shapes.Lines());
	}

	[AvaloniaFact]
	public void PointsChangedInsideALayerAreRedrawnAndAReplacedPointKeepsItsValueAndRadius()
	{
		var first = new InformacaoShapePonto { Legenda = Data.Legend(), Pontos = { Point(0, 5), Point(10, 5) } };
		var second = Points(20);
		Host.Show(new Mapa3DComponent { ColecaoDeInformacaoShapePontoMutable = [first, second] });

		// The replacement carries 50 but is expected to be drawn with the value 5 and radius 0.3
		// of the point it replaced.
		first.Pontos[1] = Point(15, 50);
		Host.Frame(2);
		Assert.Equal([0, 15, 20], Shapes.Points());
		var replaced = Shapes.Drawn<Circle3D>()[1];
		Assert.Equal(5, replaced.Color.X);
		Assert.Equal(0.3f, replaced.Radius);

		second.Pontos.Add(Point(30, 5));
		Host.Frame(2);
		Assert.Contains(30, Shapes.Points());

		first.Pontos.RemoveAt(0);
		Host.Frame(2);
		Assert.Equal([15, 30], Shapes.Points());

		// The first layer is emptied while a point in the second is replaced, and only the
		// replacement at 35 is left drawn.
		first.Pontos.Clear();
		second.Pontos[0] = Point(35, 5);
		Host.Frame(2);
		Assert.Equal([35], Shapes.Points());
	}

	[AvaloniaFact]
	public void PolygonsChangedInsideALayerAreRedrawnAndAClearedLayerKeepsItsPlace()
	{
		var first = new InformacaoShapePoligono { Legenda = Data.Legend(), Poligonos = { Polygon(0, 5), Polygon(10, 5) } };
		var second = Polygons(20);
		Host.Show(new Mapa3DComponent { ColecaoDeInformacaoShapePoligonoMutable = [first, second] });

		first.Poligonos[1] = Polygon(15, 50);
		Host.Frame(2);
		Assert.Equal([0, 15, 20], Shapes.Polygons());
		Assert.Equal(5, Shapes.Drawn<Polygon3D>()[1].Color.X);

		second.Poligonos.Add(Polygon(30, 5));
		Host.Frame(2);
		Assert.Contains(30, Shapes.Polygons());

		// Removing from the second layer drops its shape at 20 and keeps the one added later at
		// 30.
		second.Poligonos.RemoveAt(0);
		Host.Frame(2);
		Assert.Equal([0, 15, 30], Shapes.Polygons());

		// Once the first layer is cleared, a replacement in the second layer is still followed, so
		// only the polygon at 35 is drawn.
		first.Poligonos.Clear();
		second.Poligonos[0] = Polygon(35, 5);
		Host.Frame(2);
		Assert.Equal([35], Shapes.Polygons());
	}

	[AvaloniaFact]
	public void ColunaLegendaAndVisivelOfALineLayerApply()
	{
		var layer = new InformacaoShapeLinha { Legenda = Data.Legend(), Linhas = { Line(0, 5, 50) } };
		Host.Show(new Mapa3DComponent { ColecaoDeInformacaoShapeLinhaMutable = [layer] });

		// Coluna2 holds 50, which the legend maps to Green and thickness 2.
		layer.Coluna = ColunaSelecionada.Coluna2;
		Host.Frame(2);
		var line = Assert.Single(Shapes.Drawn<Polyline3D>());
		Assert.Equal(Green, line.Color);
		Assert.Equal(2, line.Thickness);

		// A new legend reaches the linear legend shader rather than the drawn primitive, so
		// LegendSent checks the uniforms.
		layer.Legenda = Tinted();
		Host.Frame(2);
		Shapes.LegendSent(Tint);

		// A hidden layer draws nothing, and showing it again brings its shape back.
		layer.Visivel = false;
		Host.Frame(2);
		Assert.Empty(Shapes.Lines());

		layer.Visivel = true;
		Host.Frame(2);
		Assert.Equal([0], Shapes.Lines());
	}

	[AvaloniaFact]
	public void ColunaLegendaAndVisivelOfAPointLayerApply()
	{
		var layer = new InformacaoShapePonto { Legenda = Data.Legend(), Pontos = { Point(0, 5, 50) } };
		Host.Show(new Mapa3DComponent { ColecaoDeInformacaoShapePontoMutable = [layer] });

		// Coluna2 gives the circle the value 50 and a radius of 0.6.
		layer.Coluna = ColunaSelecionada.Coluna2;
		Host.Frame(2);
		var point = Assert.Single(Shapes.Drawn<Circle3D>());
		Assert.Equal(50, point.Color.X);
		Assert.Equal(0.6f, point.Radius);

		layer.Legenda = Tinted();
		Host.Frame(2);
		Shapes.LegendSent(Tint);

		layer.Visivel = false;
		Host.Frame(2);
		Assert.Empty(Shapes.Points());

		layer.Visivel = true;
		Host.Frame(2);
		Assert.Equal([0], Shapes.Points());
	}

	[AvaloniaFact]
	public void ColunaLegendaAndVisivelOfAPolygonLayerApply()
	{
		var layer = new InformacaoShapePoligono { Legenda = Data.Legend(), Poligonos = { Polygon(0, 5, 50) } };
		Host.Show(new Mapa3DComponent { ColecaoDeInformacaoShapePoligonoMutable = [layer] });

		layer.Coluna = ColunaSelecionada.Coluna2;
		Host.Frame(2);
		Assert.Equal(50, Assert.Single(Shapes.Drawn<Polygon3D>()).Color.X);

		layer.Legenda = Tinted();
		Host.Frame(2);
		Shapes.LegendSent(Tint);

		layer.Visivel = false;
		Host.Frame(2);
		Assert.Empty(Shapes.Polygons());

		layer.Visivel = true;
		Host.Frame(2);
		Assert.Equal([0], Shapes.Polygons());
	}

	[AvaloniaFact]
	public void AfterAColunaChangeEachLayerStillReceivesItsOwnVisivel()
	{
		// Each tuple holds two layers of one kind, at north 0 and north 10.
		var (lines, points, polygons) = ((Lines(0), Lines(10)), (Points(0), Points(10)), (Polygons(0), Polygons(10)));
		Host.Show(new Mapa3DComponent
		{
			ColecaoDeInformacaoShapeLinhaMutable = [lines.Item1, lines.Item2],
			ColecaoDeInformacaoShapePontoMutable = [points.Item1, points.Item2],
			ColecaoDeInformacaoShapePoligonoMutable = [polygons.Item1, polygons.Item2],
		});

		(lines.Item1.Coluna, points.Item1.Coluna, polygons.Item1.Coluna) = (ColunaSelecionada.Coluna2, ColunaSelecionada.Coluna2, ColunaSelecionada.Coluna2);
		(lines.Item2.Visivel, points.Item2.Visivel, polygons.Item2.Visivel) = (false, false, false);
		// Only the first layers switch column and only the second layers are hidden, so each kind
		// must still show its shape at north 0. This shows that Visivel reaches the second layer
		// and not the first.
		Host.Frame(2);

		Assert.Equal([0], Shapes.Lines());
		Assert.Equal([0], Shapes.Points());
		Assert.Equal([0], Shapes.Polygons());
	}

	[AvaloniaFact]
	public void EachLayerFollowsItsOwnItemAfterAnEarlierOneIsRemovedOrTheCollectionIsReplaced()
	{
		var lines = new ObservableCollection<InformacaoShapeLinha> { Lines(0), Lines(10), Lines(20) };
		var points = new ObservableCollection<InformacaoShapePonto> { Points(0), Points(10), Points(20) };
		var polygons = new ObservableCollection<InformacaoShapePoligono> { Polygons(0), Polygons(10), Polygons(20) };
		var map = new Mapa3DComponent { ColecaoDeInformacaoShapeLinhaMutable = lines, ColecaoDeInformacaoShapePontoMutable = points, ColecaoDeInformacaoShapePoligonoMutable = polygons };
		Host.Show(map);

		// After RemoveAt(0) each collection holds the layers at 10 and 20, so hiding index 1 hides
		// the one at 20.
		lines.RemoveAt(0);
		points.RemoveAt(0);
		polygons.RemoveAt(0);
		(lines[1].Visivel, points[1].Visivel, polygons[1].Visivel) = (false, false, false);
		Host.Frame(2);
		Assert.Equal([10], Shapes.Lines());
		Assert.Equal([10], Shapes.Points());
		Assert.Equal([10], Shapes.Polygons());

		// Once the collections are replaced, hiding items of the old ones must not affect what is
		// drawn, so only 30 remains.
		map.ColecaoDeInformacaoShapeLinhaMutable = [Lines(30)];
		map.ColecaoDeInformacaoShapePontoMutable = [Points(30)];
		map.ColecaoDeInformacaoShapePoligonoMutable = [Polygons(30)];
		(lines[0].Visivel, points[0].Visivel, polygons[0].Visivel) = (false, false, false);
		Host.Frame(2);
		Assert.Equal([30], Shapes.Lines());
		Assert.Equal([30], Shapes.Points());
		Assert.Equal([30], Shapes.Polygons());
	}

	[AvaloniaFact]
	public void EachColunaOfAPolygonLayerReadsItsOwnColumnWhenAddedOrSet()
	{
		// One layer for each ColunaSelecionada value over the same square, whose columns hold 1 to
		// 5, so each layer must draw the value of its own column.
		var layers = new ObservableCollection<InformacaoShapePoligono>(Enum.GetValues<ColunaSelecionada>().Select(ColumnLayer));
		Host.Show(new Mapa3DComponent { ColecaoDeInformacaoShapePoligonoMutable = layers });
		Assert.Equal([1f, 2f, 3f, 4f, 5f], Shapes.Drawn<Polygon3D>().Select(p => p.Color.X));

		for (var i = 0; i < layers.Count; i++)
			layers[i] = ColumnLayer((ColunaSelecionada)(4 - i));
		Host.Frame(2);
		Assert.Equal([5f, 4f, 3f, 2f, 1f], Shapes.Drawn<Polygon3D>().Select(p => p.Color.X));
	}

	/// <summary>
	/// A legend with a single range from 0 to 100 painted with thickness 3 and a translucent
	/// colour.
	/// </summary>
	private static LegendWithPaint Tinted() => new(new ColorRange(0, 100, new Paint(3, new Color(200, 150, 100, 50))));

	/// <summary>
	/// A line from the given northing to 10 metres east of it, with value in Coluna1 and optional
	/// second value in Coluna2.
	/// </summary>
	private static ShapeLinha Line(double north, float value, float second = 0) =>
		new() { Linha = new GeoPolyLine2D(Data.At(north), Data.At(north, 10)), Coluna1 = value, Coluna2 = second };

	private static ShapePonto Point(double north, float value, float second = 0) => new() { Ponto = Data.At(north), Coluna1 = value, Coluna2 = second };

	private static ShapePoligono Polygon(double north, float value, float second = 0) => new() { Poligono = Square(north), Coluna1 = value, Coluna2 = second };

	/// <summary>
	/// A 5-metre square with its first corner at the given northing, listed north-east and then
	/// back.
	/// </summary>
	private static GeoPolygon2D Square(double north) => new(Data.At(north), Data.At(north, 5), Data.At(north + 5, 5), Data.At(north + 5));

	private static InformacaoShapeLinha Lines(double north) => new() { Legenda = Data.Legend(), Linhas = { Line(north, 5) } };

	private static InformacaoShapePonto Points(double north) => new() { Legenda = Data.Legend(), Pontos = { Point(north, 5) } };

	private static InformacaoShapePoligono Polygons(double north) => new() { Legenda = Data.Legend(), Poligonos = { Polygon(north, 5) } };

	private static InformacaoShapePoligono ColumnLayer(ColunaSelecionada coluna) => new()
	{
		Legenda = Data.Legend(),
		Coluna = coluna,
		Poligonos = { new ShapePoligono { Poligono = Square(0), Coluna1 = 1, Coluna2 = 2, Coluna3 = 3, Coluna4 = 4, Coluna5 = 5 } },
	};
}

/// <summary>
/// Reads the shapes the last frame drew, naming each by the metres north of the origin where it starts.
/// </summary>
internal static class Shapes
{
	/// <summary>
	/// Converts metres to scene units: north goes to -x and east to -y, scaled by Data.DataScale.
	/// Shapes.Scene(10) is (-10·DataScale, 0).
	/// </summary>
	public static Vector2 Scene(double north, double east = 0) => new Vector2((float)-north, (float)-east) * Data.DataScale;

	public static List<T> Drawn<T>() => PrimitiveRenderer.DrawnShapes.OfType<T>().ToList();

	/// <summary>
	/// Averages vertex floats 0 and 3 of each polyline and reads the result as an x coordinate.
	/// </summary>
	public static List<int> Lines() => Drawn<Polyline3D>().Select(l => North((l.Vertices![0] + l.Vertices[3]) / 2)).ToList();

	public static List<int> Points() => Drawn<Circle3D>().Select(c => North(c.Position.X)).ToList();

	public static List<int> Polygons() => Drawn<Polygon3D>().Select(p => North(p.Vertices![0])).ToList();

	/// <summary>
	/// The inverse of Scene on x: an x of -10·DataScale gives 10, and rounding absorbs small
	/// offsets.
	/// </summary>
	public static int North(float x) => (int)MathF.Round(-x / Data.DataScale);

	public static void Near(float[] expected, float[] actual, float tolerance = 0.1f)
	{
		Assert.Equal(expected.Length, actual.Length);
		// Lengths must match exactly, and each float must lie within the tolerance of its expected
		// value.
		Assert.All(expected.Zip(actual), pair => Assert.InRange(pair.Second, pair.First - tolerance, pair.First + tolerance));
	}

	public static void LegendSent(Vector4 colour)
	{
		// The legend reaches the shader as uniforms: colour slot 0 must hold the colour, and count
		// must be 1 for a legend of one range.
		var uniforms = PrimitiveRenderer.GetTriangleLinearLegendShader().Uniforms;
		Assert.Equal(colour, uniforms[ShaderString.GetColor(0)]);
		Assert.Equal(1, uniforms["count"]);
	}
}
