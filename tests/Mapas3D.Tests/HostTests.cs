/*
 * Headless UI tests that show a Mapa3DComponent through Host, advance it with Host.Frame and
 * inspect the scene through Read and RenderSystem.DrawnEntities. Each test shows a fresh map
 * first, then changes the map or its window and checks the scene after frames have run. A
 * visibility change is the exception, since it is read straight away. Near gives tolerant equality
 * for vectors and rotations and is used by the other map test files too.
 */
using System.Numerics;
using Arch.Core;
using Arch.Core.Extensions;
using Avalonia.Headless.XUnit;
using Solribex.Apresentacao.Engine3D;
using Solribex.Apresentacao.Engine3D.Renderer;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;
using Solribex.Apresentacao.Engine3D.SceneComponents.Systems;
using Solribex.Maquina.Cadastro.Mapas3D.Avalonia;
using Xunit;
using Color = Avalonia.Media.Color;

namespace Mapas3D.Tests;

public class HostTests
{
	[AvaloniaFact]
	public void AWindowShowsTheMapDrawsEachFrameResizesAndDisposesOnClose()
	{
		var map = new Mapa3DComponent { Veiculos = [] };
		var window = Host.Show(map);

		// Before any vehicle is added, each of these template entities exists exactly once and is
		// hidden.
		foreach (var name in new[] { "Arrow", "Implement", "MarkA", "MarkB", "Flag" })
			Assert.False(Read.Visible(Assert.Single(Read.Named(name))));
		var camera = Read.Scene.MainCamera;
		Assert.Equal("Camera", Read.Name(camera));
		Assert.Equal(new Vector3(0, 6, 10), camera.Get<TransformComponent>().worldTransform.Position);
		Assert.Equal(Color.FromRgb(22, 22, 22), RendererCommand.ClearColor);

		// Once the vehicle is added, the checks below look at the one visible Arrow among all
		// entities of that name.
		map.Veiculos.Add(Data.Vehicle(1, Data.Origin, heading: 0));
		Host.Frame(2);
		var arrow = Read.Named("Arrow").Single(Read.Visible);
		Assert.Equal([arrow], RenderSystem.DrawnEntities);
		// A heading of 0 is expected to become a quarter-turn yaw of π/2.
		Near.Equal(Quaternion.CreateFromYawPitchRoll(MathF.PI / 2, 0, 0), arrow.Get<TransformComponent>().worldTransform.Rotation);

		// Setting the width to 400 is expected to double M11, so the aspect ratio the camera sees
		// halves; the check is to four decimal places.
		var wide = Projection(camera);
		window.Width = 400;
		Host.Frame(2);
		Assert.Equal(2 * wide.M11, Projection(camera).M11, 4);

		// Closing the window is expected to tear the scene down, so nothing is drawn afterwards.
		window.Close();
		Assert.Empty(RenderSystem.DrawnEntities);
	}

	[AvaloniaFact]
	public void ChangeCursorCyclesTheArrowTemplateVisibility()
	{
		var map = new Mapa3DComponent();
		Host.Show(map);
		var arrow = Assert.Single(Read.Named("Arrow"));

		// Visibility is recorded after each call without running a frame: hidden on the first two
		// calls and shown on the third.
		var seen = new List<bool>();
		for (var i = 0; i < 3; i++)
		{
			map.ChangeCursor();
			seen.Add(Read.Visible(arrow));
		}

		Assert.Equal([false, false, true], seen);
		Host.Frame();
		Assert.Equal([arrow], RenderSystem.DrawnEntities);
	}

	[AvaloniaFact]
	public void ConvertFlattensVectorsIntoTriples()
	{
		Assert.Equal([1f, 2f, 3f, 4f, 5f, 6f], Mapa3DComponent.Convert([new(1, 2, 3), new(4, 5, 6)]));
		// A null input gives an empty array rather than an exception.
		Assert.Empty(Mapa3DComponent.Convert(null!));
	}

	/// <summary>
	/// A freshly built Transform is passed on every call, so two readings differ only through the
	/// camera's own settings.
	/// </summary>
	private static Matrix4x4 Projection(Entity camera) => camera.Get<Camera>().GetProjectionViewMatrix(new Transform());
}

internal static class Near
{
	/// <summary>
	/// Compares the Euclidean distance against the tolerance, 1e-4 by default.
	/// </summary>
	public static void Equal(Vector3 expected, Vector3 actual, float tolerance = 1e-4f) =>
		Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"Expected {expected}, got {actual}.");

	/// <summary>
	/// q and -q are the same rotation, so the absolute dot product is compared with 1, allowing
	/// 1e-5.
	/// </summary>
	public static void Equal(Quaternion expected, Quaternion actual) =>
		Assert.True(MathF.Abs(Quaternion.Dot(expected, actual)) >= 1 - 1e-5f, $"Expected {expected}, got {actual}.");
}
