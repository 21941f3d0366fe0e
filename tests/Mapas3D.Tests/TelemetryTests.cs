/*
 * Headless tests for telemetry and alarm layers. Each DispositivoTrabalhandoPorAplicacao on the
 * map gets four point layers and four triangle layers, one per reading list. These layers draw the
 * list's readings with the value of the collection's selected sensor. Tests add, remove and
 * replace devices and readings and change Visivel, Legenda, IdentidadeSensor, GeometryCount and
 * UpdateDistance. Readings are also fed through the Atualize methods and AddPolygonImutable. The
 * last frame's submissions are then read through Batches, and Readings builds the messages near
 * the origin.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Numerics;
using Avalonia.Headless.XUnit;
using Solribex.Apresentacao.Engine3D.Renderer;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.Mapas3D.Avalonia;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;
using Xunit;

namespace Mapas3D.Tests;

public class TelemetryTests
{
	/// <summary>
	/// Expected summaries for one OneOfEach device. 4x12 and 6x12 come from readings with two
	/// geometries of 6 vertices each, and the false section of the value-1 reading adds nothing.
	/// </summary>
	private static readonly string[] OneOfEachQuads = ["1x6", "2x6", "3x6", "4x12"];
	private static readonly string[] OneOfEachPoints = ["5x6", "6x12", "7x6", "8x6"];

	[AvaloniaFact]
	public void TheReadingsNearestToTheSelectedVehicleAreDrawn()
	{
		var device = Data.Device(1);
		// Readings at north 0, 60 and 90 with the vehicle at 100: GeometryCount 2 keeps 90 then
		// 60, nearest first, and leaves 0 out.
		foreach (var north in new[] { 0, 60, 90 })
			device.ColecaoTelemetriaPontual.Telemetrias.Add(Readings.Pontual(device, north, 5));
		var vehicle = Data.Vehicle(1, Data.At(100));
		Host.Show(new Mapa3DComponent { Veiculos = [vehicle], DispositivosTrabalhandoPorAplicacao = [device], SelectedVehicle = vehicle, GeometryCount = 2 });
		Host.Frame(2);

		Assert.Equal([90, 60], Batches.Norths(0));
	}

	[AvaloniaFact]
	public void AtualizePlotsTheReadingsOfDevicesInTheTaskWithTheirCollectionsSensorAndDropsOthers()
	{
		var device = Data.Device(1);
		// The Pontual collection follows Other, so values for Data.Sensor must not be plotted in
		// that layer.
		device.ColecaoTelemetriaPontual.IdentidadeSensor = Readings.Other;
		var (map, devices) = Readings.Show();
		devices.Add(device);
		Host.Frame(2);

		foreach (var codigo in new[] { 1, 2 })
		{
			var identidade = Data.Reading(Data.Device(codigo));
			map.AtualizeTelemetriaPontualResumida(new TelemetriaPontualResumida { Identidade = identidade, ColecaoValorSensor = Readings.Values(6), Geometria = { Data.At(0), Data.At(10) } });
			map.AtualizeApontamentoAlarme(new ApontamentoAlarme { Identidade = identidade, ColecaoValorSensor = Readings.Values(7), Geometria = Data.At(0) });
			map.AtualizeApontamentoAlarmeResumido(new ApontamentoAlarmeResumido { Identidade = identidade, Valor = 8, Geometria = Data.At(20) });
		}
		Host.Frame(2);

		// Only device 1 is on the map, so readings sent for device 2 are dropped. The first point
		// layer stays empty because no Pontual reading was sent.
		Assert.Equal(["", "6x12", "7x6", "8x6"], Batches.Points());
		Assert.Equal([0, 10], Batches.Norths(1));
		Assert.Equal([20], Batches.Norths(3));
	}

	[AvaloniaFact]
	public void AReadingOfADeviceWithoutLayersIsDroppedAndFramesGoOn()
	{
		var device = Data.Device(1);
		var (map, devices) = Readings.Show();
		devices.Add(device);
		Host.Frame(2);

		// The reading belongs to device 2, which has no layers, so it is dropped and later frames
		// still draw device 1's readings.
		map.AddPolygonImutable(Readings.OneOfEach(Data.Device(2)).ColecaoTelemetriaContinuaResumida.Telemetrias[0]);
		Host.Frame(2);
		device.ColecaoTelemetriaPontual.Telemetrias.Add(Readings.Pontual(device, 0, 5));
		Host.Frame(2);

		Assert.Equal(["", "", "", ""], Batches.Triangles());
		Assert.Equal(["5x6", "", "", ""], Batches.Points());
	}

	[AvaloniaFact]
	public void DevicesInTheAssignedListAreDrawnAndFollowedOnceWhateverVeiculosHolds()
	{
		var first = Data.Device(1);
		first.ColecaoApontamentoAlarme.Alarmes.Add(new() { Identidade = Data.Reading(first), ColecaoValorSensor = Readings.Values(7), Geometria = Data.At(0) });
		var second = Data.Device(2);
		second.ColecaoTelemetriaPontual.Telemetrias.Add(Readings.Pontual(second, 0, 5));
		var map = new Mapa3DComponent { Veiculos = [Data.Vehicle(1, Data.Origin)], DispositivosTrabalhandoPorAplicacao = [first, second], GeometryCount = 10 };
		Host.Show(map);

		second.ColecaoTelemetriaPontual.Telemetrias.Add(Readings.Pontual(second, 10, 6));
		Host.Frame(2);
		// With two devices the submissions go layer by layer, first device then second. 5 and 6
		// are the second device's Pontual readings, and the 6 added after showing is followed
		// once, not twice. 7 is the first device's alarm.
		Assert.Equal(["", "5x6 6x6", "", "", "7x6", "", "", ""], Batches.Points());

		// After the list is reassigned, readings added to the first device are no longer followed.
		map.DispositivosTrabalhandoPorAplicacao = [second];
		Host.Frame(2);
		first.ColecaoTelemetriaPontual.Telemetrias.Add(Readings.Pontual(first, 0, 8));
		second.ColecaoTelemetriaPontual.Telemetrias.Add(Readings.Pontual(second, 20, 9));
		Host.Frame(2);
		Assert.Equal(["5x6 6x6 9x6", "", "", ""], Batches.Points());
	}

	[AvaloniaFact]
	public void EveryKindOfReadingHeldOrAddedLaterIsDrawnInItsLayerWithTheValueOfItsCollectionsSensor()
	{
		var device = Readings.OneOfEach(Data.Device(1));
		var (_, devices) = Readings.Show();
		devices.Add(device);
		Host.Frame(2);
		Assert.Equal(OneOfEachQuads, Batches.Triangles());
		Assert.Equal(OneOfEachPoints, Batches.Points());

		// Adding a second reading to every list doubles each vertex count.
		Readings.OneOfEach(device);
		Host.Frame(2);
		Assert.Equal(["1x12", "2x12", "3x12", "4x24"], Batches.Triangles());
		Assert.Equal(["5x12", "6x24", "7x12", "8x12"], Batches.Points());
	}

	[AvaloniaFact]
	public void RemovingAReadingLeavesTheLayerAndClearingAListEmptiesIt()
	{
		var device = Readings.OneOfEach(Data.Device(1));
		var (_, devices) = Readings.Show();
		devices.Add(device);
		Host.Frame(2);

		// Removing a reading is expected to leave what the layer already drew, whereas Clear
		// empties every layer.
		foreach (var list in Readings.Lists(device))
			list.RemoveAt(0);
		Host.Frame(2);
		Assert.Equal(OneOfEachQuads, Batches.Triangles());
		Assert.Equal(OneOfEachPoints, Batches.Points());

		foreach (var list in Readings.Lists(device))
			list.Clear();
		Host.Frame(2);
		Assert.Equal(["", "", "", ""], Batches.Triangles());
		Assert.Equal(["", "", "", ""], Batches.Points());
	}

	[AvaloniaFact]
	public void VisivelHidesAndShowsALayerAlsoWhenSetBeforeTheLayerIsBuilt()
	{
		var device = Readings.OneOfEach(Data.Device(1));
		var (_, devices) = Readings.Show();
		devices.Add(device);
		// Visivel is set to false before any frame has built the layer, and that layer still sends
		// no submission.
		device.ColecaoTelemetriaPontual.Visivel = false;
		Host.Frame(2);
		Assert.Equal(["6x12", "7x6", "8x6"], Batches.Points());

		device.ColecaoTelemetriaPontual.Visivel = true;
		device.ColecaoTelemetriaContinua.Visivel = false;
		Host.Frame(2);
		Assert.Equal(OneOfEachPoints, Batches.Points());
		Assert.Equal(["2x6", "3x6", "4x12"], Batches.Triangles());
	}

	[AvaloniaFact]
	public void ANewLegendRebuildsTheLayerSoTheOldItemsAreGoneThoughTheVehicleStoodStill()
	{
		var device = Readings.OneOfEach(Data.Device(1));
		var (_, devices) = Readings.Show(updateDistance: 100);
		devices.Add(device);
		Host.Frame(2);
		// The two Continua layers are skipped. With the default legend, line widths are 1 and
		// point sides 0.3. A legend of size 5 makes them 5 and 1.5, although UpdateDistance 100
		// keeps the vehicle from causing a new query.
		Assert.Equal([1f, 1f], Batches.Widths().Skip(2));
		Assert.Equal([0.3f, 0.3f, 0.3f, 0.3f], Batches.PointSizes());

		var legend = new LegendWithPaint(new ColorRange(0, 100, new Paint(5, new Color(0, 0, 255, 255))));
		device.ColecaoTelemetriaIntermitente.Legenda = legend;
		device.ColecaoTelemetriaIntermitenteResumida.Legenda = legend;
		device.ColecaoTelemetriaPontual.Legenda = legend;
		device.ColecaoTelemetriaPontualResumida.Legenda = legend;
		device.ColecaoApontamentoAlarme.Legenda = legend;
		device.ColecaoApontamentoAlarmeResumido.Legenda = legend;
		Host.Frame(2);
		Assert.Equal([5f, 5f], Batches.Widths().Skip(2));
		Assert.Equal([1.5f, 1.5f, 1.5f, 1.5f], Batches.PointSizes());
		Assert.Equal(OneOfEachPoints, Batches.Points());
	}

	[AvaloniaFact]
	public void ANewSensorRebuildsTheLayerWithItsValuesThoughTheVehicleStoodStill()
	{
		var device = Readings.OneOfEach(Data.Device(1));
		var (_, devices) = Readings.Show(updateDistance: 100);
		devices.Add(device);
		Host.Frame(2);

		device.ColecaoTelemetriaContinua.IdentidadeSensor = Readings.Other;
		device.ColecaoTelemetriaContinuaResumida.IdentidadeSensor = Readings.Other;
		device.ColecaoTelemetriaIntermitente.IdentidadeSensor = Readings.Other;
		device.ColecaoTelemetriaIntermitenteResumida.IdentidadeSensor = Readings.Other;
		device.ColecaoTelemetriaPontual.IdentidadeSensor = Readings.Other;
		device.ColecaoTelemetriaPontualResumida.IdentidadeSensor = Readings.Other;
		device.ColecaoApontamentoAlarme.IdentidadeSensor = Readings.Other;
		device.ColecaoApontamentoAlarmeResumido.IdentidadeSensor = Readings.Other;
		Host.Frame(2);
		Assert.Equal(["99x6", "99x6", "99x6", "99x12"], Batches.Triangles());
		// The AlarmeResumido reading carries its Valor of 8 directly, so switching sensors leaves
		// it unchanged.
		Assert.Equal(["99x6", "99x12", "99x6", "8x6"], Batches.Points());
	}

	[AvaloniaFact]
	public void GeometryCountAndUpdateDistanceReachTheLayersThatExist()
	{
		var device = Data.Device(1);
		foreach (var north in new[] { 0, 10, 20 })
			device.ColecaoTelemetriaPontual.Telemetrias.Add(Readings.Pontual(device, north, 5));
		var vehicle = Data.Vehicle(1, Data.At(0));
		var (map, devices) = Readings.Show();
		map.Veiculos = [vehicle];
		map.SelectedVehicle = vehicle;
		map.GeometryCount = 3;
		devices.Add(device);
		Host.Frame(2);
		Assert.Equal([0, 10, 20], Batches.Norths(0));

		// Lowering GeometryCount to 1 keeps only the reading at 0, where the vehicle stands.
		map.GeometryCount = 1;
		Host.Frame(2);
		Assert.Equal([0], Batches.Norths(0));

		// With UpdateDistance 100, a move to north 20 stays under 30, so the old result is reused.
		// A move to 150 queries again and finds 20 nearest.
		map.UpdateDistance = 100;
		vehicle.Status = new() { StatusSensorPosicao = { Posicao = Data.At(20) } };
		Host.Frame(2);
		Assert.Equal([0], Batches.Norths(0));

		vehicle.Status = new() { StatusSensorPosicao = { Posicao = Data.At(150) } };
		Host.Frame(2);
		Assert.Equal([20], Batches.Norths(0));
	}

	[AvaloniaFact]
	public void GeometryCountAndUpdateDistanceSetRightAfterADeviceIsAddedApplyToItsLayers()
	{
		var device = Data.Device(1);
		foreach (var north in new[] { 0, 10 })
			device.ColecaoTelemetriaPontual.Telemetrias.Add(Readings.Pontual(device, north, 5));
		var (map, devices) = Readings.Show();
		devices.Add(device);
		// Both settings are changed before any frame has built the device's layers, and they must
		// still apply.
		map.GeometryCount = 1;
		map.UpdateDistance = 100;
		Host.Frame(2);

		Assert.Equal([0], Batches.Norths(0));
	}

	[AvaloniaFact]
	public void RemovingOrClearingDevicesDropsTheirLayers()
	{
		var first = Data.Device(1);
		first.ColecaoTelemetriaPontual.Telemetrias.Add(Readings.Pontual(first, 0, 5));
		var second = Data.Device(2);
		second.ColecaoTelemetriaPontual.Telemetrias.Add(Readings.Pontual(second, 0, 6));
		var (_, devices) = Readings.Show();
		devices.Add(first);
		devices.Add(second);
		Host.Frame(2);
		// Two devices give eight point submissions, layer by layer: 5 for the first device's
		// Pontual layer and 6 for the second's.
		Assert.Equal(["5x6", "6x6", "", "", "", "", "", ""], Batches.Points());

		devices.Remove(first);
		Host.Frame(2);
		Assert.Equal(["6x6", "", "", ""], Batches.Points());

		// After Clear no layers remain, and a reading added to a removed device is not followed.
		devices.Clear();
		second.ColecaoTelemetriaPontual.Telemetrias.Add(Readings.Pontual(second, 0, 7));
		Host.Frame(2);
		Assert.Empty(Batches.Points());
		Assert.Empty(Batches.Triangles());
	}

	[AvaloniaFact]
	public void AReplacedDeviceGetsFreshLayersAndTheOldOneIsNoLongerFollowed()
	{
		var old = Data.Device(1);
		old.ColecaoTelemetriaPontual.Telemetrias.Add(Readings.Pontual(old, 0, 5));
		var (_, devices) = Readings.Show();
		devices.Add(old);
		Host.Frame(2);

		var device = Data.Device(2);
		// The replacement starts with empty layers, and only its own later readings are drawn.
		devices[0] = device;
		Host.Frame(2);
		Assert.Equal(["", "", "", ""], Batches.Points());

		old.ColecaoTelemetriaPontual.Telemetrias.Add(Readings.Pontual(old, 0, 7));
		device.ColecaoTelemetriaPontual.Telemetrias.Add(Readings.Pontual(device, 0, 6));
		Host.Frame(2);
		Assert.Equal(["6x6", "", "", ""], Batches.Points());
	}
}

/// <summary>
/// Telemetry and alarm messages around Data.Origin. Each carries 99 for Other before its value for Data.Sensor.
/// </summary>
internal static class Readings
{
	/// <summary>
	/// A second sensor identity; every reading carries 99 for it.
	/// </summary>
	public static readonly IdentidadeSensor Other = new() { Codigo = 2 };

	/// <summary>
	/// Two sensor values per reading: 99 for Other and the given value for the default sensor of
	/// Data.Value.
	/// </summary>
	public static ColecaoValorSensor Values(float value) => new() { ListaSensores = { Data.Value(99, Other), Data.Value(value) } };

	public static TelemetriaPontual Pontual(DispositivoTrabalhandoPorAplicacao device, double north, float value) =>
		new() { Identidade = Data.Reading(device), ColecaoValorSensor = Values(value), Geometria = Data.At(north) };

	/// <summary>
	/// Adds one reading to each of the eight lists, valued 1 to 8 in the order the map draws the layers; the section
	/// with Status false (valued 9) is not to be drawn.
	/// </summary>
	public static DispositivoTrabalhandoPorAplicacao OneOfEach(DispositivoTrabalhandoPorAplicacao device)
	{
		var identidade = Data.Reading(device);
		// The Status false section, valued 9, must not appear in any batch.
		device.ColecaoTelemetriaContinua.Telemetrias.Add(new()
		{
			Identidade = identidade,
			Secoes = { new() { Status = true, ColecaoValorSensor = Values(1), Geometria = Square(0) }, new() { Status = false, ColecaoValorSensor = Values(9), Geometria = Square(10) } },
		});
		device.ColecaoTelemetriaContinuaResumida.Telemetrias.Add(new() { Identidade = identidade, MediaSensoresSecao = Values(2), Geometria = Square(0) });
		device.ColecaoTelemetriaIntermitente.Telemetrias.Add(new() { Identidade = identidade, ColecaoValorSensor = Values(3), Geometria = Edge(0) });
		device.ColecaoTelemetriaIntermitenteResumida.Telemetrias.Add(new() { Identidade = identidade, ColecaoValorSensor = Values(4), Geometria = { Edge(0), Edge(10) } });
		device.ColecaoTelemetriaPontual.Telemetrias.Add(Pontual(device, 0, 5));
		device.ColecaoTelemetriaPontualResumida.Telemetrias.Add(new() { Identidade = identidade, ColecaoValorSensor = Values(6), Geometria = { Data.At(0), Data.At(10) } });
		device.ColecaoApontamentoAlarme.Alarmes.Add(new() { Identidade = identidade, ColecaoValorSensor = Values(7), Geometria = Data.At(0) });
		device.ColecaoApontamentoAlarmeResumido.Alarmes.Add(new() { Identidade = identidade, Valor = 8, Geometria = Data.At(0) });
		return device;
	}

	/// <summary>
	/// The eight lists in the same order OneOfEach fills them.
	/// </summary>
	public static IList[] Lists(DispositivoTrabalhandoPorAplicacao device) =>
	[
		device.ColecaoTelemetriaContinua.Telemetrias, device.ColecaoTelemetriaContinuaResumida.Telemetrias,
		device.ColecaoTelemetriaIntermitente.Telemetrias, device.ColecaoTelemetriaIntermitenteResumida.Telemetrias,
		device.ColecaoTelemetriaPontual.Telemetrias, device.ColecaoTelemetriaPontualResumida.Telemetrias,
		device.ColecaoApontamentoAlarme.Alarmes, device.ColecaoApontamentoAlarmeResumido.Alarmes,
	];

	/// <summary>
	/// A shown map whose devices are added afterwards, so that it follows their collections.
	/// </summary>
	public static (Mapa3DComponent Map, ObservableCollection<DispositivoTrabalhandoPorAplicacao> Devices) Show(float updateDistance = 0)
	{
		var devices = new ObservableCollection<DispositivoTrabalhandoPorAplicacao>();
		// GeometryCount 10 leaves room for every reading these tests add.
		var map = new Mapa3DComponent { DispositivosTrabalhandoPorAplicacao = devices, GeometryCount = 10, UpdateDistance = updateDistance };
		Host.Show(map);
		return (map, devices);
	}

	private static GeoPolygon2D Square(double north) => new(Data.At(north), Data.At(north, 5), Data.At(north + 5, 5), Data.At(north + 5));

	private static GeoEdge2D Edge(double north) => new(Data.At(north), Data.At(north, 5));
}

/// <summary>
/// Reads what the telemetry layers sent in the last frame: one submission per visible layer, in the order the map
/// draws them. Points are 6 vertices of (x, y, u, v, value); quads, polygons and polylines are vertices of (x, y, value).
/// </summary>
internal static class Batches
{
	private static IReadOnlyList<float[]> PointBatch => PrimitiveRenderer.GetCircleBatchWithLegend().Submissions;

	private static IReadOnlyList<float[]> TriangleBatch => PrimitiveRenderer.GetTriangleBatchWithLegend().Submissions;

	public static List<string> Points() => PointBatch.Select(f => Summary(f, 5)).ToList();

	public static List<string> Triangles() => TriangleBatch.Select(f => Summary(f, 3)).ToList();

	/// <summary>
	/// The side of each layer's first point square.
	/// </summary>
	public static List<float> PointSizes() => PointBatch.Select(f => MathF.Round(f[5] - f[0], 2)).ToList();

	/// <summary>
	/// The width of each layer's first quad or polyline segment.
	/// </summary>
	public static List<float> Widths() => TriangleBatch.Select(f => MathF.Round(Vector2.Distance(new(f[0], f[1]), new(f[3], f[4])), 2)).ToList();

	/// <summary>
	/// Each point takes 30 floats, and floats 0 and 10 are the x of its first and third vertices.
	/// Their average is the centre, which Shapes.North turns into metres.
	/// </summary>
	public static List<int> Norths(int layer) =>
		Enumerable.Range(0, PointBatch[layer].Length / 30).Select(i => Shapes.North((PointBatch[layer][i * 30] + PointBatch[layer][i * 30 + 10]) / 2)).ToList();

	/// <summary>
	/// "value x vertices" for each value sent, such as "5x6" for one point valued 5.
	/// </summary>
	private static string Summary(float[] floats, int stride) =>
		string.Join(" ", Enumerable.Range(0, floats.Length / stride).GroupBy(i => floats[i * stride + stride - 1]).Select(g => $"{g.Key}x{g.Count()}"));
}
