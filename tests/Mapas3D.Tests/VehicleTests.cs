/*
 * Drives a Mapa3DComponent through vehicle changes and checks the arrow entities it keeps in the
 * scene. The tests expect one visible arrow per vehicle, placed and turned from the vehicle's
 * status, and coloured and carrying the camera when the vehicle is selected. Each test changes the
 * bound data, then pumps frames through Host before it reads the scene.
 */
using System.Collections.ObjectModel;
using System.Numerics;
using Arch.Core;
using Arch.Core.Extensions;
using Avalonia.Headless.XUnit;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;
using Solribex.Apresentacao.Engine3D.SceneComponents.Systems;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.Mapas3D.Avalonia;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Xunit;

namespace Mapas3D.Tests;

public class VehicleTests
{
	/// <summary>
	/// Arrow albedo in RGBA: Default marks unselected vehicles and Selected marks the selected one,
	/// and both are compared exactly, without tolerance.
	/// </summary>
	private static readonly Vector4 Default = new(0.8f, 0.058973f, 0.033046f, 1);
	private static readonly Vector4 Selected = new(0.033046f, 0.058973f, 0.8f, 1);

	internal static List<Entity> Arrows() => Read.Named("Arrow").Where(Read.Visible).ToList();

	[AvaloniaFact]
	public void VehiclesAreAddedMovedTurnedAndRemoved()
	{
		var first = Data.Vehicle(1, Data.Origin);
		var vehicles = new ObservableCollection<DispositivoTrabalhando> { first };
		Host.Show(new Mapa3DComponent { Veiculos = vehicles });

		var second = Data.Vehicle(2, Data.At(10, 5), heading: 0);
		vehicles.Add(second);
		Host.Frame(2);
		var arrows = Arrows();
		Assert.Equal(2, arrows.Count);
		Near.Equal(Vector3.Zero, Read.Position(arrows[0]));
		// Data.At(10, 5) is expected near (-3, 0, -1.5), and heading 0 is expected to give a yaw
		// of π/2.
		Near.Equal(new Vector3(-3, 0, -1.5f), Read.Position(arrows[1]), 0.1f);
		Near.Equal(Quaternion.CreateFromYawPitchRoll(MathF.PI / 2, 0, 0), Rotation(arrows[1]));

		// Replacing Status moves the existing arrow: At(-5) with heading 180 is expected at (1.5,
		// 0, 0) with a yaw of -π/2.
		second.Status = new() { StatusSensorPosicao = { Posicao = Data.At(-5), Heading = new ArcDegree(180) } };
		Host.Frame(2);
		Near.Equal(new Vector3(1.5f, 0, 0), Read.Position(arrows[1]), 0.1f);
		Near.Equal(Quaternion.CreateFromYawPitchRoll(-MathF.PI / 2, 0, 0), Rotation(arrows[1]));

		vehicles.Remove(first);
		Host.Frame();
		// Removing a vehicle drops only its arrow, and the other arrow keeps the same entity and
		// is the only one the render system still draws.
		Assert.Equal([arrows[1]], Arrows());
		Assert.Equal([arrows[1]], RenderSystem.DrawnEntities);

		vehicles.Clear();
		Host.Frame();
		Assert.Empty(Arrows());
	}

	[AvaloniaFact]
	public void APositionForAVehicleWithoutAnArrowIsSkippedAndTheArrowTakesTheCurrentOne()
	{
		var vehicles = new ObservableCollection<DispositivoTrabalhando> { Data.Vehicle(1, Data.Origin) };
		var window = Host.Show(new Mapa3DComponent { Veiculos = vehicles });

		var second = Data.Vehicle(2, Data.At(10, 5));
		vehicles.Add(second);
		// The status is set before any frame has built the second arrow, so the arrow must start
		// from this status and not from the one the vehicle was created with.
		second.Status = new() { StatusSensorPosicao = { Posicao = Data.At(-5), Heading = new ArcDegree(180) } };
		Host.Frame(2);
		var arrow = Arrows()[1];
		Near.Equal(new Vector3(1.5f, 0, 0), Read.Position(arrow), 0.1f);
		Near.Equal(Quaternion.CreateFromYawPitchRoll(-MathF.PI / 2, 0, 0), Rotation(arrow));

		// After the window closes, a later status change must get through a frame without
		// throwing.
		window.Close();
		second.Status = new() { StatusSensorPosicao = { Posicao = Data.At(20) } };
		Host.Frame();
	}

	[AvaloniaFact]
	public void SelectingAVehicleColoursItsArrowResetsThePreviousAndCarriesTheCamera()
	{
		var first = Data.Vehicle(1, Data.Origin);
		var second = Data.Vehicle(2, Data.At(10, 5));
		var map = new Mapa3DComponent { Veiculos = [first, second], SelectedVehicle = first };
		Host.Show(map);
		var arrows = Arrows();
		var camera = Read.Scene.MainCamera;
		Assert.Equal(Selected, Read.Albedo(arrows[0]));
		Assert.Equal([camera], Read.Children(arrows[0]));

		map.SelectedVehicle = second;
		Host.Frame();
		Assert.Equal(Default, Read.Albedo(arrows[0]));
		Assert.Equal(Selected, Read.Albedo(arrows[1]));
		Assert.Empty(Read.Children(arrows[0]));
		Assert.Equal([camera], Read.Children(arrows[1]));
		// The camera, now a child of the selected arrow, is expected at an offset of (0, 6, 10)
		// from it in world space.
		Near.Equal(Read.Position(arrows[1]) + new Vector3(0, 6, 10), camera.Get<TransformComponent>().worldTransform.Position);
	}

	[AvaloniaFact]
	public void AReplacedVehicleANewVeiculosOrOneAddedOutsideItSwapsTheArrows()
	{
		var (first, second, third) = (Data.Vehicle(1, Data.Origin), Data.Vehicle(2, Data.At(10)), Data.Vehicle(3, Data.At(20)));
		var vehicles = new ObservableCollection<DispositivoTrabalhando> { first, second };
		var map = new Mapa3DComponent { Veiculos = vehicles };
		Host.Show(map);

		// Replacing by indexer swaps the arrow, and moving third to 30 shows that the new arrow
		// follows it, which gives norths 10 and 30.
		vehicles[0] = third;
		third.Status = new() { StatusSensorPosicao = { Posicao = Data.At(30) } };
		Host.Frame(2);
		Assert.Equal([10, 30], Norths());

		// A new Veiculos replaces every arrow, and AddVehicle adds an arrow for a vehicle outside
		// that collection.
		map.Veiculos = [second];
		map.AddVehicle(first);
		Host.Frame(2);
		Assert.Equal([10, 0], Norths());
	}

	private static List<int> Norths() => Arrows().Select(a => Shapes.North(Read.Position(a).X)).ToList();

	private static Quaternion Rotation(Entity entity) => entity.Get<TransformComponent>().localTransform.Rotation;
}
