/*
 * Keeps the 3D map's per-device telemetry layers in step with a bindable collection of devices
 * working per application. When that collection property is replaced, the change handler moves the
 * subscription from the old collection to the new one, then replays the old items as a removal and
 * the new items as an addition. CreateKdTreeLayer reserves a null map entry at once and builds the
 * KdTreeLayer only when its action queued on functionQueue runs, so the eight layer maps can hold
 * null values until then. RemoveLayer and RemoveAllLayers clear each built layer before dropping
 * its entry, and both skip these null placeholders.
 */
using Avalonia;
using Avalonia.Threading;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Apresentacao.Engine3D.Renderer;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia;

public partial class Mapa3DComponent : GPUAcceleratedFramedComponent, IDisposable
{
    /// <summary>
    /// Posts the action to the Avalonia UI thread's dispatcher and returns without waiting. The
    /// action runs later, after work already posted, so any state it reads may have changed by
    /// then.
    /// </summary>
    private void OnUiThread(Action action)
    {
        Dispatcher.UIThread.Post(action);
    }

    /// <summary>
    /// The getter returns the backing field, and the setter goes through SetAndRaise, which raises
    /// the property change only when the new reference differs from the stored one. Assigning the
    /// same collection again triggers no replay.
    /// </summary>
    public ObservableCollection<DispositivoTrabalhandoPorAplicacao>? DispositivosTrabalhandoPorAplicacao
    {
        get => collectionDispositivoTrabalhandoPorAplicacao;
        set => SetAndRaise(DispositivosTrabalhandoPorAplicacaoProperty, ref collectionDispositivoTrabalhandoPorAplicacao, value);
    }

    /// <summary>
    /// Detaching from the old collection before attaching to the new one keeps the component from
    /// receiving change events from a collection it no longer shows. If the same handler were
    /// attached twice, each change would be handled twice. A null old or new value fails the
    /// pattern test and is skipped. The devices of each list go through the list's own Remove and
    /// Add handling, so they are unwired or wired and drawn as if removed or added one by one.
    /// </summary>
    private static void DispositivosTrabalhandoPorAplicacaoPropertyChanged(Mapa3DComponent mapa3DComponent, AvaloniaPropertyChangedEventArgs e)
    {
        var newCollection = (ObservableCollection<DispositivoTrabalhandoPorAplicacao>?)e.NewValue;
        var oldCollection = (ObservableCollection<DispositivoTrabalhandoPorAplicacao>?)e.OldValue;

        if (oldCollection is INotifyCollectionChanged oldNcc) oldNcc.CollectionChanged -= mapa3DComponent.DispositivoTrabalhandoPorAplicacao_CollectionChanged;

        if (newCollection is INotifyCollectionChanged newNcc) newNcc.CollectionChanged += mapa3DComponent.DispositivoTrabalhandoPorAplicacao_CollectionChanged;

        // ToList copies the items into a new list, so the replayed event carries a snapshot and
        // not the live collection. Remove is replayed before Add, so a device found in both the
        // old and the new collection is seen as removed first and then added back.
        if (oldCollection != null) mapa3DComponent.DispositivoTrabalhandoPorAplicacao_CollectionChanged(oldCollection, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldCollection.ToList()));

        if (newCollection != null) mapa3DComponent.DispositivoTrabalhandoPorAplicacao_CollectionChanged(newCollection, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newCollection.ToList()));
    }

    private void CreateKdTreeLayer(TelemetryType telemetryType, IdentidadeDispositivoAplicando identidadeDispositivoAplicando, LegendWithPaint legend)
    {
        // The layer shape follows the telemetry type. Continues uses Quad. ContinuesSummarized,
        // Intermittent and IntermittentSummarized use Polygon. Punctual, AlarmNotification and
        // their summarized forms use Circle. A type with no case here creates nothing and reserves
        // nothing.
        switch (telemetryType)
        {
            case TelemetryType.Continues:
                // The lambda does not run here but later, when functionQueue is drained, which is
                // the only place the layer is constructed. It stores through the indexer, so it
                // overwrites the placeholder or any earlier layer for the same device.
                functionQueue.Enqueue(() =>
                {
                    var layer = new KdTreeLayer(KdTreeLayer.LayerType.Quad, 10000, UpdateDistance, GeometryCount, legend);
                    layersTelemetryContinues[identidadeDispositivoAplicando] = layer;
                });

                // Reserves the key now with a null placeholder so the device is already listed
                // before its layer exists. The ContainsKey test prevents a duplicate Add when the
                // same device is created twice. In that case the existing value is kept and the
                // second queued action replaces it later.
                if (!layersTelemetryContinues.ContainsKey(identidadeDispositivoAplicando))
                    layersTelemetryContinues.Add(identidadeDispositivoAplicando, null!);
                break;
            case TelemetryType.ContinuesSummarized:
                functionQueue.Enqueue(() =>
                {
                    var layer = new KdTreeLayer(KdTreeLayer.LayerType.Polygon, 10000, UpdateDistance, GeometryCount, legend);
                    layersTelemetryContinuesSummarized[identidadeDispositivoAplicando] = layer;
                });

                if (!layersTelemetryContinuesSummarized.ContainsKey(identidadeDispositivoAplicando))
                    layersTelemetryContinuesSummarized.Add(identidadeDispositivoAplicando, null!);
                break;
            case TelemetryType.Intermittent:
                functionQueue.Enqueue(() =>
                {
                    var layer = new KdTreeLayer(KdTreeLayer.LayerType.Polygon, 10000, UpdateDistance, GeometryCount, legend);
                    layersTelemetryIntermittent[identidadeDispositivoAplicando] = layer;
                });

                if (!layersTelemetryIntermittent.ContainsKey(identidadeDispositivoAplicando))
                    layersTelemetryIntermittent.Add(identidadeDispositivoAplicando, null!);
                break;
            case TelemetryType.IntermittentSummarized:
                functionQueue.Enqueue(() =>
                {
                    var layer = new KdTreeLayer(KdTreeLayer.LayerType.Polygon, 10000, UpdateDistance, GeometryCount, legend);
                    layersTelemetryIntermittentSummarized[identidadeDispositivoAplicando] = layer;
                });

                if (!layersTelemetryIntermittentSummarized.ContainsKey(identidadeDispositivoAplicando))
                    layersTelemetryIntermittentSummarized.Add(identidadeDispositivoAplicando, null!);
                break;
            case TelemetryType.Punctual:
                functionQueue.Enqueue(() =>
                {
                    var layer = new KdTreeLayer(KdTreeLayer.LayerType.Circle, 10000, UpdateDistance, GeometryCount, legend);
                    layersTelemetryPunctual[identidadeDispositivoAplicando] = layer;
                });

                if (!layersTelemetryPunctual.ContainsKey(identidadeDispositivoAplicando))
                    layersTelemetryPunctual.Add(identidadeDispositivoAplicando, null!);
                break;
            case TelemetryType.PunctualSummarized:
                functionQueue.Enqueue(() =>
                {
                    var layer = new KdTreeLayer(KdTreeLayer.LayerType.Circle, 10000, UpdateDistance, GeometryCount, legend);
                    layersTelemetryPunctualSummarized[identidadeDispositivoAplicando] = layer;
                });

                if (!layersTelemetryPunctualSummarized.ContainsKey(identidadeDispositivoAplicando))
                    layersTelemetryPunctualSummarized.Add(identidadeDispositivoAplicando, null!);
                break;
            case TelemetryType.AlarmNotification:
                functionQueue.Enqueue(() =>
                {
                    var layer = new KdTreeLayer(KdTreeLayer.LayerType.Circle, 10000, UpdateDistance, GeometryCount, legend);
                    layersAlarmNotification[identidadeDispositivoAplicando] = layer;
                });

                if (!layersAlarmNotification.ContainsKey(identidadeDispositivoAplicando))
                    layersAlarmNotification.Add(identidadeDispositivoAplicando, null!);
                break;
            case TelemetryType.AlarmNotificationSummarized:
                functionQueue.Enqueue(() =>
                {
                    var layer = new KdTreeLayer(KdTreeLayer.LayerType.Circle, 10000, UpdateDistance, GeometryCount, legend);
                    layersAlarmNotificationSummarized[identidadeDispositivoAplicando] = layer;
                });

                if (!layersAlarmNotificationSummarized.ContainsKey(identidadeDispositivoAplicando))
                    layersAlarmNotificationSummarized.Add(identidadeDispositivoAplicando, null!);
                break;
        }
    }

    /// <summary>
    /// Removes the device from all eight layer maps, clearing each layer before its entry is
    /// dropped. The null-conditional call skips placeholders whose queued construction has not run
    /// yet. Only the map entry is removed in that case.
    /// </summary>
    private void RemoveLayer(IdentidadeDispositivoAplicando identidadeDispositivoAplicando)
    {
        layersTelemetryContinues[identidadeDispositivoAplicando]?.Clear();
        layersTelemetryContinues.Remove(identidadeDispositivoAplicando);

        layersTelemetryContinuesSummarized[identidadeDispositivoAplicando]?.Clear();
        layersTelemetryContinuesSummarized.Remove(identidadeDispositivoAplicando);

        layersTelemetryIntermittent[identidadeDispositivoAplicando]?.Clear();
        layersTelemetryIntermittent.Remove(identidadeDispositivoAplicando);

        layersTelemetryIntermittentSummarized[identidadeDispositivoAplicando]?.Clear();
        layersTelemetryIntermittentSummarized.Remove(identidadeDispositivoAplicando);

        layersTelemetryPunctual[identidadeDispositivoAplicando]?.Clear();
        layersTelemetryPunctual.Remove(identidadeDispositivoAplicando);

        layersTelemetryPunctualSummarized[identidadeDispositivoAplicando]?.Clear();
        layersTelemetryPunctualSummarized.Remove(identidadeDispositivoAplicando);

        layersAlarmNotification[identidadeDispositivoAplicando]?.Clear();
        layersAlarmNotification.Remove(identidadeDispositivoAplicando);

        layersAlarmNotificationSummarized[identidadeDispositivoAplicando]?.Clear();
        layersAlarmNotificationSummarized.Remove(identidadeDispositivoAplicando);
    }

    /// <summary>
    /// Clears every built layer in each of the eight maps and then empties the map. A null value is
    /// a placeholder from CreateKdTreeLayer whose layer has not been built yet, so it is skipped.
    /// </summary>
    private void RemoveAllLayers()
    {
        foreach (var item in layersTelemetryContinues)
            if (item.Value != null) item.Value.Clear();
        // The map is emptied only after the loop has finished enumerating it, not inside the loop.
        layersTelemetryContinues.Clear();

        foreach (var item in layersTelemetryContinuesSummarized)
            if (item.Value != null) item.Value.Clear();
        layersTelemetryContinuesSummarized.Clear();

        foreach (var item in layersTelemetryIntermittent)
            if (item.Value != null) item.Value.Clear();
        layersTelemetryIntermittent.Clear();

        foreach (var item in layersTelemetryIntermittentSummarized)
            if (item.Value != null) item.Value.Clear();
        layersTelemetryIntermittentSummarized.Clear();

        foreach (var item in layersTelemetryPunctual)
            if (item.Value != null) item.Value.Clear();
        layersTelemetryPunctual.Clear();

        foreach (var item in layersTelemetryPunctualSummarized)
            if (item.Value != null) item.Value.Clear();
        layersTelemetryPunctualSummarized.Clear();

        foreach (var item in layersAlarmNotification)
            if (item.Value != null) item.Value.Clear();
        layersAlarmNotification.Clear();

        foreach (var item in layersAlarmNotificationSummarized)
            if (item.Value != null) item.Value.Clear();
        layersAlarmNotificationSummarized.Clear();
    }
}
