/*
 * Keeps the 3D map's per-device layers in step with an observable list of working devices. When a
 * device arrives through Add or Replace, AddDeviceLayers creates one KdTreeLayer for each of its
 * eight telemetry and alarm collections, keyed by the device's Identidade, and draws the readings
 * already held. Handlers subscribed on each collection then forward later changes. Removal drops
 * the layers and undoes the same sixteen subscriptions, and dispositivosLigados tracks the wired
 * devices so that a Reset, which carries no items, can still unwire them. Visibility and legend
 * changes apply at once when the layer is found and are otherwise deferred through functionQueue,
 * while a sensor change queues a clear followed by a full redraw.
 */
using System.Collections.Specialized;
using System.ComponentModel;

using Solribex.Apresentacao.Engine3D.Renderer;

using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados;

using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia;
public partial class Mapa3DComponent : GPUAcceleratedFramedComponent, IDisposable
{
    /// <summary>
    /// Handles changes to the device list. Every branch takes an item only when it is a
    /// DispositivoTrabalhandoPorAplicacao, so items of any other type are skipped. The sixteen
    /// subscriptions made in the Add and Replace-new blocks are the same sixteen undone in the
    /// Remove and Replace-old blocks. A new collection kind has to be wired into all four blocks
    /// and into AddDeviceLayers to stay consistent.
    /// </summary>
    private void DispositivoTrabalhandoPorAplicacao_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Move has no case, so reordering the device list leaves layers and subscriptions
        // unchanged.
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:

                // NewItems can be null, for example on a Reset raised by the collection itself, so
                // it is checked before enumerating.
                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                    {
                        if (item is DispositivoTrabalhandoPorAplicacao dispositivo)
                        {
                            // Layers are created and existing readings drawn before any handler is
                            // attached, so the layers keyed by Identidade already exist when a
                            // later CollectionChanged handler adds a reading.
                            AddDeviceLayers(dispositivo);
                            // Recording the device here is what lets the Reset branch find it
                            // later, since Reset events carry no OldItems.
                            dispositivosLigados.Add(dispositivo);

                            // Readings added later reach the layers through the CollectionChanged
                            // handlers.
                            dispositivo.ColecaoTelemetriaContinua.PropertyChanged += ColecaoTelemetriaContinua_PropertyChanged;
                            dispositivo.ColecaoTelemetriaContinua.Telemetrias.CollectionChanged += ColecaoTelemetriaContinua_CollectionChanged;

                            dispositivo.ColecaoTelemetriaContinuaResumida.PropertyChanged += ColecaoTelemetriaContinuaResumida_PropertyChanged;
                            dispositivo.ColecaoTelemetriaContinuaResumida.Telemetrias.CollectionChanged += ColecaoTelemetriaContinuaResumida_CollectionChanged;

                            dispositivo.ColecaoTelemetriaIntermitente.PropertyChanged += ColecaoTelemetriaIntermitente_PropertyChanged;
                            dispositivo.ColecaoTelemetriaIntermitente.Telemetrias.CollectionChanged += ColecaoTelemetriaIntermitente_CollectionChanged;

                            dispositivo.ColecaoTelemetriaIntermitenteResumida.PropertyChanged += ColecaoTelemetriaIntermitenteResumida_PropertyChanged;
                            dispositivo.ColecaoTelemetriaIntermitenteResumida.Telemetrias.CollectionChanged += ColecaoTelemetriaIntermitenteResumida_CollectionChanged;

                            dispositivo.ColecaoTelemetriaPontual.PropertyChanged += ColecaoTelemetriaPontual_PropertyChanged;
                            dispositivo.ColecaoTelemetriaPontual.Telemetrias.CollectionChanged += ColecaoTelemetriaPontual_CollectionChanged;

                            dispositivo.ColecaoTelemetriaPontualResumida.PropertyChanged += ColecaoTelemetriaPontualResumida_PropertyChanged;
                            dispositivo.ColecaoTelemetriaPontualResumida.Telemetrias.CollectionChanged += ColecaoTelemetriaPontualResumida_CollectionChanged;

                            dispositivo.ColecaoApontamentoAlarme.PropertyChanged += ColecaoApontamentoAlarme_PropertyChanged;
                            dispositivo.ColecaoApontamentoAlarme.Alarmes.CollectionChanged += ColecaoApontamentoAlarme_CollectionChanged;

                            dispositivo.ColecaoApontamentoAlarmeResumido.PropertyChanged += ColecaoApontamentoAlarmeResumido_PropertyChanged;
                            dispositivo.ColecaoApontamentoAlarmeResumido.Alarmes.CollectionChanged += ColecaoApontamentoAlarmeResumido_CollectionChanged;
                        }
                    }
                }
                break;
            // Undoes the Add steps for each removed device. Detaching a handler with -= when it
            // was never attached does nothing in C#, so a device that was never wired reaches
            // RemoveLayer without an error from the unsubscribe lines.
            case NotifyCollectionChangedAction.Remove:
                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems)
                    {
                        if (item is DispositivoTrabalhandoPorAplicacao dispositivo)
                        {
                            // RemoveLayer receives only the Identidade, so it depends on all eight
                            // layers of a device sharing that one key.
                            RemoveLayer(dispositivo.Identidade);
                            dispositivosLigados.Remove(dispositivo);

                            dispositivo.ColecaoTelemetriaContinua.PropertyChanged -= ColecaoTelemetriaContinua_PropertyChanged;
                            dispositivo.ColecaoTelemetriaContinua.Telemetrias.CollectionChanged -= ColecaoTelemetriaContinua_CollectionChanged;

                            dispositivo.ColecaoTelemetriaContinuaResumida.PropertyChanged -= ColecaoTelemetriaContinuaResumida_PropertyChanged;
                            dispositivo.ColecaoTelemetriaContinuaResumida.Telemetrias.CollectionChanged -= ColecaoTelemetriaContinuaResumida_CollectionChanged;

                            dispositivo.ColecaoTelemetriaIntermitente.PropertyChanged -= ColecaoTelemetriaIntermitente_PropertyChanged;
                            dispositivo.ColecaoTelemetriaIntermitente.Telemetrias.CollectionChanged -= ColecaoTelemetriaIntermitente_CollectionChanged;

                            dispositivo.ColecaoTelemetriaIntermitenteResumida.PropertyChanged -= ColecaoTelemetriaIntermitenteResumida_PropertyChanged;
                            dispositivo.ColecaoTelemetriaIntermitenteResumida.Telemetrias.CollectionChanged -= ColecaoTelemetriaIntermitenteResumida_CollectionChanged;

                            dispositivo.ColecaoTelemetriaPontual.PropertyChanged -= ColecaoTelemetriaPontual_PropertyChanged;
                            dispositivo.ColecaoTelemetriaPontual.Telemetrias.CollectionChanged -= ColecaoTelemetriaPontual_CollectionChanged;

                            dispositivo.ColecaoTelemetriaPontualResumida.PropertyChanged -= ColecaoTelemetriaPontualResumida_PropertyChanged;
                            dispositivo.ColecaoTelemetriaPontualResumida.Telemetrias.CollectionChanged -= ColecaoTelemetriaPontualResumida_CollectionChanged;

                            dispositivo.ColecaoApontamentoAlarme.PropertyChanged -= ColecaoApontamentoAlarme_PropertyChanged;
                            dispositivo.ColecaoApontamentoAlarme.Alarmes.CollectionChanged -= ColecaoApontamentoAlarme_CollectionChanged;

                            dispositivo.ColecaoApontamentoAlarmeResumido.PropertyChanged -= ColecaoApontamentoAlarmeResumido_PropertyChanged;
                            dispositivo.ColecaoApontamentoAlarmeResumido.Alarmes.CollectionChanged -= ColecaoApontamentoAlarmeResumido_CollectionChanged;
                        }
                    }
                }
                break;
            // Replace first fully unwires the old devices and then wires the new ones. If an old
            // and a new device share an Identidade, the old layers are removed before the new ones
            // are created under that key.
            case NotifyCollectionChangedAction.Replace:
                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems)
                    {
                        if (item is DispositivoTrabalhandoPorAplicacao dispositivo)
                        {
                            RemoveLayer(dispositivo.Identidade);
                            dispositivosLigados.Remove(dispositivo);

                            dispositivo.ColecaoTelemetriaContinua.PropertyChanged -= ColecaoTelemetriaContinua_PropertyChanged;
                            dispositivo.ColecaoTelemetriaContinua.Telemetrias.CollectionChanged -= ColecaoTelemetriaContinua_CollectionChanged;

                            dispositivo.ColecaoTelemetriaContinuaResumida.PropertyChanged -= ColecaoTelemetriaContinuaResumida_PropertyChanged;
                            dispositivo.ColecaoTelemetriaContinuaResumida.Telemetrias.CollectionChanged -= ColecaoTelemetriaContinuaResumida_CollectionChanged;

                            dispositivo.ColecaoTelemetriaIntermitente.PropertyChanged -= ColecaoTelemetriaIntermitente_PropertyChanged;
                            dispositivo.ColecaoTelemetriaIntermitente.Telemetrias.CollectionChanged -= ColecaoTelemetriaIntermitente_CollectionChanged;

                            dispositivo.ColecaoTelemetriaIntermitenteResumida.PropertyChanged -= ColecaoTelemetriaIntermitenteResumida_PropertyChanged;
                            dispositivo.ColecaoTelemetriaIntermitenteResumida.Telemetrias.CollectionChanged -= ColecaoTelemetriaIntermitenteResumida_CollectionChanged;

                            dispositivo.ColecaoTelemetriaPontual.PropertyChanged -= ColecaoTelemetriaPontual_PropertyChanged;
                            dispositivo.ColecaoTelemetriaPontual.Telemetrias.CollectionChanged -= ColecaoTelemetriaPontual_CollectionChanged;

                            dispositivo.ColecaoTelemetriaPontualResumida.PropertyChanged -= ColecaoTelemetriaPontualResumida_PropertyChanged;
                            dispositivo.ColecaoTelemetriaPontualResumida.Telemetrias.CollectionChanged -= ColecaoTelemetriaPontualResumida_CollectionChanged;

                            dispositivo.ColecaoApontamentoAlarme.PropertyChanged -= ColecaoApontamentoAlarme_PropertyChanged;
                            dispositivo.ColecaoApontamentoAlarme.Alarmes.CollectionChanged -= ColecaoApontamentoAlarme_CollectionChanged;

                            dispositivo.ColecaoApontamentoAlarmeResumido.PropertyChanged -= ColecaoApontamentoAlarmeResumido_PropertyChanged;
                            dispositivo.ColecaoApontamentoAlarmeResumido.Alarmes.CollectionChanged -= ColecaoApontamentoAlarmeResumido_CollectionChanged;
                        }
                    }
                }
                // The new side of a Replace repeats the Add branch step for step.
                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                    {
                        if (item is DispositivoTrabalhandoPorAplicacao dispositivo)
                        {
                            // As in Add, the layers are created and the readings the new device
                            // already holds are drawn.
                            AddDeviceLayers(dispositivo);
                            dispositivosLigados.Add(dispositivo);

                            dispositivo.ColecaoTelemetriaContinua.PropertyChanged += ColecaoTelemetriaContinua_PropertyChanged;
                            dispositivo.ColecaoTelemetriaContinua.Telemetrias.CollectionChanged += ColecaoTelemetriaContinua_CollectionChanged;

                            dispositivo.ColecaoTelemetriaContinuaResumida.PropertyChanged += ColecaoTelemetriaContinuaResumida_PropertyChanged;
                            dispositivo.ColecaoTelemetriaContinuaResumida.Telemetrias.CollectionChanged += ColecaoTelemetriaContinuaResumida_CollectionChanged;

                            dispositivo.ColecaoTelemetriaIntermitente.PropertyChanged += ColecaoTelemetriaIntermitente_PropertyChanged;
                            dispositivo.ColecaoTelemetriaIntermitente.Telemetrias.CollectionChanged += ColecaoTelemetriaIntermitente_CollectionChanged;

                            dispositivo.ColecaoTelemetriaIntermitenteResumida.PropertyChanged += ColecaoTelemetriaIntermitenteResumida_PropertyChanged;
                            dispositivo.ColecaoTelemetriaIntermitenteResumida.Telemetrias.CollectionChanged += ColecaoTelemetriaIntermitenteResumida_CollectionChanged;

                            dispositivo.ColecaoTelemetriaPontual.PropertyChanged += ColecaoTelemetriaPontual_PropertyChanged;
                            dispositivo.ColecaoTelemetriaPontual.Telemetrias.CollectionChanged += ColecaoTelemetriaPontual_CollectionChanged;

                            dispositivo.ColecaoTelemetriaPontualResumida.PropertyChanged += ColecaoTelemetriaPontualResumida_PropertyChanged;
                            dispositivo.ColecaoTelemetriaPontualResumida.Telemetrias.CollectionChanged += ColecaoTelemetriaPontualResumida_CollectionChanged;

                            dispositivo.ColecaoApontamentoAlarme.PropertyChanged += ColecaoApontamentoAlarme_PropertyChanged;
                            dispositivo.ColecaoApontamentoAlarme.Alarmes.CollectionChanged += ColecaoApontamentoAlarme_CollectionChanged;

                            dispositivo.ColecaoApontamentoAlarmeResumido.PropertyChanged += ColecaoApontamentoAlarmeResumido_PropertyChanged;
                            dispositivo.ColecaoApontamentoAlarmeResumido.Alarmes.CollectionChanged += ColecaoApontamentoAlarmeResumido_CollectionChanged;
                        }
                    }
                }
                break;
            // Reset carries no OldItems, so the devices wired so far go through the Remove branch
            // before the layers are dropped.
            case NotifyCollectionChangedAction.Reset:
                // Ação de limpar a lista inteira
                DispositivoTrabalhandoPorAplicacao_CollectionChanged(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, dispositivosLigados.ToList()));
                // The Remove call above receives a ToList copy because the Remove branch deletes
                // from dispositivosLigados while it runs, and enumerating the live list would fail
                // once it changed. RemoveAllLayers then drops whatever layers remain after every
                // wired device has been unwired.
                RemoveAllLayers();
                break;
        }
    }

    /// <summary>
    /// All eight layers are created before any reading is added, since AddPolygonImutable looks
    /// layers up by Identidade. Then the readings and alarms the device already holds are drawn.
    /// </summary>
    private void AddDeviceLayers(DispositivoTrabalhandoPorAplicacao dispositivo)
    {
        // Each layer takes its collection's Legenda when it is created. Later legend changes
        // arrive through the PropertyChanged handlers.
        CreateKdTreeLayer(TelemetryType.Continues, dispositivo.Identidade, dispositivo.ColecaoTelemetriaContinua.Legenda);
        CreateKdTreeLayer(TelemetryType.ContinuesSummarized, dispositivo.Identidade, dispositivo.ColecaoTelemetriaContinuaResumida.Legenda);
        CreateKdTreeLayer(TelemetryType.Intermittent, dispositivo.Identidade, dispositivo.ColecaoTelemetriaIntermitente.Legenda);
        CreateKdTreeLayer(TelemetryType.IntermittentSummarized, dispositivo.Identidade, dispositivo.ColecaoTelemetriaIntermitenteResumida.Legenda);
        CreateKdTreeLayer(TelemetryType.Punctual, dispositivo.Identidade, dispositivo.ColecaoTelemetriaPontual.Legenda);
        CreateKdTreeLayer(TelemetryType.PunctualSummarized, dispositivo.Identidade, dispositivo.ColecaoTelemetriaPontualResumida.Legenda);
        CreateKdTreeLayer(TelemetryType.AlarmNotification, dispositivo.Identidade, dispositivo.ColecaoApontamentoAlarme.Legenda);
        CreateKdTreeLayer(TelemetryType.AlarmNotificationSummarized, dispositivo.Identidade, dispositivo.ColecaoApontamentoAlarmeResumido.Legenda);

        // Existing readings are drawn in a fixed order: continuous, intermittent, punctual, then
        // alarms, each full collection before its summarized one. An empty collection skips its
        // loop.
        for (int x = 0; x < dispositivo.ColecaoTelemetriaContinua.Telemetrias.Count; x++)
            AddPolygonImutable(dispositivo.ColecaoTelemetriaContinua.Telemetrias[x]);

        for (int x = 0; x < dispositivo.ColecaoTelemetriaContinuaResumida.Telemetrias.Count; x++)
            AddPolygonImutable(dispositivo.ColecaoTelemetriaContinuaResumida.Telemetrias[x]);

        for (int x = 0; x < dispositivo.ColecaoTelemetriaIntermitente.Telemetrias.Count; x++)
            AddPolygonImutable(dispositivo.ColecaoTelemetriaIntermitente.Telemetrias[x]);

        for (int x = 0; x < dispositivo.ColecaoTelemetriaIntermitenteResumida.Telemetrias.Count; x++)
            AddPolygonImutable(dispositivo.ColecaoTelemetriaIntermitenteResumida.Telemetrias[x]);

        for (int x = 0; x < dispositivo.ColecaoTelemetriaPontual.Telemetrias.Count; x++)
            AddPolygonImutable(dispositivo.ColecaoTelemetriaPontual.Telemetrias[x]);

        for (int x = 0; x < dispositivo.ColecaoTelemetriaPontualResumida.Telemetrias.Count; x++)
            AddPolygonImutable(dispositivo.ColecaoTelemetriaPontualResumida.Telemetrias[x]);

        // The alarm collections expose Alarmes rather than Telemetrias, and their items are passed
        // to the same AddPolygonImutable.
        for (int x = 0; x < dispositivo.ColecaoApontamentoAlarme.Alarmes.Count; x++)
            AddPolygonImutable(dispositivo.ColecaoApontamentoAlarme.Alarmes[x]);

        for (int x = 0; x < dispositivo.ColecaoApontamentoAlarmeResumido.Alarmes.Count; x++)
            AddPolygonImutable(dispositivo.ColecaoApontamentoAlarmeResumido.Alarmes[x]);
    }

    /// <summary>
    /// Applies property changes of a device's continuous collection to its layer. The direct cast
    /// throws for a sender of another type, so only a null sender reaches the early return.
    /// </summary>
    private void ColecaoTelemetriaContinua_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var colecao = (ColecaoTelemetriaContinua)sender;

        if (colecao == null)
            return;

        // TryGetValue leaves found null when no layer is registered for this Identidade yet. That
        // null selects the deferred path in the Visivel and Legenda cases.
        layersTelemetryContinues.TryGetValue(colecao.Identidade, out KdTreeLayer found);

        switch (e.PropertyName)
        {
            case nameof(colecao.Visivel):
                // A handler is for the components thread, while the function need to execution in UI thread, because of GL
                // That's why we use a queue
                if (found == null)
                {
                    // The queued action indexes the dictionary directly, so it throws if the layer
                    // is still absent when the action runs. It reads colecao.Visivel at run time
                    // rather than at queue time, so it applies the latest value.
                    functionQueue.Enqueue(() =>
                    {
                        layersTelemetryContinues[colecao.Identidade].Visible = colecao.Visivel;
                    });
                    break;
                }

                // When the layer exists, the flag is set at once without going through the queue.
                found.Visible = colecao.Visivel;
                break;
            // Works like Visivel with the test inverted: the legend is set directly when the layer
            // is found and queued otherwise.
            case nameof(colecao.Legenda):
                if (found != null)
                {
                    found.Legend = colecao.Legenda;
                    break;
                }

                functionQueue.Enqueue(() =>
                {
                    layersTelemetryContinues[colecao.Identidade].Legend = colecao.Legenda;
                });
                break;
            // A sensor change rebuilds the layer through two queued actions, a clear and then a
            // redraw. The redraw reads colecao.Telemetrias when it runs, so it draws the list as
            // it stands at that moment, including readings added after the event was raised.
            case nameof(colecao.IdentidadeSensor):
                functionQueue.Enqueue(() =>
                {
                    layersTelemetryContinues[colecao.Identidade].Clear();
                });
                functionQueue.Enqueue(() =>
                {
                    for (int x = 0; x < colecao.Telemetrias.Count; x++)
                    {
                        AddPolygonImutable(colecao.Telemetrias[x]);
                    }
                });
                break;
            // LegendaSecao changes are deliberately ignored, and any property name without a case
            // also has no effect.
            case nameof(colecao.LegendaSecao):
                break;
        }
    }

    /// <summary>
    /// Only Add and Reset change the layer. Remove has an empty case and Replace falls to default,
    /// so readings removed from the list stay drawn until a Reset or a sensor change clears the
    /// layer.
    /// </summary>
    private void ColecaoTelemetriaContinua_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems != null)
                {
                    // The typed foreach casts each new item to TelemetriaContinuaGeometria and
                    // throws InvalidCastException for an item of another type.
                    foreach (TelemetriaContinuaGeometria item in e.NewItems)
                    {
                        AddPolygonImutable(item);
                    }
                }
                break;

            case NotifyCollectionChangedAction.Remove:
                break;

            case NotifyCollectionChangedAction.Reset:
                // The sender is the Telemetrias list, so the collection is the one that holds it.
                var colecao = DispositivosTrabalhandoPorAplicacao?.Select(d => d.ColecaoTelemetriaContinua).FirstOrDefault(c => c.Telemetrias == sender);
                // colecao is null when the device list is null or when no device's continuous
                // collection owns this Telemetrias list. In that case nothing is cleared.
                if (colecao != null)
                {
                    // Unlike the sensor-change path, this clear runs at once rather than through
                    // functionQueue. It uses the indexer, so a missing layer throws here.
                    layersTelemetryContinues[colecao.Identidade].Clear();
                }

                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Follows the same scheme as the continuous handler but against
    /// layersTelemetryContinuesSummarized. There is no LegendaSecao case, so that property and any
    /// other unlisted name fall out of the switch with no effect.
    /// </summary>
    private void ColecaoTelemetriaContinuaResumida_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var colecao = (ColecaoTelemetriaContinuaResumida)sender;

        if (colecao == null)
            return;

        // A null found here again means no summarized layer exists yet for this Identidade, and
        // the Visivel and Legenda cases then defer their work.
        layersTelemetryContinuesSummarized.TryGetValue(colecao.Identidade, out KdTreeLayer found);

        switch (e.PropertyName)
        {
            case nameof(colecao.Visivel):
                if (found == null)
                {
                    // As in the continuous handler, the deferred setter reads Visivel only when it
                    // runs and throws if the layer still cannot be found by Identidade.
                    functionQueue.Enqueue(() =>
                    {
                        layersTelemetryContinuesSummarized[colecao.Identidade].Visible = colecao.Visivel;
                    });
                    break;
                }

                found.Visible = colecao.Visivel;
                break;
            case nameof(colecao.Legenda):
                if (found != null)
                {
                    found.Legend = colecao.Legenda;
                    break;
                }

                functionQueue.Enqueue(() =>
                {
                    layersTelemetryContinuesSummarized[colecao.Identidade].Legend = colecao.Legenda;
                });
                break;
            case nameof(colecao.IdentidadeSensor):

                // The summarized rebuild differs from the continuous one in two ways. The clearing
                // action also forces a full garbage collection right after the layer is emptied.
                // The redraw calls CheckError after each reading it adds.
                functionQueue.Enqueue(() =>
                {
                    layersTelemetryContinuesSummarized[colecao.Identidade].Clear();
                    GC.Collect();
                });
                // This action is enqueued after the clear, so the redraw follows the emptied
                // layer. It iterates by index over the current Count, so a list of zero readings
                // leaves the layer empty.
                functionQueue.Enqueue(() =>
                {
                    for (int x = 0; x < colecao.Telemetrias.Count; x++)
                    {
                        AddPolygonImutable(colecao.Telemetrias[x]);
                        CheckError();
                    }
                });

                break;
        }
    }
}
