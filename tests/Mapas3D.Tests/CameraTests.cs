/*
 * Headless Avalonia tests of how Mapa3DComponent moves its main camera in response to drag, wheel,
 * ZoomIn, ZoomOut and ChangeView. Each test shows a map through Host.Show, feeds it input, calls
 * Host.Frame or Animate, and then reads the camera's local position from the current scene through
 * Read. Expected positions are derived from two poses: the starting perspective pose and the
 * top-down pose. A selected vehicle, a running view animation or a camera looking level with the
 * ground each make some of this input do nothing.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Numerics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.Mapas3D.Avalonia;
using Xunit;
using Vector = Avalonia.Vector;

namespace Mapas3D.Tests;

public class CameraTests
{
	/// <summary>
	/// The camera position on a freshly shown map. ZoomInScalesByNineTenthsAndZoomOutByElevenTenths
	/// scales from this value.
	/// </summary>
	private static readonly Vector3 Perspective = new(0, 6, 10);
	/// <summary>
	/// The pose that ends a switch to the top-down view, compared exactly once the animation is
	/// over.
	/// </summary>
	private static readonly Vector3 TopDown = new(0, 20, 0.1f);

	private static Vector3 CameraPosition => Read.Position(Read.Scene.MainCamera);

	[AvaloniaFact]
	public void DragPansAndWheelZooms()
	{
		var window = Host.Show(new Mapa3DComponent());

		// A drag of (20, 10) pixels moves the camera half a unit per pixel, opposite to the drag,
		// along x and z. That takes it from (0, 6, 10) to (-10, 6, 5).
		Drag(window, 20, 10);
		Assert.Equal(new Vector3(-10, 6, 5), CameraPosition);

		// One wheel notch moves the camera 0.6 units against the direction (0, 6, 13). Near.Equal
		// is used here because normalizing leaves inexact floats.
		window.MouseWheel(new Point(400, 300), new Vector(0, 1));
		Near.Equal(new Vector3(-10, 6, 5) - 0.6f * Vector3.Normalize(new Vector3(0, 6, 13)), CameraPosition);
	}

	[AvaloniaFact]
	public void DragAndWheelAreIgnoredWhileAVehicleIsSelected()
	{
		// A vehicle is selected from the start, so the whole test expects the camera to stay on
		// Perspective.
		var vehicle = Data.Vehicle(1, Data.Origin);
		var window = Host.Show(new Mapa3DComponent { Veiculos = [vehicle], SelectedVehicle = vehicle });

		Drag(window, 20, 10);
		window.MouseWheel(new Point(400, 300), new Vector(0, 1));

		Assert.Equal(Perspective, CameraPosition);
	}

	[AvaloniaFact]
	public void RemovingTheSelectedVehicleOrEveryVehicleDropsTheSelectionSoFramesGoOnAndDragPansAgain()
	{
		var (first, second) = (Data.Vehicle(1, Data.Origin), Data.Vehicle(2, Data.At(10, 5)));
		var vehicles = new ObservableCollection<DispositivoTrabalhando> { first, second };
		var map = new Mapa3DComponent { Veiculos = vehicles, SelectedVehicle = first };
		var window = Host.Show(map);

		// Removing the selected vehicle from the observable collection has to clear the selection.
		// Two frames later a drag pans again, by (10, 0, 5).
		vehicles.Remove(first);
		Host.Frame(2);
		Drag(window, 20, 10);
		Assert.Equal(Perspective - new Vector3(10, 0, 5), CameraPosition);

		// After the collection is cleared, the second drag adds another (10, 0, 5) to the first
		// pan, giving (20, 0, 10). The camera is not reset in between.
		map.SelectedVehicle = second;
		Host.Frame();
		vehicles.Clear();
		Host.Frame(2);
		Drag(window, 20, 10);
		Assert.Equal(Perspective - new Vector3(20, 0, 10), CameraPosition);
	}

	[AvaloniaFact]
	public void ZoomInScalesByNineTenthsAndZoomOutByElevenTenths()
	{
		var map = new Mapa3DComponent();
		Host.Show(map);

		// (0, 6, 10) becomes (0, 5.4, 9). ZoomOut then gives (0, 5.94, 9.9), so one zoom in
		// followed by one zoom out leaves 0.99 of the starting distance.
		map.ZoomIn();
		Assert.Equal(Perspective * 0.9f, CameraPosition);

		map.ZoomOut();
		Assert.Equal(Perspective * 0.9f * 1.1f, CameraPosition);
	}

	[AvaloniaFact]
	public void ChangeViewEndsExactlyOnTheTopDownPoseAndBackOnTheZoomedPerspective()
	{
		var map = new Mapa3DComponent();
		Host.Show(map);
		map.ZoomIn();

		// Setting PerspectiveMode to false starts the same animation as ChangeView. Coming back
		// ends on the zoomed pose, so the zoom survives the round trip.
		map.PerspectiveMode = false;
		Animate();
		Assert.Equal(TopDown, CameraPosition);

		map.ChangeView();
		Animate();
		Assert.Equal(Perspective * 0.9f, CameraPosition);
	}

	[AvaloniaFact]
	public void ZoomAndChangeViewAreIgnoredWhileTheViewAnimates()
	{
		var map = new Mapa3DComponent();
		Host.Show(map);

		// One frame into the animation, both zooms and the second ChangeView must have no effect.
		// The view still ends exactly on TopDown, neither reversed nor scaled.
		map.ChangeView();
		Host.Frame();
		map.ZoomIn();
		map.ZoomOut();
		map.ChangeView();
		Animate();

		Assert.Equal(TopDown, CameraPosition);
	}

	[AvaloniaFact]
	public void WheelIsIgnoredWhileTheCameraLooksLevelWithTheGround()
	{
		var map = new Mapa3DComponent();
		var window = Host.Show(map);
		// 160 zoom-ins scale the pose by 0.9^160, about 5e-8. A ChangeView round trip then runs
		// before the wheel, and the test asserts that the wheel leaves the resulting position
		// unchanged.
		for (var i = 0; i < 160; i++)
			map.ZoomIn();
		map.ChangeView();
		Animate();
		map.ChangeView();
		Animate();
		var level = CameraPosition;

		window.MouseWheel(new Point(400, 300), new Vector(0, 1));
		Assert.Equal(level, CameraPosition);
	}

	/// <summary>
	/// Presses at (400, 300), makes a single move by (dx, dy) with the left button held, then
	/// releases, so the map sees exactly one drag delta of (dx, dy).
	/// </summary>
	private static void Drag(Window window, double dx, double dy)
	{
		window.MouseDown(new Point(400, 300), MouseButton.Left);
		window.MouseMove(new Point(400 + dx, 300 + dy), RawInputModifiers.LeftMouseButton);
		window.MouseUp(new Point(400 + dx, 300 + dy), MouseButton.Left);
	}

	/// <summary>
	/// Calls Host.Frame about every 20 ms for 800 ms of wall-clock time, giving a view animation
	/// time to end before the test asserts.
	/// </summary>
	private static void Animate()
	{
		var clock = Stopwatch.StartNew();
		while (clock.ElapsedMilliseconds < 800)
		{
			Thread.Sleep(20);
			Host.Frame();
		}
	}
}
