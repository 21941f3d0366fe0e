/*
 * Keeps the 3D map's layers in step with five kinds of telemetry collections: continuous
 * summarized, intermittent, intermittent summarized, punctual and punctual summarized. Each kind
 * has a CollectionChanged handler, and every kind except continuous summarized also has a
 * PropertyChanged handler. Layers are stored per kind in their own map, keyed by the owning
 * collection's Identidade. New readings are drawn at once through AddPolygonImutable, and a Reset
 * empties the matching layer. Visibility, legend and sensor changes update or rebuild the layer,
 * mostly as work queued on functionQueue.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Solribex.Apresentacao.Engine3D.Renderer;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitente.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia {
    public partial class Mapa3DComponent : GPUAcceleratedFramedComponent, IDisposable {
        /// <summary>
        /// Follows list changes of continuous summarized readings. Unlike the other four kinds,
        /// this kind has no PropertyChanged handler here, so its layers are never rebuilt for a
        /// legend or sensor change in this file.
        /// </summary>
        private void ColecaoTelemetriaContinuaResumida_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null) {
                        // The typed foreach casts each new item, so an item of any other type
                        // throws InvalidCastException. Items are drawn on the thread that raised
                        // the event, not through functionQueue as the rebuilds below are.
                        foreach (TelemetriaContinuaResumidaGeometria item in e.NewItems) {
                            AddPolygonImutable(item);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                // Reset carries no items, so the layer is found through the Identidade of the
                // collection whose list raised the event, and emptied as a whole.
                case NotifyCollectionChangedAction.Reset:
                    // If DispositivosTrabalhandoPorAplicacao is null, the null-conditional yields
                    // null and nothing is cleared. Each device's list is compared with sender, so
                    // the first device whose Telemetrias is that same list wins.
                    var collection = DispositivosTrabalhandoPorAplicacao?.Select(d => d.ColecaoTelemetriaContinuaResumida).FirstOrDefault(c => c.Telemetrias == sender);
                    if (collection != null) {
                        layersTelemetryContinuesSummarized[collection.Identidade].Clear();
                    }
                    break;
            }
        }
        /// <summary>
        /// Reacts to property changes on an intermittent collection. The layer is fetched once,
        /// before the switch, and is null when no layer is stored under this Identidade. Property
        /// names other than the three handled are ignored.
        /// </summary>
        private void ColecaoTelemetriaIntermitente_PropertyChanged(object? sender, PropertyChangedEventArgs e) {
            var colecao = (ColecaoTelemetriaIntermitente)sender;
            if (colecao == null) return;
            layersTelemetryIntermittent.TryGetValue(colecao.Identidade, out KdTreeLayer? layer);
            switch (e.PropertyName) {
                case nameof(colecao.Visivel):
                    // With no layer yet, the visibility change is queued instead of dropped. The
                    // queued step looks the layer up again by Identidade when it runs, so it
                    // applies to whatever layer is stored by then. With a layer, the change is
                    // applied immediately.
                    if (layer == null) {
                        functionQueue.Enqueue(() => {
                            layersTelemetryIntermittent[colecao.Identidade].Visible = colecao.Visivel;
                        });
                    } else {
                        layer.Visible = colecao.Visivel;
                    }
                    break;
                case nameof(colecao.Legenda):
                    // Polygons are not changed in place. The Legend is set first, then the layer
                    // is emptied and every reading is added again, so each rebuilt polygon is made
                    // under the new legend. For example, with three readings the layer is cleared
                    // and AddPolygonImutable runs three times, with CheckError after each call.
                    functionQueue.Enqueue(() => {
                        layersTelemetryIntermittent[colecao.Identidade].Legend = colecao.Legenda;
                        layersTelemetryIntermittent[colecao.Identidade].Clear();
                        GC.Collect();
                        // The loop reads Telemetrias as it stands when the queued step runs, not
                        // as it stood when the event fired. Count is read on each pass.
                        for (int i = 0; i < colecao.Telemetrias.Count; i++) {
                            AddPolygonImutable(colecao.Telemetrias[i]);
                            CheckError();
                        }
                    });
                    break;
                case nameof(colecao.IdentidadeSensor):
                    // A sensor change uses the same clear-and-redraw as a legend change but leaves
                    // Legend as it is.
                    functionQueue.Enqueue(() => {
                        layersTelemetryIntermittent[colecao.Identidade].Clear();
                        GC.Collect();
                        for (int i = 0; i < colecao.Telemetrias.Count; i++) {
                            AddPolygonImutable(colecao.Telemetrias[i]);
                            CheckError();
                        }
                    });
                    break;
            }
        }
        /// <summary>
        /// Mirrors the intermittent readings list. Add draws each new reading, and Reset empties
        /// the layer of the collection that owns the list.
        /// </summary>
        private void ColecaoTelemetriaIntermitente_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null) {
                        foreach (TelemetriaIntermitente item in e.NewItems) {
                            AddPolygonImutable(item);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // The sender here is the Telemetrias list, not the collection, so the owning
                    // collection has to be found before its Identidade can select the layer.
                    var collection = DispositivosTrabalhandoPorAplicacao?.Select(d => d.ColecaoTelemetriaIntermitente).FirstOrDefault(c => c.Telemetrias == sender);
                    if (collection != null) {
                        layersTelemetryIntermittent[collection.Identidade].Clear();
                    }
                    break;
            }
        }
        /// <summary>
        /// Matches the intermittent property handler step for step, but works on
        /// layersTelemetryIntermittentSummarized and summarized collections.
        /// </summary>
        private void ColecaoTelemetriaIntermitenteResumida_PropertyChanged(object? sender, PropertyChangedEventArgs e) {
            var colecao = (ColecaoTelemetriaIntermitenteResumida)sender;
            if (colecao == null) return;
            layersTelemetryIntermittentSummarized.TryGetValue(colecao.Identidade, out KdTreeLayer? layer);
            switch (e.PropertyName) {
                case nameof(colecao.Visivel):
                    if (layer == null) {
                        // Deferred for the same reason as the intermittent case: the queued step
                        // looks the layer up by Identidade only when it runs.
                        functionQueue.Enqueue(() => {
                            layersTelemetryIntermittentSummarized[colecao.Identidade].Visible = colecao.Visivel;
                        });
                    } else {
                        layer.Visible = colecao.Visivel;
                    }
                    break;
                case nameof(colecao.Legenda):
                    // The legend is set before the clear and redraw, so every re-added summarized
                    // reading uses it.
                    functionQueue.Enqueue(() => {
                        layersTelemetryIntermittentSummarized[colecao.Identidade].Legend = colecao.Legenda;
                        layersTelemetryIntermittentSummarized[colecao.Identidade].Clear();
                        GC.Collect();
                        for (int i = 0; i < colecao.Telemetrias.Count; i++) {
                            AddPolygonImutable(colecao.Telemetrias[i]);
                            CheckError();
                        }
                    });
                    break;
                case nameof(colecao.IdentidadeSensor):
                    // Rebuilds the summarized layer from the full list after a sensor change,
                    // leaving the legend untouched.
                    functionQueue.Enqueue(() => {
                        layersTelemetryIntermittentSummarized[colecao.Identidade].Clear();
                        GC.Collect();
                        for (int i = 0; i < colecao.Telemetrias.Count; i++) {
                            AddPolygonImutable(colecao.Telemetrias[i]);
                            CheckError();
                        }
                    });
                    break;
            }
        }
        /// <summary>
        /// Add draws each summarized intermittent reading, and Reset clears the matching layer.
        /// </summary>
        private void ColecaoTelemetriaIntermitenteResumida_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null) {
                        foreach (TelemetriaIntermitenteResumida item in e.NewItems) {
                            AddPolygonImutable(item);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Nothing is cleared when there is no device list or when no device holds this
                    // exact list.
                    var collection = DispositivosTrabalhandoPorAplicacao?.Select(d => d.ColecaoTelemetriaIntermitenteResumida).FirstOrDefault(c => c.Telemetrias == sender);
                    if (collection != null) {
                        layersTelemetryIntermittentSummarized[collection.Identidade].Clear();
                    }
                    break;
            }
        }
        /// <summary>
        /// Handles point-reading collections with the same three cases, working on
        /// layersTelemetryPunctual.
        /// </summary>
        private void ColecaoTelemetriaPontual_PropertyChanged(object? sender, PropertyChangedEventArgs e) {
            var colecao = (ColecaoTelemetriaPontual)sender;
            if (colecao == null) return;
            layersTelemetryPunctual.TryGetValue(colecao.Identidade, out KdTreeLayer? layer);
            switch (e.PropertyName) {
                case nameof(colecao.Visivel):
                    // If no layer is stored yet, the visibility write waits in functionQueue.
                    // Otherwise it takes effect at once.
                    if (layer == null) {
                        functionQueue.Enqueue(() => {
                            layersTelemetryPunctual[colecao.Identidade].Visible = colecao.Visivel;
                        });
                    } else {
                        layer.Visible = colecao.Visivel;
                    }
                    break;
                case nameof(colecao.Legenda):
                    // Legend first, then clear, then redraw all readings in index order, with
                    // CheckError after each addition.
                    functionQueue.Enqueue(() => {
                        layersTelemetryPunctual[colecao.Identidade].Legend = colecao.Legenda;
                        layersTelemetryPunctual[colecao.Identidade].Clear();
                        GC.Collect();
                        for (int i = 0; i < colecao.Telemetrias.Count; i++) {
                            AddPolygonImutable(colecao.Telemetrias[i]);
                            CheckError();
                        }
                    });
                    break;
                case nameof(colecao.IdentidadeSensor):
                    // A sensor change redraws every point reading, with the layer emptied first so
                    // no polygon is drawn twice.
                    functionQueue.Enqueue(() => {
                        layersTelemetryPunctual[colecao.Identidade].Clear();
                        GC.Collect();
                        for (int i = 0; i < colecao.Telemetrias.Count; i++) {
                            AddPolygonImutable(colecao.Telemetrias[i]);
                            CheckError();
                        }
                    });
                    break;
            }
        }
        /// <summary>
        /// Mirrors point readings. Add draws each new reading, Reset empties the layer of the
        /// collection that holds the sender.
        /// </summary>
        private void ColecaoTelemetriaPontual_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null) {
                        // The typed foreach throws InvalidCastException if the list raises an item
                        // that is not a TelemetriaPontual.
                        foreach (TelemetriaPontual item in e.NewItems) {
                            AddPolygonImutable(item);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // The owning collection is found by comparing each device's Telemetrias with
                    // sender.
                    var collection = DispositivosTrabalhandoPorAplicacao?.Select(d => d.ColecaoTelemetriaPontual).FirstOrDefault(c => c.Telemetrias == sender);
                    if (collection != null) {
                        layersTelemetryPunctual[collection.Identidade].Clear();
                    }
                    break;
            }
        }
        /// <summary>
        /// Applies the same three cases to summarized point collections and
        /// layersTelemetryPunctualSummarized.
        /// </summary>
        private void ColecaoTelemetriaPontualResumida_PropertyChanged(object? sender, PropertyChangedEventArgs e) {
            var colecao = (ColecaoTelemetriaPontualResumida)sender;
            if (colecao == null) return;
            layersTelemetryPunctualSummarized.TryGetValue(colecao.Identidade, out KdTreeLayer? layer);
            switch (e.PropertyName) {
                case nameof(colecao.Visivel):
                    if (layer == null) {
                        // Queued because the layer may not exist yet. The lookup inside the queued
                        // step happens only when it runs.
                        functionQueue.Enqueue(() => {
                            layersTelemetryPunctualSummarized[colecao.Identidade].Visible = colecao.Visivel;
                        });
                    } else {
                        layer.Visible = colecao.Visivel;
                    }
                    break;
                case nameof(colecao.Legenda):
                    // Setting Legend before re-adding means the rebuilt polygons follow the new
                    // legend, for example one new polygon per reading in Telemetrias.
                    functionQueue.Enqueue(() => {
                        layersTelemetryPunctualSummarized[colecao.Identidade].Legend = colecao.Legenda;
                        layersTelemetryPunctualSummarized[colecao.Identidade].Clear();
                        GC.Collect();
                        for (int i = 0; i < colecao.Telemetrias.Count; i++) {
                            AddPolygonImutable(colecao.Telemetrias[i]);
                            CheckError();
                        }
                    });
                    break;
                case nameof(colecao.IdentidadeSensor):
                    // Clear and redraw for a sensor change, as in the other kinds, with Legend
                    // kept.
                    functionQueue.Enqueue(() => {
                        layersTelemetryPunctualSummarized[colecao.Identidade].Clear();
                        GC.Collect();
                        for (int i = 0; i < colecao.Telemetrias.Count; i++) {
                            AddPolygonImutable(colecao.Telemetrias[i]);
                            CheckError();
                        }
                    });
                    break;
            }
        }
        /// <summary>
        /// Add draws each new summarized point reading at once, and Reset empties that collection's
        /// layer.
        /// </summary>
        private void ColecaoTelemetriaPontualResumida_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null) {
                        foreach (TelemetriaPontualResumida item in e.NewItems) {
                            AddPolygonImutable(item);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // As in the other kinds, the owning collection is found by reference
                    // comparison with sender; when none is found the layer is left as it is.
                    var collection = DispositivosTrabalhandoPorAplicacao?.Select(d => d.ColecaoTelemetriaPontualResumida).FirstOrDefault(c => c.Telemetrias == sender);
                    if (collection != null) {
                        layersTelemetryPunctualSummarized[collection.Identidade].Clear();
                    }
                    break;
            }
        }
    }
}
