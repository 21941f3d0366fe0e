/*
 * Keeps the 3D map's vehicle markers in step with the bound Veiculos collection and with each
 * device's own changes. When Veiculos is replaced or edited, handlers move between the old and new
 * devices and markers are added or removed. Any property change on a device re-reads its position
 * and heading and requests a redraw. GeometryCount and UpdateDistance changes are copied into
 * every KdTreeLayer held in the eight per-device layer dictionaries. SetMeshesColor walks an
 * entity hierarchy to recolour it.
 */
using Arch.Core;
using Arch.Core.Extensions;
using Arch.Relationships;
using Avalonia;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using Solribex.Apresentacao.Engine3D.Geometry;
using Solribex.Apresentacao.Engine3D.Renderer;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia;
public partial class Mapa3DComponent : GPUAcceleratedFramedComponent, IDisposable
{
    private Dictionary<IdentidadeDispositivo, Entity> vehicles = new Dictionary<IdentidadeDispositivo, Entity>();
    private Dictionary<IdentidadeDispositivoControlando, Entity> implements = new Dictionary<IdentidadeDispositivoControlando, Entity>();
    private Dictionary<IdentidadeDispositivoControlando, List<bool>> implementsStatus = new Dictionary<IdentidadeDispositivoControlando, List<bool>>();

    private List<GeometryLayerMutable<Circle3D>> circles = new();
    private List<GeometryLayerMutable<Polyline3D>> lines = new();
    private List<GeometryLayerMutable<Polygon3D>> polygons = new();
    private List<Polygon3D> polygonsImutables = new();

    /// <summary>
    /// Eight dictionaries of KdTreeLayer, each keyed by the applying device, split by telemetry
    /// kind with a summarized twin for each kind. GeometryCountPropertyChanged and
    /// UpdateDistancePropertyChanged walk each of these eight in the same order.
    /// </summary>
    private Dictionary<IdentidadeDispositivoAplicando, KdTreeLayer> layersTelemetryContinues = new Dictionary<IdentidadeDispositivoAplicando, KdTreeLayer>();
    private Dictionary<IdentidadeDispositivoAplicando, KdTreeLayer> layersTelemetryContinuesSummarized = new Dictionary<IdentidadeDispositivoAplicando, KdTreeLayer>();

    private Dictionary<IdentidadeDispositivoAplicando, KdTreeLayer> layersTelemetryIntermittent = new Dictionary<IdentidadeDispositivoAplicando, KdTreeLayer>();
    private Dictionary<IdentidadeDispositivoAplicando, KdTreeLayer> layersTelemetryIntermittentSummarized = new Dictionary<IdentidadeDispositivoAplicando, KdTreeLayer>();

    private Dictionary<IdentidadeDispositivoAplicando, KdTreeLayer> layersTelemetryPunctual = new Dictionary<IdentidadeDispositivoAplicando, KdTreeLayer>();
    private Dictionary<IdentidadeDispositivoAplicando, KdTreeLayer> layersTelemetryPunctualSummarized = new Dictionary<IdentidadeDispositivoAplicando, KdTreeLayer>();

    private Dictionary<IdentidadeDispositivoAplicando, KdTreeLayer> layersAlarmNotification = new Dictionary<IdentidadeDispositivoAplicando, KdTreeLayer>();
    private Dictionary<IdentidadeDispositivoAplicando, KdTreeLayer> layersAlarmNotificationSummarized = new Dictionary<IdentidadeDispositivoAplicando, KdTreeLayer>();

    private Queue<Action> functionQueue = new Queue<Action>();

    private float movespeed = 0.5f;

    private Stopwatch stopwatch = new Stopwatch();


    private Dictionary<string, NotifyCollectionChangedEventHandler> eventCollectionHandlerDictionary = new Dictionary<string, NotifyCollectionChangedEventHandler>();
    private Dictionary<string, PropertyChangedEventHandler> sectionHandlerDictionary = new Dictionary<string, PropertyChangedEventHandler>();
    /// <summary>
    /// The devices and vehicles whose handlers are attached, so a Reset of their list can detach
    /// them.
    /// </summary>
    private List<DispositivoTrabalhandoPorAplicacao> dispositivosLigados = new List<DispositivoTrabalhandoPorAplicacao>();
    private List<DispositivoTrabalhando> veiculosLigados = new List<DispositivoTrabalhando>();
    /// <summary>
    /// Moves the handlers when Veiculos is replaced. The old collection and its items are detached
    /// before the new ones are attached, so a device present in both lists ends up with exactly one
    /// PropertyChanged subscription. Markers of old devices whose Identidade the new collection
    /// lacks are removed.
    /// </summary>
    private static void VeiculosPropertyChanged(Mapa3DComponent mapa3DComponent, AvaloniaPropertyChangedEventArgs e)
    {
        // The casts accept null, so a cleared property yields null here and the null checks below
        // handle it. A value that is not an ObservableCollection<DispositivoTrabalhando> throws
        // InvalidCastException instead.
        var newValue = (ObservableCollection<DispositivoTrabalhando>)e.NewValue!;
        var oldValue = (ObservableCollection<DispositivoTrabalhando>)e.OldValue!;

        // Detaching from the old collection stops its later edits from reaching
        // Veiculos_CollectionChanged once it is no longer the bound list.
        if (oldValue is INotifyCollectionChanged oldCollectionNotifyPropertyChanged)
            oldCollectionNotifyPropertyChanged.CollectionChanged -= mapa3DComponent.Veiculos_CollectionChanged;

        if (newValue is INotifyCollectionChanged newCollectionNotifyPropertyChanged)
            newCollectionNotifyPropertyChanged.CollectionChanged += mapa3DComponent.Veiculos_CollectionChanged;

        if (oldValue != null)
            for (int i = 0; i < oldValue.Count; i++)
            {
                var dispositivoTrabalhando = oldValue[i];
                dispositivoTrabalhando.PropertyChanged -= mapa3DComponent.DispositivoTrabalhando_PropertyChanged;
                mapa3DComponent.veiculosLigados.Remove(dispositivoTrabalhando);
                // Devices are matched by Identidade, not by reference. For example, if old holds A
                // and B and new holds B2 with B's Identidade, only A's marker is removed. B's
                // marker stays for AddVehicle to keep.
                if (newValue?.Any(x => x.Identidade == dispositivoTrabalhando.Identidade) != true)
                    mapa3DComponent.RemoveVehicle(dispositivoTrabalhando);
            }

        if (newValue != null)
            for (int i = 0; i < newValue.Count; i++)
            {
                var dispositivoTrabalhando = newValue[i];
                dispositivoTrabalhando.PropertyChanged += mapa3DComponent.DispositivoTrabalhando_PropertyChanged;
                mapa3DComponent.veiculosLigados.Add(dispositivoTrabalhando);
            }

        // A null Veiculos clears every marker. A new collection adds its devices; AddVehicle
        // keeps the marker of an Identidade already shown.
        if (mapa3DComponent.Veiculos == null)
            mapa3DComponent.RemoveAllVehicles();
        else
        {
            foreach (var veiculo in mapa3DComponent.Veiculos)
                mapa3DComponent.AddVehicle(veiculo);
        }
    }
    /// <summary>
    /// Reacts to edits of the bound Veiculos collection. Replace is handled as a Remove of the old
    /// devices followed by an Add of the new ones; Move leaves the markers and the PropertyChanged
    /// subscriptions as they were.
    /// </summary>
    private void Veiculos_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems != null)
                    foreach (DispositivoTrabalhando dispositivoTrabalhando in e.NewItems)
                    {
                        // The marker is added first, so the subscription below only sees updates
                        // for a device that already has a marker.
                        AddVehicle(dispositivoTrabalhando);
                        dispositivoTrabalhando.PropertyChanged += DispositivoTrabalhando_PropertyChanged;
                        veiculosLigados.Add(dispositivoTrabalhando);
                    }
                break;
            case NotifyCollectionChangedAction.Replace:
            case NotifyCollectionChangedAction.Remove:
                // The event's item lists are copied into typed collections so that Except can
                // compare them. Except also yields each old item once, so an item listed twice is
                // detached a single time.
                var newItems = new Collection<DispositivoTrabalhando>();
                if (e.NewItems != null)
                {
                    foreach (DispositivoTrabalhando dispositivoTrabalhando in e.NewItems)
                        newItems.Add(dispositivoTrabalhando);
                }

                Collection<DispositivoTrabalhando> oldItems = new Collection<DispositivoTrabalhando>();
                if (e.OldItems != null)
                {
                    foreach (DispositivoTrabalhando dispositivoTrabalhando in e.OldItems)
                        oldItems.Add(dispositivoTrabalhando);
                }

                // Only old items absent from NewItems are unsubscribed, forgotten and have their
                // markers removed. For a plain Remove, NewItems is null, so every old item
                // qualifies.
                foreach (DispositivoTrabalhando dispositivoTrabalhando in oldItems.Except(newItems))
                {
                    dispositivoTrabalhando.PropertyChanged -= DispositivoTrabalhando_PropertyChanged;
                    veiculosLigados.Remove(dispositivoTrabalhando);
                    RemoveVehicle(dispositivoTrabalhando);
                }
                if (e.Action == NotifyCollectionChangedAction.Replace)
                    goto case NotifyCollectionChangedAction.Add;
                break;
            // On Reset the collection is usually already empty when the event fires, so the devices
            // wired so far are the ones unsubscribed, while every marker is removed.
            case NotifyCollectionChangedAction.Reset:
                foreach (var item in veiculosLigados)
                    item.PropertyChanged -= DispositivoTrabalhando_PropertyChanged;
                veiculosLigados.Clear();

                RemoveAllVehicles();
                break;
        }
    }
    /// <summary>
    /// The property name in e is not checked, so any change reloads both the position and the
    /// heading. A sender that is not a DispositivoTrabalhando is ignored and no redraw is
    /// requested.
    /// </summary>
    private void DispositivoTrabalhando_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var dispositivoTrabalhando = sender as DispositivoTrabalhando;

        if (dispositivoTrabalhando != null)
        {
            UpdateDeviceData(dispositivoTrabalhando.Identidade, dispositivoTrabalhando.Status.StatusSensorPosicao.Posicao);
            UpdateDeviceRotation(dispositivoTrabalhando.Identidade, dispositivoTrabalhando.Status.StatusSensorPosicao.Heading);
            // InvalidateDraw runs after both updates, so a single redraw shows the new position
            // and the new heading together.
            InvalidateDraw();
        }
    }



    private float dataScale = 0.3f;
    /// <summary>
    /// A null SelectedVehicle returns before SelectVehicle, so clearing the property does not call
    /// SelectVehicle at all.
    /// </summary>
    private static void SelectedVehiclePropertyChanged(Mapa3DComponent map3d, AvaloniaPropertyChangedEventArgs e)
    {
        if (map3d.SelectedVehicle == null) return;

        map3d.SelectVehicle(map3d.SelectedVehicle);
    }

    /// <summary>
    /// Each layer's SetMaxFind receives the current GeometryCount. Null entries are skipped through
    /// the null-conditional call. Layers added to these dictionaries after this runs are not
    /// reached from here.
    /// </summary>
    private static void GeometryCountPropertyChanged(Mapa3DComponent map3d, AvaloniaPropertyChangedEventArgs e)
    {
        foreach (var kv in map3d.layersTelemetryContinues)
            kv.Value?.SetMaxFind(map3d.GeometryCount);

        foreach (var kv in map3d.layersTelemetryContinuesSummarized)
            kv.Value?.SetMaxFind(map3d.GeometryCount);

        foreach (var kv in map3d.layersTelemetryIntermittent)
            kv.Value?.SetMaxFind(map3d.GeometryCount);

        foreach (var kv in map3d.layersTelemetryIntermittentSummarized)
            kv.Value?.SetMaxFind(map3d.GeometryCount);

        foreach (var kv in map3d.layersTelemetryPunctual)
            kv.Value?.SetMaxFind(map3d.GeometryCount);

        foreach (var kv in map3d.layersTelemetryPunctualSummarized)
            kv.Value?.SetMaxFind(map3d.GeometryCount);

        foreach (var kv in map3d.layersAlarmNotification)
            kv.Value?.SetMaxFind(map3d.GeometryCount);

        foreach (var kv in map3d.layersAlarmNotificationSummarized)
            kv.Value?.SetMaxFind(map3d.GeometryCount);
    }

    /// <summary>
    /// Mirrors GeometryCountPropertyChanged, passing UpdateDistance to SetUpdateDistance on each
    /// non-null layer in the same eight dictionaries.
    /// </summary>
    private static void UpdateDistancePropertyChanged(Mapa3DComponent map3d, AvaloniaPropertyChangedEventArgs e)
    {
        foreach (var kv in map3d.layersTelemetryContinues)
            kv.Value?.SetUpdateDistance(map3d.UpdateDistance);

        foreach (var kv in map3d.layersTelemetryContinuesSummarized)
            kv.Value?.SetUpdateDistance(map3d.UpdateDistance);

        foreach (var kv in map3d.layersTelemetryIntermittent)
            kv.Value?.SetUpdateDistance(map3d.UpdateDistance);

        foreach (var kv in map3d.layersTelemetryIntermittentSummarized)
            kv.Value?.SetUpdateDistance(map3d.UpdateDistance);

        foreach (var kv in map3d.layersTelemetryPunctual)
            kv.Value?.SetUpdateDistance(map3d.UpdateDistance);

        foreach (var kv in map3d.layersTelemetryPunctualSummarized)
            kv.Value?.SetUpdateDistance(map3d.UpdateDistance);

        foreach (var kv in map3d.layersAlarmNotification)
            kv.Value?.SetUpdateDistance(map3d.UpdateDistance);

        foreach (var kv in map3d.layersAlarmNotificationSummarized)
            kv.Value?.SetUpdateDistance(map3d.UpdateDistance);
    }

    /// <summary>
    /// Recurses through ParentOf relationships, so the colour reaches the entity and every
    /// descendant. An entity without a MaterialComponent is left unchanged, but its children are
    /// still visited. For example, a root without material whose child has one ends with only the
    /// child recoloured. The recursion goes as deep as the hierarchy does.
    /// </summary>
    private void SetMeshesColor(Entity e, Vector4 color)
    {
        if (e.Has<MaterialComponent>())
        {
            // The component is taken by ref, so setting Albedo writes into the stored component
            // rather than into a local copy.
            ref var material = ref e.Get<MaterialComponent>();
            material.Albedo = color;
        }

        if (e.HasRelationship<ParentOf>())
        {
            ref var childRelationships = ref e.GetRelationships<ParentOf>();
            var enumerator = childRelationships.GetEnumerator();

            while (enumerator.MoveNext())
            {
                // Each relationship entry's Key is the child entity, which is coloured with the
                // same colour before the loop moves on.
                var child = enumerator.Current;
                SetMeshesColor(child.Key, color);
            }
        }
    }
}
