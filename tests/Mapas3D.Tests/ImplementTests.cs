/*
 * Headless tests for how Mapa3DComponent turns Controlador objects into implements: each
 * controller becomes a Pivot entity whose section children are coloured by each section's Status.
 * Controllers are added and removed through the observable collection and through RemoveImplement,
 * ClearImplements and RemoveAllImplement. Some tests reselect the vehicle to check that no removed
 * section comes back. UpdateControladorAdicionado is checked to place a controller's work-session
 * geometry under the vehicle's arrow.
 */
using System.Collections.ObjectModel;
using System.Numerics;
using Arch.Core;
using Arch.Core.Extensions;
using Avalonia.Headless.XUnit;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;
using Solribex.Apresentacao.Engine3D.SceneComponents.Systems;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.Mapas3D.Avalonia;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Xunit;

namespace Mapas3D.Tests;

public class ImplementTests
{
	/// <summary>
	/// Albedo expected for a section whose Status is false; On below is the albedo for true.
	/// </summary>
	private static readonly Vector4 Off = new(0.8f, 0.058973f, 0.033046f, 1);
	private static readonly Vector4 On = new(0.058973f, 0.8f, 0.033046f, 1);

	private static List<Entity> Pivots() => Read.Named("Pivot");

	/// <summary>
	/// Albedo of each section child of a pivot, in child order.
	/// </summary>
	private static List<Vector4> Colours(Entity pivot) => Read.Children(pivot).Select(Read.Albedo).ToList();

	[AvaloniaFact]
	public void ImplementsAreAddedRecolouredAndRemoved()
	{
		var first = Data.Controller(1, 1, false, false);
		var second = Data.Controller(1, 2, false);
		var implements = new ObservableCollection<Controlador> { first };
		var map = new Mapa3DComponent { Implements = implements };
		Host.Show(map);
		var pivot = Assert.Single(Pivots());
		// The two sections sit one unit apart, centred at x 0.5 and 1.5.
		Assert.Equal([new Vector3(0.5f, 0, 0.5f), new Vector3(1.5f, 0, 0.5f)], Read.Children(pivot).Select(Read.Position));

		implements.Add(second);
		Host.Frame();
		Assert.Equal(2, Pivots().Count);

		// Colours are read without running a frame, so a Status change must recolour at once.
		first.Secoes[1].Status = true;
		Assert.Equal([Off, On], Colours(pivot));

		// Removing the second controller must leave the first pivot, the same entity as before.
		map.RemoveImplement(second);
		Host.Frame();
		Assert.Equal([pivot], Pivots());

		map.ClearImplements();
		Host.Frame();
		Assert.Empty(Pivots());
		Assert.Empty(RenderSystem.DrawnEntities);
	}

	[AvaloniaFact]
	public void SectionChangesRecolourEverySectionByItsStatus()
	{
		var controller = Data.Controller(1, 1, false, false, false);
		Host.Show(new Mapa3DComponent { Implements = [controller] });
		var pivot = Assert.Single(Pivots());

		// The added true section gets no child of its own: the pivot keeps three children and all
		// stay Off.
		controller.Secoes.Add(new ControladorSecao { Status = true });
		Assert.Equal([Off, Off, Off], Colours(pivot));

		// Replacing a section by index recolours the child at that index.
		controller.Secoes[0] = new ControladorSecao { Status = true };
		Assert.Equal([On, Off, Off], Colours(pivot));
	}

	[AvaloniaFact]
	public void RemovedImplementsLeaveNoSectionStatusBehind()
	{
		var (first, second, third) = (Data.Controller(1, 1, false), Data.Controller(1, 2, false), Data.Controller(1, 3, false));
		var implements = new ObservableCollection<Controlador> { first, second, third };
		var vehicle = Data.Vehicle(1, Data.Origin);
		var map = new Mapa3DComponent { Veiculos = [vehicle], Implements = implements };
		Host.Show(map);

		// Removal through the collection drops one pivot after a frame.
		implements.Remove(first);
		Host.Frame();
		Assert.Equal(2, Pivots().Count);

		map.RemoveImplement(second);
		// Reselecting the vehicle after RemoveImplement must rebuild from what remains, which is
		// third with its single Off section.
		map.SelectedVehicle = vehicle;
		Host.Frame();
		Assert.Equal([Off], Colours(Assert.Single(Pivots())));

		// Clearing and then reselecting must not bring back sections of removed implements.
		map.ClearImplements();
		map.SelectedVehicle = null;
		map.SelectedVehicle = vehicle;
		Host.Frame();

		implements.Add(first);
		Host.Frame();
		// After RemoveAllImplement and a reselect there are no pivots, and the camera is the only
		// child of the vehicle's arrow.
		map.RemoveAllImplement();
		map.SelectedVehicle = null;
		map.SelectedVehicle = vehicle;
		Host.Frame();
		Assert.Empty(Pivots());
		Assert.Equal([Read.Scene.MainCamera], Read.Children(VehicleTests.Arrows().Single()));
	}

	[AvaloniaFact]
	public void UpdateControladorAdicionadoBuildsTheImplementUnderItsVehicle()
	{
		var map = new Mapa3DComponent { Veiculos = [Data.Vehicle(1, Data.Origin)] };
		Host.Show(map);
		var controller = Data.Controller(1, 1, true, false);
		// Offsets follow 0.3 scene units per metre. X 2 becomes 0.6 on x and Y -4 becomes 1.2 on z
		// with its sign flipped. Section offsets 1 and 4 become 0.3 and 1.2, and the 3-metre width
		// becomes an x scale of 0.9.
		controller.ConfiguracaoControlador.SessaoDeTrabalho = WorkSession(2, -4, 1, 4);

		map.UpdateControladorAdicionado(controller);
		Host.Frame();

		var arrow = VehicleTests.Arrows().Single();
		var pivot = Assert.Single(Read.Children(arrow));
		Assert.Equal("Pivot", Read.Name(pivot));
		Near.Equal(new Vector3(0.6f, 0, 1.2f), Read.Position(pivot));
		var sections = Read.Children(pivot);
		Assert.Equal(["Implement", "Implement"], sections.Select(Read.Name));
		Near.Equal(new Vector3(0.3f, 0, 0), Read.Position(sections[0]));
		Near.Equal(new Vector3(1.2f, 0, 0), Read.Position(sections[1]));
		Assert.All(sections, s => Near.Equal(new Vector3(0.9f, 1, 1), s.Get<TransformComponent>().localTransform.Scale));
		// Data.Controller(1, 1, true, false) gives one true and one false section, so the colours
		// are On then Off.
		Assert.Equal([On, Off], Colours(pivot));
		// The arrow is drawn first, then the sections in order.
		Assert.Equal([arrow, .. sections], RenderSystem.DrawnEntities);
	}

	/// <summary>
	/// Builds a session offset by (x, y) metres, with one 3-metre-wide section for each X offset
	/// given.
	/// </summary>
	private static SessaoDeTrabalho WorkSession(double x, double y, params double[] sectionsX)
	{
		var session = new SessaoDeTrabalho { Deslocamento = new Deslocamento { X = new Metre(x), Y = new Metre(y) } };
		foreach (var sectionX in sectionsX)
			session.Secoes.Add(new SessaoDeTrabalhoSecao { Largura = new Metre(3), Deslocamento = new Deslocamento { X = new Metre(sectionX) } });
		return session;
	}
}
