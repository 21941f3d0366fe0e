/*
 * Builds the domain messages the tests feed to Mapa3DComponent and reads back the scene graph the
 * map makes from them. Data turns metre offsets around one origin into positions, and makes a
 * legend, vehicles, applying devices whose eight collections share a legend and a sensor, reading
 * identities, sensor values and controllers made of unit-square sections. Read follows ParentOf
 * relationships down from the current scene's Root and pulls out each entity's tag name,
 * visibility, local position and material albedo. A test builds inputs with Data, hands them to
 * the map, lets frames run, and then checks the entities with Read.
 */
using System.Numerics;
using Arch.Core;
using Arch.Core.Extensions;
using Arch.Relationships;
using Solribex.Apresentacao.Engine3D;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.Apontamentos.Dados;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;

namespace Mapas3D.Tests;

/// <summary>
/// Builds the domain messages that the tests feed to the map, around one field origin.
/// </summary>
internal static class Data
{
	public const float DataScale = 0.3f;

	/// <summary>
	/// At offsets from this point using 110,800 m per degree of latitude and 111,320·cos(latitude)
	/// m per degree of longitude, which is about 102,090 m here. For example, At(10, 5) gives about
	/// (-23.49991, -47.49995). With east left out, the offset is due north.
	/// </summary>
	public static readonly Position2D Origin = new(-23.5, -47.5);

	/// <summary>
	/// The one sensor that Device assigns to every collection, and the one Value falls back to when
	/// it is given no sensor.
	/// </summary>
	public static readonly IdentidadeSensor Sensor = new() { Codigo = 1 };

	/// <summary>
	/// A position about north and east metres away from Origin.
	/// </summary>
	public static Position2D At(double north, double east = 0) =>
		new(Origin.Latitude + north / 110_800.0, Origin.Longitude + east / (111_320.0 * Math.Cos(Origin.Latitude * Math.PI / 180)));

	/// <summary>
	/// Values up to 10 paint size 1 in red, values above paint size 2 in green.
	/// </summary>
	public static LegendWithPaint Legend() =>
		new(new ColorRange(0, 10, new Paint(1, new Color(255, 0, 0, 255))),
			new ColorRange(10, 100, new Paint(2, new Color(0, 255, 0, 255))));

	/// <summary>
	/// The heading defaults to 90 degrees. Status = { ... } is a nested initializer: it sets
	/// members on the Status and StatusSensorPosicao objects that already exist, through their
	/// getters, so it needs both to be non-null.
	/// </summary>
	public static DispositivoTrabalhando Vehicle(int codigo, Position2D position, double heading = 90) => new()
	{
		Identidade = new IdentidadeDispositivo { Codigo = codigo },
		Status = { StatusSensorPosicao = { Posicao = position, Heading = new ArcDegree(heading) } },
	};

	/// <summary>
	/// A device whose eight collections are visible, read Sensor and share one legend.
	/// </summary>
	public static DispositivoTrabalhandoPorAplicacao Device(int codigo)
	{
		var device = new DispositivoTrabalhandoPorAplicacao(new IdentidadeDispositivoAplicando { Codigo = codigo });
		// Each call makes a new legend, so two devices never share one legend object, while the
		// eight collections of one device all hold the same instance.
		var legend = Legend();
		device.ColecaoTelemetriaContinua.Legenda = legend;
		device.ColecaoTelemetriaContinuaResumida.Legenda = legend;
		device.ColecaoTelemetriaIntermitente.Legenda = legend;
		device.ColecaoTelemetriaIntermitenteResumida.Legenda = legend;
		device.ColecaoTelemetriaPontual.Legenda = legend;
		device.ColecaoTelemetriaPontualResumida.Legenda = legend;
		device.ColecaoApontamentoAlarme.Legenda = legend;
		device.ColecaoApontamentoAlarmeResumido.Legenda = legend;
		// Every collection reads the same Sensor, so a value from Value() with its default sensor
		// matches any of them.
		device.ColecaoTelemetriaContinua.IdentidadeSensor = Sensor;
		device.ColecaoTelemetriaContinuaResumida.IdentidadeSensor = Sensor;
		device.ColecaoTelemetriaIntermitente.IdentidadeSensor = Sensor;
		device.ColecaoTelemetriaIntermitenteResumida.IdentidadeSensor = Sensor;
		device.ColecaoTelemetriaPontual.IdentidadeSensor = Sensor;
		device.ColecaoTelemetriaPontualResumida.IdentidadeSensor = Sensor;
		device.ColecaoApontamentoAlarme.IdentidadeSensor = Sensor;
		device.ColecaoApontamentoAlarmeResumido.IdentidadeSensor = Sensor;
		return device;
	}

	/// <summary>
	/// Ties a reading to the device through the device's own identity.
	/// </summary>
	public static IdentidadeApontamento Reading(DispositivoTrabalhandoPorAplicacao device) => new() { IdentidadeDispositivoAplicando = device.Identidade };

	public static ValorSensor Value(float value, IdentidadeSensor? sensor = null) => new() { IdentidadeSensor = sensor ?? Sensor, Valor = value };

	/// <summary>
	/// A controller of the vehicle with one section per status, each a unit square.
	/// </summary>
	public static Controlador Controller(int vehicle, int codigo, params bool[] status)
	{
		// The identity pairs the vehicle's code with the controller's own code, so one vehicle can
		// carry several controllers.
		var controlador = new Controlador
		{
			Identidade = new IdentidadeDispositivoControlando { IdentidadeDispositivo = new IdentidadeDispositivo { Codigo = vehicle }, Codigo = codigo },
		};
		// Section i is given as four x,y corners: (i,0), (i+1,0), (i+1,1), (i,1). Sections
		// therefore sit side by side along x in the order of status. For example, Controller(1, 1,
		// true, false) gives a true square from 0 to 1 and a false square from 1 to 2.
		for (var i = 0; i < status.Length; i++)
			controlador.Secoes.Add(new ControladorSecao { Status = status[i], PosicoesCorpo = [i, 0, i + 1, 0, i + 1, 1, i, 1] });
		return controlador;
	}
}

/// <summary>
/// Reads the scene the map builds.
/// </summary>
internal static class Read
{
	/// <summary>
	/// Always reads Scene.CurrentScene, so when several maps exist the reads follow whichever scene
	/// was made current last.
	/// </summary>
	public static Scene Scene => Scene.CurrentScene;

	/// <summary>
	/// Gives the direct children in the order their relationships were added. An entity with no
	/// ParentOf relationship gives an empty list.
	/// </summary>
	public static List<Entity> Children(Entity entity) =>
		entity.HasRelationship<ParentOf>() ? entity.GetRelationships<ParentOf>().Select(kv => kv.Key).ToList() : [];

	/// <summary>
	/// Looks only at the direct children of Root, not deeper descendants, and returns every match,
	/// so a duplicated name gives several entities.
	/// </summary>
	public static List<Entity> Named(string name) => Children(Scene.Root).Where(e => Name(e) == name).ToList();

	public static string Name(Entity entity) => entity.Get<TagComponent>().Name;

	public static bool Visible(Entity entity) => entity.Get<VisibilityComponent>().Visible;

	/// <summary>
	/// This is the local position, relative to the entity's parent, not a world position.
	/// </summary>
	public static Vector3 Position(Entity entity) => entity.Get<TransformComponent>().localTransform.Position;

	public static Vector4 Albedo(Entity entity) => entity.Get<MaterialComponent>().Albedo;
}
