/*
 * Renders a 3D map scene inside an Avalonia GPU-accelerated control and keeps it in step with
 * bound collections of alarm records. OnInit builds the scene, camera, grid shader and hidden
 * marker models, then calls InitBindings. OnRender first runs every action waiting in
 * functionQueue, then draws the grid, then the flat shape and layer overlays with depth testing
 * off, and then the scripted 3D entities. Alarm-collection handlers push most of their work into
 * functionQueue as closures, so it runs at the start of the next frame rather than inside the
 * handler. Dispose, which OnDeinit also calls, drains that queue, releases GPU resources and
 * removes entities.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Numerics;
using Arch.Core;
using Arch.Core.Extensions;
using Avalonia;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Apresentacao.Engine3D;
using Solribex.Apresentacao.Engine3D.Renderer;
using Solribex.Apresentacao.Engine3D.SceneComponents.Systems;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia;
public partial class Mapa3DComponent : GPUAcceleratedFramedComponent, IDisposable
{
	/// <summary>
	/// Device identity used as a key into vehicles. When it is set, OnRender centres the grid on
	/// that vehicle and OnDrag ignores drags. It is separate from the SelectedVehicle property,
	/// which OnRender uses only for the position passed to the overlay layers.
	/// </summary>
	private IdentidadeDispositivo? selectedVehicle;
	private Entity arrow;
	/// <summary>
	/// Implement model appended in OnInit and hidden there.
	/// </summary>
	private Entity implement;
	#region Cursor
	private int currentCursor;
	#endregion
	#region Markers
	/// <summary>
	/// Marker entities created in OnInit, each starting hidden. markA and markB each carry a
	/// MarkController that is given the camera.
	/// </summary>
	private Entity markA;
	private Entity markB;
	private Entity flag;
	#endregion
	private Scene scene;
	/// <summary>
	/// Main camera entity. Each resize replaces its Camera component, and OnDrag moves its local
	/// transform.
	/// </summary>
	private Entity camera;
	/// <summary>
	/// Shader for the ground grid pass, loaded from the GridPlus assets in OnInit and disposed in
	/// Dispose.
	/// </summary>
	private Shader gridShader;

	/// <summary>
	/// Set true near the end of OnInit, before InitBindings, and set back to false as the first
	/// step of Dispose.
	/// </summary>
	private bool componentInitialized;

	#region Render Time
	private float renderTime;

	/// <summary>
	/// Handles changes to an alarm collection's own properties. The layer is looked up once here.
	/// When it is missing, a Visivel change is queued and the layer is looked up again by key when
	/// the queue runs, so the layer must exist by then.
	/// </summary>
	private void ColecaoApontamentoAlarme_PropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// This is an explicit cast, so a sender of another type throws InvalidCastException; only
		// a null sender returns early.
		var colecao = (ColecaoApontamentoAlarme?)sender;
		if (colecao is null)
			return;

		layersAlarmNotification.TryGetValue(colecao.Identidade, out var layer);

		switch (e.PropertyName)
		{
			case nameof(ColecaoApontamentoAlarme.Visivel):

				// With the layer present, visibility applies at once. Otherwise the queued closure
				// captures colecao and reads Visivel when it runs, so it applies whatever value is
				// current at that time.
				if (layer is not null)
					layer.Visible = colecao.Visivel;
				else
					functionQueue.Enqueue(() => layersAlarmNotification[colecao.Identidade].Visible = colecao.Visivel);

				break;

			case nameof(ColecaoApontamentoAlarme.Legenda):

				// A legend change rebuilds the whole layer: it sets the new legend, clears every
				// drawn shape, then re-adds each alarm in list order. Every alarm is therefore
				// drawn again under the new legend.
				functionQueue.Enqueue(() =>
				{
					layersAlarmNotification[colecao.Identidade].Legend = colecao.Legenda;

					layersAlarmNotification[colecao.Identidade].Clear();

					// Forces a full, blocking collection between dropping the old geometry and
					// building the new, inside the frame that drains the queue.
					GC.Collect();

					for (var j = 0; j < colecao.Alarmes.Count; j++)
					{
						AddPolygonImutable(colecao.Alarmes[j]);
						// CheckError runs after each single polygon, so any error it reports is
						// tied to the alarm just added rather than to the whole batch.
						CheckError();
					}
				});
				break;

			case nameof(ColecaoApontamentoAlarme.IdentidadeSensor):
				// A sensor change keeps the current legend but clears and redraws every alarm, the
				// same way as the legend case.
				functionQueue.Enqueue(() =>
				{
					layersAlarmNotification[colecao.Identidade].Clear();

					GC.Collect();

					for (var j = 0; j < colecao.Alarmes.Count; j++)
					{
						AddPolygonImutable(colecao.Alarmes[j]);
						CheckError();
					}
				});
				break;
		}
	}

	/// <summary>
	/// Only Add and Reset are handled. Remove, Replace and Move leave the drawn polygons as they
	/// are. Added items are queued and drawn with the next frame.
	/// </summary>
	private void ColecaoApontamentoAlarme_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		switch (e.Action)
		{
			case NotifyCollectionChangedAction.Add:
				if (e.NewItems is not null)
				{
					// Each item is cast to ApontamentoAlarme, so an item of another type throws
					// InvalidCastException.
					foreach (ApontamentoAlarme apontamentoAlarme in e.NewItems)
					{
						AddPolygonImutable(apontamentoAlarme);
					}
				}

				break;

			case NotifyCollectionChangedAction.Reset:
				// Reset carries no items, so the owning collection is found by matching its
				// Alarmes list against sender by reference. If DispositivosTrabalhandoPorAplicacao
				// is null or no entry matches, nothing is cleared. The clear runs here in the
				// handler, not through functionQueue.
				var colecaoApontamentoAlarme = DispositivosTrabalhandoPorAplicacao?.Select(d => d.ColecaoApontamentoAlarme).FirstOrDefault(c => c.Alarmes == sender);
				if (colecaoApontamentoAlarme is not null)
				{
					layersAlarmNotification[colecaoApontamentoAlarme.Identidade].Clear();
				}

				break;
		}
	}

	/// <summary>
	/// Mirrors the full alarm handler for summarized collections, working on
	/// layersAlarmNotificationSummarized instead.
	/// </summary>
	private void ColecaoApontamentoAlarmeResumido_PropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		var colecao = (ColecaoApontamentoAlarmeResumido?)sender;
		if (colecao is null)
			return;

		layersAlarmNotificationSummarized.TryGetValue(colecao.Identidade, out var layer);

		switch (e.PropertyName)
		{
			case nameof(ColecaoApontamentoAlarmeResumido.Visivel):

				if (layer is not null)
					layer.Visible = colecao.Visivel;
				else
					functionQueue.Enqueue(() => layersAlarmNotificationSummarized[colecao.Identidade].Visible = colecao.Visivel);

				break;

			// nameof yields only the member name "Legenda", so this case matches the summarized
			// collection's Legenda change by that name.
			case nameof(ColecaoApontamentoAlarme.Legenda):

				functionQueue.Enqueue(() =>
				{
					layersAlarmNotificationSummarized[colecao.Identidade].Legend = colecao.Legenda;

					layersAlarmNotificationSummarized[colecao.Identidade].Clear();

					GC.Collect();

					for (var j = 0; j < colecao.Alarmes.Count; j++)
					{
						AddPolygonImutable(colecao.Alarmes[j]);
						CheckError();
					}
				});
				break;

			case nameof(ColecaoApontamentoAlarmeResumido.IdentidadeSensor):
				functionQueue.Enqueue(() =>
				{
					layersAlarmNotificationSummarized[colecao.Identidade].Clear();

					GC.Collect();

					for (var j = 0; j < colecao.Alarmes.Count; j++)
					{
						AddPolygonImutable(colecao.Alarmes[j]);
						CheckError();
					}
				});
				break;
		}
	}

	/// <summary>
	/// Works like the full alarm CollectionChanged handler. Add draws each new summarized item
	/// directly, Reset clears the matching summarized layer, and all other actions are ignored.
	/// </summary>
	private void ColecaoApontamentoAlarmeResumido_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		switch (e.Action)
		{
			case NotifyCollectionChangedAction.Add:
				if (e.NewItems is not null)
				{
					foreach (ApontamentoAlarmeResumido apontamentoAlarmeResumido in e.NewItems)
					{
						AddPolygonImutable(apontamentoAlarmeResumido);
					}
				}

				break;

			case NotifyCollectionChangedAction.Reset:
				var colecaoApontamentoAlarmeResumido = DispositivosTrabalhandoPorAplicacao?.Select(d => d.ColecaoApontamentoAlarmeResumido).FirstOrDefault(c => c.Alarmes == sender);
				if (colecaoApontamentoAlarmeResumido is not null)
				{
					layersAlarmNotificationSummarized[colecaoApontamentoAlarmeResumido.Identidade].Clear();
				}

				break;
		}
	}

	/// <summary>
	/// Milliseconds taken by the last OnRender. PropertyChanged is raised only when the value
	/// differs, so a steady frame time raises nothing.
	/// </summary>
	public float RenderTime
	{
		get { return renderTime; }
		set
		{
			if (value == renderTime)
				return;

			renderTime = value;
			OnPropertyChanged();
		}
	}
	#endregion

	/// <summary>
	/// Tears down in a fixed order. Pending queue actions run first, while shaders and meshes still
	/// exist. Then the lookup tables are emptied, GPU resources released, bindings removed, and
	/// vehicle and implement entities removed. The queue is drained a second time to run any
	/// actions enqueued during those steps.
	/// </summary>
	public void Dispose()
	{
		componentInitialized = false;

		while(functionQueue.Count > 0)
		{
			Action action = functionQueue.Dequeue();

			action();
		}

		implementsStatus.Clear();
		implements.Clear();
		vehicles.Clear();

		// gridShader is null if OnInit never ran, so the null-conditional call lets Dispose run
		// before initialization.
		gridShader?.Dispose();

		RenderSystem.DisposeMeshes();
		SensorRenderer.Deinit();

		DeinitBindings();

		RemoveAllVehicles();
		RemoveAllImplement();

		while(functionQueue.Count > 0)
		{
			Action action = functionQueue.Dequeue();

			action();
		}

		// Cleared last, after the second drain, so queued actions run while it is still set.
		selectedVehicle = null;
	}

	#region Property - Bandeira
	/// <summary>
	/// Property Bandeira
	/// </summary>
	public static readonly DirectProperty<Mapa3DComponent, Position2D?> BandeirasProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, Position2D?>(nameof(Bandeira), (o) => o.Bandeira, (o, v) => o.Bandeira = v);

	private Position2D? bandeira;

	/// <summary>
	/// SetAndRaise writes the field and raises a change only when the new value differs; every
	/// direct property below works the same way.
	/// </summary>
	public Position2D? Bandeira
	{
		get { return bandeira; }
		set { SetAndRaise(BandeirasProperty, ref bandeira, value); }
	}
	#endregion

	#region Property - Implements
	/// <summary>
	/// Property Implements
	/// </summary>
	public static readonly DirectProperty<Mapa3DComponent, ObservableCollection<Controlador>?> ImplementsProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, ObservableCollection<Controlador>?>(nameof(CollectionControlador), (o) => o.CollectionControlador, (o, v) => o.CollectionControlador = v);

	/// <summary>
	/// Exposed through ImplementsProperty, which is registered under the name
	/// CollectionControlador.
	/// </summary>
	private ObservableCollection<Controlador>? collectionControlador;

	/// <summary>
	/// Controladores
	/// </summary>
	public ObservableCollection<Controlador>? CollectionControlador
	{
		get { return collectionControlador; }
		set { SetAndRaise(ImplementsProperty, ref collectionControlador, value); }
	}
	#endregion

	#region Property - ColecaoDeInformacaoShapeLinhaMutable
	/// <summary>
	/// Property ColecaoDeInformacaoShapeLinhaMutable
	/// </summary>
	public static readonly DirectProperty<Mapa3DComponent, ObservableCollection<InformacaoShapeLinha>?> ColecaoDeInformacaoShapeLinhaMutableProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, ObservableCollection<InformacaoShapeLinha>?>(nameof(CollectionInformacaoShapeLinha), (o) => o.CollectionInformacaoShapeLinha, (o, v) => o.CollectionInformacaoShapeLinha = v);

	private ObservableCollection<InformacaoShapeLinha>? collectionInformacaoShapeLinha;

	private UtmZoneRelative? currentReferencePosition;

	/// <summary>
	/// A ColecaoDeInformacaoShapeLinhaMutable para o componente
	/// </summary>
	public ObservableCollection<InformacaoShapeLinha>? CollectionInformacaoShapeLinha
	{
		get => collectionInformacaoShapeLinha;
		set => SetAndRaise(ColecaoDeInformacaoShapeLinhaMutableProperty, ref collectionInformacaoShapeLinha, value);
	}
	#endregion

	#region Property - ColecaoDeInformacaoShapePontoMutable
	/// <summary>
	/// Property ColecaoDeInformacaoShapePontoMutable
	/// </summary>
	public static readonly DirectProperty<Mapa3DComponent, ObservableCollection<InformacaoShapePonto>?> ColecaoDeInformacaoShapePontoMutableProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, ObservableCollection<InformacaoShapePonto>?>(nameof(CollectionInformacaoShapePonto), (o) => o.CollectionInformacaoShapePonto, (o, v) => o.CollectionInformacaoShapePonto = v);

	private ObservableCollection<InformacaoShapePonto>? collectionInformacaoShapePonto;

	/// <summary>
	/// A ColecaoDeInformacaoShapePontoMutable para o componente
	/// </summary>
	public ObservableCollection<InformacaoShapePonto>? CollectionInformacaoShapePonto
	{
		get => collectionInformacaoShapePonto;
		set => SetAndRaise(ColecaoDeInformacaoShapePontoMutableProperty, ref collectionInformacaoShapePonto, value);
	}
	#endregion

	#region Property - ColecaoDeInformacaoShapePoligonoMutable
	/// <summary>
	/// Property ColecaoDeInformacaoShapePoligonoMutable
	/// </summary>
	public static readonly DirectProperty<Mapa3DComponent, ObservableCollection<InformacaoShapePoligono>?> ColecaoDeInformacaoShapePoligonoMutableProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, ObservableCollection<InformacaoShapePoligono>?>(nameof(CollectionInformacaoShapePoligono), (o) => o.CollectionInformacaoShapePoligono, (o, v) => o.CollectionInformacaoShapePoligono = v);

	private ObservableCollection<InformacaoShapePoligono>? collectionInformacaoShapePoligono;

	/// <summary>
	/// A ColecaoDeInformacaoShapePoligonoMutable para o componente
	/// </summary>
	public ObservableCollection<InformacaoShapePoligono>? CollectionInformacaoShapePoligono
	{
		get => collectionInformacaoShapePoligono;
		set => SetAndRaise(ColecaoDeInformacaoShapePoligonoMutableProperty, ref collectionInformacaoShapePoligono, value);
	}
	#endregion

	#region Property - PointerA
	/// <summary>
	/// Property PointerA
	/// </summary>
	public static readonly DirectProperty<Mapa3DComponent, Position2D?> PontoAProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, Position2D?>(nameof(PontoA), (o) => o.PontoA, (o, v) => o.PontoA = v);

	private Position2D? pontoA;

	public Position2D? PontoA
	{
		get { return pontoA; }
		set { SetAndRaise(PontoAProperty, ref pontoA, value); }
	}
	#endregion

	#region Property - PointerB
	/// <summary>
	/// Property PointerB
	/// </summary>
	public static readonly DirectProperty<Mapa3DComponent, Position2D?> PontoBProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, Position2D?>(nameof(PontoB), (o) => o.PontoB, (o, v) => o.PontoB = v);

	private Position2D? pontoB;

	public Position2D? PontoB
	{
		get { return pontoB; }
		set { SetAndRaise(PontoBProperty, ref pontoB, value); }
	}
	#endregion

	#region Property - PerspectiveMode
	/// <summary>
	/// Property PerspectiveMode
	/// </summary>
	public static readonly DirectProperty<Mapa3DComponent, bool?> PerspectiveModeProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, bool?>(nameof(PerspectiveMode), (o) => o.PerspectiveMode, (o, v) => o.PerspectiveMode = v);

	private bool? perspectiveMode;

	public bool? PerspectiveMode
	{
		get { return perspectiveMode; }
		set { SetAndRaise(PerspectiveModeProperty, ref perspectiveMode, value); }
	}
	#endregion

	#region Property - Veiculos
	/// <summary>
	/// Property Veiculos
	/// </summary>
	public static readonly DirectProperty<Mapa3DComponent, ObservableCollection<DispositivoTrabalhando>?> VeiculosProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, ObservableCollection<DispositivoTrabalhando>?>(nameof(CollectionDispositivoTrabalhando), (o) => o.CollectionDispositivoTrabalhando, (o, v) => o.CollectionDispositivoTrabalhando = v);

	private ObservableCollection<DispositivoTrabalhando>? collectionDispositivoTrabalhando;


	/// <summary>
	/// A CollectionDispositivoTrabalhando do componente
	/// </summary>
	public ObservableCollection<DispositivoTrabalhando>? CollectionDispositivoTrabalhando
	{
		get => collectionDispositivoTrabalhando;
		set => SetAndRaise(VeiculosProperty, ref collectionDispositivoTrabalhando, value);
	}
	#endregion

	#region Property - SelectedVehicle
	/// <summary>
	/// Property SelectedVehicle
	/// </summary>
	public static readonly DirectProperty<Mapa3DComponent, DispositivoTrabalhando?> SelectedVehicleProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, DispositivoTrabalhando?>(nameof(SelectedVehicle), (o) => o.SelectedVehicle, (o, v) => o.SelectedVehicle = v);

	/// <summary>
	/// Backing field for SelectedVehicle. It is unrelated to the selectedVehicle identity field
	/// above.
	/// </summary>
	private DispositivoTrabalhando? dispositivoTrabalhando;
	public DispositivoTrabalhando? SelectedVehicle
	{
		get { return dispositivoTrabalhando; }
		set { SetAndRaise(SelectedVehicleProperty, ref dispositivoTrabalhando, value); }
	}
	#endregion

	#region Property - GeometryCount
	/// <summary>
	/// Property GeometryCount
	/// </summary>
	public static readonly DirectProperty<Mapa3DComponent, int> GeometryCountProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, int>(nameof(GeometryCount), (o) => o.GeometryCount, (o, v) => o.GeometryCount = v);

	private int geometryCount;

	public int GeometryCount
	{
		get { return geometryCount; }
		set { SetAndRaise(GeometryCountProperty, ref geometryCount, value); }
	}
	#endregion

	#region Property - UpdateDistance
	/// <summary>
	/// Property UpdateDistance
	/// </summary>
	public static readonly DirectProperty<Mapa3DComponent, float> UpdateDistanceProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, float>(nameof(UpdateDistance), (o) => o.UpdateDistance, (o, v) => o.UpdateDistance = v);

	private float updateDistance;

	public float UpdateDistance
	{
		get { return updateDistance; }
		set { SetAndRaise(UpdateDistanceProperty, ref updateDistance, value); }
	}
	#endregion

	#region Property - ColecaoDispositivoTrabalhandoPorAplicacao
	/// <summary>
	/// Property ColecaoDispositivoTrabalhandoPorAplicacao
	/// </summary>
	public static readonly DirectProperty<Mapa3DComponent, ObservableCollection<DispositivoTrabalhandoPorAplicacao>?> DispositivosTrabalhandoPorAplicacaoProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, ObservableCollection<DispositivoTrabalhandoPorAplicacao>?>(nameof(CollectionDispositivoTrabalhandoPorAplicacao), (o) => o.CollectionDispositivoTrabalhandoPorAplicacao, (o, v) => o.CollectionDispositivoTrabalhandoPorAplicacao = v);

	private ObservableCollection<DispositivoTrabalhandoPorAplicacao>? collectionDispositivoTrabalhandoPorAplicacao;


	/// <summary>
	/// A Dispositivos do componente
	/// </summary>
	public ObservableCollection<DispositivoTrabalhandoPorAplicacao>? CollectionDispositivoTrabalhandoPorAplicacao
	{
		get => collectionDispositivoTrabalhandoPorAplicacao;
		set => SetAndRaise(DispositivosTrabalhandoPorAplicacaoProperty, ref collectionDispositivoTrabalhandoPorAplicacao, value);
	}
	#endregion

	/// <summary>
	/// Builds the scene in a set order. The scene is bound before any entity is created in it, and
	/// the camera is made main before the models are appended. Each script gets SetEntity before
	/// OnCreate, so its behaviour has its entity when it starts. componentInitialized is set and
	/// world transforms computed before InitBindings runs.
	/// </summary>
	protected override void OnInit()
	{
		SensorRenderer.Init();

		gridShader = new(
			ResourceLoader.LoadText("Assets/GridPlus.vs"),
			ResourceLoader.LoadText("Assets/GridPlus.fs"));
		scene = new();
		scene.Bind();

		camera = scene.CreateEntity("Camera");

		// Field of view is π/4 (45°), the near plane 0.1 and the far plane 1000. The aspect ratio
		// uses rounded physical pixels: bounds of 801×600 at density 1.5 give Math.Round(1201.5) =
		// 1202 (banker's rounding to even) over 900, about 1.336. A zero height gives an infinite
		// or NaN ratio, because this is double division.
		Camera perspectiveCamera = new PerspectiveCamera(MathF.PI / 4f, (float)(Math.Round(Bounds.Width * ScreenMetrics.PixelDensity) / Math.Round(Bounds.Height * ScreenMetrics.PixelDensity)), 0.1f, 1000f);
		camera.Add(perspectiveCamera);

		camera.Add<ScriptComponet>();
		ref var script = ref camera.Get<ScriptComponet>();

		script.behaviour = new CameraController();
		script.behaviour.SetEntity(camera);
		script.behaviour.OnCreate();

		scene.MainCamera = camera;
		// The arrow model comes from VehicleConfiguration rather than from a model file loaded
		// here.
		arrow = VehicleConfiguration.LoadVehicle(scene, VehicleType.Arrow);

		NodeData implementModel = ResourceLoader.LoadModel("Assets/Implement.gltf");
		implement = scene.Append(implementModel);

		scene.SetVisible(implement, false);

		NodeData markAModel = ResourceLoader.LoadModel("Assets/MarkA.gltf");
		markA = scene.Append(markAModel);

		markA.Add<ScriptComponet>();
		ref var scriptMarkA = ref markA.Get<ScriptComponet>();

		// MarkController also needs the camera, which it receives after OnCreate through a cast.
		// markB repeats the same steps.
		scriptMarkA.behaviour = new MarkController();
		scriptMarkA.behaviour.SetEntity(markA);
		scriptMarkA.behaviour.OnCreate();
		(scriptMarkA.behaviour as MarkController).SetCamera(camera);

		NodeData markBModel = ResourceLoader.LoadModel("Assets/MarkB.gltf");
		markB = scene.Append(markBModel);

		markB.Add<ScriptComponet>();
		ref var scriptMarkB = ref markB.Get<ScriptComponet>();

		scriptMarkB.behaviour = new MarkController();
		scriptMarkB.behaviour.SetEntity(markB);
		scriptMarkB.behaviour.OnCreate();
		(scriptMarkB.behaviour as MarkController).SetCamera(camera);

		var flagModel = ResourceLoader.LoadModel("Assets/Flag.gltf");
		flag = scene.Append(flagModel);

		// All three markers start hidden.
		scene.SetVisible(markA, false);
		scene.SetVisible(markB, false);
		scene.SetVisible(flag, false);

		componentInitialized = true;

		// Computes world transforms for the whole scene tree once, before InitBindings runs.
		RenderSystem.TransformsUpdate(Scene.CurrentScene.Root);
		InitBindings();
	}

	protected override void OnRender()
	{
		stopwatch.Reset();
		stopwatch.Start();

		CheckError();

		// The queue is drained before TransformsUpdate, so entities added or moved by queued
		// actions are placed in this same frame. Actions enqueued while draining also run, because
		// the loop checks Count on each pass.
		while (functionQueue.Count > 0)
		{
			var function = functionQueue.Dequeue();
			function();
		}

		RenderSystem.TransformsUpdate(Scene.CurrentScene.Root);

		// Clears to an opaque dark gray, RGBA 22, 22, 22, 255.
		RendererCommand.ClearBuffers(22, 22, 22, 255);

		gridShader.Bind();

		ref var cam = ref camera.Get<Camera>();

		ref var camTransform = ref camera.Get<Apresentacao.Engine3D.SceneComponents.Components.TransformComponent>();

		Apresentacao.Engine3D.SceneComponents.Components.TransformComponent vecTransform;

		// The grid's cameraPos follows the selected vehicle when one exists, otherwise the camera
		// itself.
		if (selectedVehicle != null && vehicles.Count > 0)
		{
			var veh = vehicles[selectedVehicle];
			vecTransform = veh.Get<Apresentacao.Engine3D.SceneComponents.Components.TransformComponent>();
		}
		else
			vecTransform = camTransform;

		gridShader.SetMatrix4f("projectionView", cam.GetProjectionViewMatrix(camTransform.worldTransform));
		// The chosen world position is sent as (x, y, z, 1).
		gridShader.SetVector4f("cameraPos", new(vecTransform.worldTransform.Position, 1));
		RendererCommand.DispatchTriangles(2);
		gridShader.Unbind();

		#region Render shapes and layers

		// Depth testing is off for every overlay below, so overlays draw in code order and later
		// ones paint over earlier ones. The order is polygons, lines, telemetry layers, alarm
		// layers, then circles on top. Depth testing is turned back on before the 3D entities
		// render.
		GPUContext.GL.Disable(Silk.NET.OpenGLES.EnableCap.DepthTest);
		for (var j = 0; j < polygons.Count; j++)
		{
			if (polygons[j].Visible is false)
				continue;

			// Each visible group gets its own Begin/End batch. Its legend is sent to the legend
			// shader before any of its geometry is drawn.
			PrimitiveRenderer.Begin(cam, camTransform.worldTransform);
			polygons[j].SendLegend(PrimitiveRenderer.GetTriangleLinearLegendShader());

			for (var i = 0; i < polygons[j].Geometrys.Count; i++)
			{
				PrimitiveRenderer.DrawPolygon(polygons[j].Geometrys[i]);
			}

			PrimitiveRenderer.End();
		}

		for (var j = 0; j < lines.Count; j++)
		{
			if (lines[j].Visible is false)
				continue;

			PrimitiveRenderer.Begin(cam, camTransform.worldTransform);
			lines[j].SendLegend(PrimitiveRenderer.GetTriangleLinearLegendShader());

			for (var i = 0; i < lines[j].Geometrys.Count; i++)
			{
				PrimitiveRenderer.DrawPolyline(lines[j].Geometrys[i]);
			}

			PrimitiveRenderer.End();
		}

		// Ground-plane position of the selected device, taken from its world X and Z. It stays (0,
		// 0) when SelectedVehicle is null or its Identidade has no entry in vehicles.
		Vector2 vehiclePosition = new Vector2(0, 0);

		if (SelectedVehicle is not null)
		{
			if (vehicles.TryGetValue(SelectedVehicle.Identidade, out var vehicle) is true)
			{
				ref var vehicleTransformRef = ref vehicle.Get<Apresentacao.Engine3D.SceneComponents.Components.TransformComponent>();

				vehiclePosition = new Vector2(vehicleTransformRef.worldTransform.Position.X, vehicleTransformRef.worldTransform.Position.Z);
			}
			else
				vehiclePosition = new Vector2(0, 0);
		}


		// Each dictionary's layers are drawn in enumeration order, and null layer values are
		// skipped.
		foreach (var kpLayer in layersTelemetryContinues)
			kpLayer.Value?.Draw(cam, camTransform.worldTransform, vehiclePosition);

		foreach (var kpLayer in layersTelemetryContinuesSummarized)
			kpLayer.Value?.Draw(cam, camTransform.worldTransform, vehiclePosition);

		foreach (var kpLayer in layersTelemetryIntermittent)
			kpLayer.Value?.Draw(cam, camTransform.worldTransform, vehiclePosition);

		foreach (var kpLayer in layersTelemetryIntermittentSummarized)
			kpLayer.Value?.Draw(cam, camTransform.worldTransform, vehiclePosition);

		foreach (var kpLayer in layersTelemetryPunctual)
			kpLayer.Value?.Draw(cam, camTransform.worldTransform, vehiclePosition);

		foreach (var kpLayer in layersTelemetryPunctualSummarized)
			kpLayer.Value?.Draw(cam, camTransform.worldTransform, vehiclePosition);

		foreach (var kpLayer in layersAlarmNotification)
			kpLayer.Value?.Draw(cam, camTransform.worldTransform, vehiclePosition);

		foreach (var kpLayer in layersAlarmNotificationSummarized)
			kpLayer.Value?.Draw(cam, camTransform.worldTransform, vehiclePosition);

		for (var j = 0; j < circles.Count; j++)
		{
			if (circles[j].Visible is false)
				continue;

			PrimitiveRenderer.Begin(cam, camTransform.worldTransform);
			circles[j].SendLegend(PrimitiveRenderer.GetTriangleLinearLegendShader());

			for (var i = 0; i < circles[j].Geometrys.Count; i++)
			{
				PrimitiveRenderer.DrawCircle(circles[j].Geometrys[i]);
			}

			PrimitiveRenderer.End();
		}


		GPUContext.GL.Enable(Silk.NET.OpenGLES.EnableCap.DepthTest);
		#endregion

		// Scripts such as CameraController and MarkController update here, before RenderSystem
		// draws the scene entities with depth testing back on.
		ScriptSystem.Update();
		RenderSystem.Update();

		stopwatch.Stop();

		// ElapsedMilliseconds counts whole milliseconds, so a 7.8 ms frame reports 7.
		RenderTime = stopwatch.ElapsedMilliseconds;
	}

	protected override void OnResize(float width, float height)
	{
		// Rebuilds the camera with the same 45° field of view and near and far planes as OnInit,
		// but rounds with MathF on floats. A width of 1000 and height of 500 at density 2 give
		// 2000 / 1000 = 2. Set replaces the existing Camera component.
		Camera cam = new PerspectiveCamera(MathF.PI / 4f, MathF.Round(width * ScreenMetrics.PixelDensity) / MathF.Round(height * ScreenMetrics.PixelDensity), 0.1f, 1000f);
		camera.Set(cam);
	}

	protected override void OnDeinit()
	{
		// Deinitialization runs the same teardown as Dispose.
		Dispose();
	}

	protected override void OnLost()
	{

	}

	/// <summary>
	/// Pans the camera across the ground plane only while no vehicle is selected. Screen X maps to
	/// world X and screen Y to world Z, both negated. With movespeed 0.5, a drag of (10, −4) moves
	/// the camera by −5 in X and +2 in Z. This writes the local transform, which TransformsUpdate
	/// turns into a world position on the next frame.
	/// </summary>
	protected override void OnDrag(Vector2 delta)
	{
		if(selectedVehicle != null)
			return;

		ref var cameraTransformRef = ref camera.Get<Apresentacao.Engine3D.SceneComponents.Components.TransformComponent>();
		cameraTransformRef.localTransform.Position.X -= delta.X * movespeed;
		cameraTransformRef.localTransform.Position.Z -= delta.Y * movespeed;
	}
}
