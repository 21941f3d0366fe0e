/*
 * Drives the 3D map from bound data: mouse-wheel zoom of the camera, setting up and tearing down
 * bindings, controller implements whose sections are coloured by status, and line layers kept in
 * step with an observable collection. Most work that touches the scene is wrapped in closures on
 * functionQueue and runs in FIFO order when the queue is drained, as InitBindings does. Implements
 * live in two maps keyed by controller identity: implements holds the scene pivot entity and
 * implementsStatus holds 32 on/off section flags, and both maps are filled and emptied in the same
 * queued actions. Collection and property handlers are cached per identity, and per section index,
 * so the same delegate can be detached later. Line layers are addressed by their position in the
 * bound line collection.
 */
using Arch.Core;
using Arch.Core.Extensions;
using Arch.Relationships;
using Avalonia;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using Solribex.Apresentacao.Engine3D;
using Solribex.Apresentacao.Engine3D.Renderer;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;
using Solribex.Apresentacao.Graficos.Implementacao3D;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia
{
    public partial class Mapa3DComponent : GPUAcceleratedFramedComponent, IDisposable
    {
        /// <summary>
        /// Zooms by moving the camera along its local +Z axis in world space, with a step scaled by
        /// the camera's height, so each notch covers more ground high up and less near the ground.
        /// It reads the world transform but writes the local one. Example: at height 100 with
        /// delta.Y = -0.1, the camera moves 10 units against that axis and movespeed rises by 0.01.
        /// </summary>
        protected override void OnScroll(Vector2 delta)
        {
            // Check if the vehicle is selected
            if (selectedVehicle != null) return;

            // Values above 0.99 are treated as whole wheel notches and divided by -10, which also
            // inverts their sign. Example: delta.Y = 1 becomes -0.1 and delta.Y = -3 becomes 0.3.
            // Smaller values pass through unchanged.
            if (MathF.Abs(delta.Y) > 0.99)
            {
                delta.Y /= -10f;
            }

            // Reference the camera's transform and denormalize the movements relative to the Camera
            ref var transformCamera = ref camera.Get<TransformComponent>();

            // Calculate the mouse scroll direction
            Vector3 screenSpaceDirection = new Vector3(0, 0, 1);

            // Calculate the camera's forward direction vector
            Vector3 forward = Vector3.Transform(screenSpaceDirection, transformCamera.worldTransform.Rotation);

            // A camera looking level with the ground has no distance to it, so the scroll is ignored.
            if (MathF.Abs(forward.Y) < 1e-6) return;

            // Calculate the camera's distance to the ground plane
            float distanceToIntersection = DistanceFromPointToXZPlaneAlongDirection(transformCamera.worldTransform.Position, forward);

            // Update position
            transformCamera.localTransform.Position += forward * delta.Y * distanceToIntersection;

            // Update movement speed
            movespeed -= delta.Y * distanceToIntersection * 0.001f;
        }

        /// <summary>
        /// Returns the absolute height of the point above or below Y = 0. The direction is only
        /// used to reject near-horizontal rays. A direction with |Y| &lt; 1e-6 throws, so OnScroll
        /// does not call it while the camera looks parallel to the ground. Example: point (5, 20, 3)
        /// gives 20 for any direction that is not horizontal.
        /// </summary>
        private static float DistanceFromPointToXZPlaneAlongDirection(Vector3 point, Vector3 direction)
        {
            // Extrair a altura do ponto
            float py = point.Y;

            // Extrair a componente vertical do vetor direção
            float dy = direction.Y;

            // Verificar se o vetor direção é paralelo ao plano XZ
            if (Math.Abs(dy) < 1e-6)
            {
                throw new ArgumentException("A direção é paralela ao plano XZ, portanto a distância não é definida.");
            }

            // Retornar a altura do ponto em relação ao plano XZ
            return Math.Abs(py);
        }

        #region Initialization

        /// <summary>
        /// Queues one pass that creates entities from the current bound values for vehicles, the
        /// selected vehicle, implements and device layers, then drains the queue on the calling
        /// thread. Clearing the queue first drops any earlier work that had not run yet.
        /// </summary>
        private void InitBindings()
        {
            functionQueue.Clear();
            functionQueue.Enqueue(() =>
            {
                if (Veiculos != null)
                {
                    for (int i = 0; i < Veiculos.Count; i++)
                    {
                        // Vehicles already in the dictionary are skipped, so running this again
                        // does not duplicate entities.
                        if (!vehicles.ContainsKey(Veiculos[i].Identidade))
                        {
                            AddVehicle(Veiculos[i]);
                        }
                    }
                }

                if (SelectedVehicle != null)
                {
                    SelectVehicle(SelectedVehicle);
                }

                if (Implements != null)
                {
                    for (int i = 0; i < Implements.Count; i++)
                    {
                        // implements only gains an entry when AddImplement's queued action runs,
                        // which is after this closure returns. So this check sees only pivots that
                        // were built by earlier drains.
                        if (!implements.ContainsKey(Implements[i].Identidade))
                        {
                            AddImplement(Implements[i]);
                        }
                    }
                }

                // Every device in DispositivosTrabalhandoPorAplicacao gets its layers and the
                // readings and alarms it already holds, whatever Veiculos holds.
                if (DispositivosTrabalhandoPorAplicacao != null)
                {
                    for (int i = 0; i < DispositivosTrabalhandoPorAplicacao.Count; i++)
                    {
                        AddDeviceLayers(DispositivosTrabalhandoPorAplicacao[i]);
                    }
                }
            });

            // Closures queued while this loop runs, such as those AddImplement enqueues from the
            // pass above, are dequeued by the same loop. The loop therefore ends only after every
            // follow-up has run.
            while (functionQueue.Count > 0)
            {
                var func = functionQueue.Dequeue();
                func(); // Executa cada função na ordem FIFO
            }

        }

        /// <summary>
        /// Empties the contents of every layer in the six telemetry layer dictionaries and skips
        /// null layers. The dictionaries keep their entries, so the layers stay registered and can
        /// be filled again.
        /// </summary>
        private void DeinitBindings()
        {
            foreach (var pair in layersTelemetryContinues)
            {
                var layer = pair.Value;
                layer?.Clear();
            }

            foreach (var pair in layersTelemetryContinuesSummarized)
            {
                var layer = pair.Value;
                layer?.Clear();
            }

            foreach (var pair in layersTelemetryIntermittent)
            {
                var layer = pair.Value;
                layer?.Clear();
            }

            foreach (var pair in layersTelemetryIntermittentSummarized)
            {
                var layer = pair.Value;
                layer?.Clear();
            }

            foreach (var pair in layersTelemetryPunctual)
            {
                var layer = pair.Value;
                layer?.Clear();
            }

            foreach (var pair in layersTelemetryPunctualSummarized)
            {
                var layer = pair.Value;
                layer?.Clear();
            }
        }
        #endregion

        #region BANDEIRAS
        /// <summary>
        /// SetAndRaise stores the value in bandeira and raises the change for BandeirasProperty
        /// only when the new value differs from the old one.
        /// </summary>
        public Position2D? Bandeiras
        {
            get => bandeira;
            set => SetAndRaise(BandeirasProperty, ref bandeira, value);
        }
        #endregion

        #region CONTROLADORES IMPLEMENTO

        /// <summary>
        /// Scratch list that is cleared at the start of every implement build, so it only ever
        /// holds the sections of the last implement built.
        /// </summary>
        private List<LineData> dataAux3d = new();
        /// <summary>
        /// The drawer, its config and the device are single instances shared by every
        /// DefaultImplement3D that AddImplement creates.
        /// </summary>
        private PersistentDrawer persistentDrawer = new();
        private PersistentDrawerConfig persistentDrawerConfig = new();
        private Device device = new();

        /// <summary>
        /// Holds the bound controller collection. SetAndRaise raises ImplementsProperty only when
        /// the reference changes.
        /// </summary>
        public ObservableCollection<Controlador>? Implements
        {
            get => collectionControlador;
            set => SetAndRaise(ImplementsProperty, ref collectionControlador, value);
        }

        /// <summary>
        /// Queues the creation of one implement: 32 section flags all set to false, one LineData
        /// per section, and a pivot entity built from them and added to the scene. The identity
        /// must not already be present in implements or implementsStatus. Nothing here colours the
        /// sections; SetSections applies colour when a status event arrives.
        /// </summary>
        public void AddImplement(Controlador controlador)
        {
            functionQueue.Enqueue(() =>
            {
                var index = controlador.Identidade;

                // The count is fixed at 32 flags whatever the number of sections, so section
                // indexes above 31 have no flag.
                implementsStatus.Add(index, [false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false]);

                dataAux3d.Clear();

                // Each section's PosicoesCorpo is read as four (x, z) pairs, so it needs at least
                // eight values, and the points are placed on y = 0. Example: [1, 2, 3, 4, 5, 6, 7,
                // 8] gives the corners (1,0,2), (3,0,4), (5,0,6) and (7,0,8).
                foreach (var secaoControlador in controlador.Secoes)
                {
                    dataAux3d.Add(new LineData
                    {
                        LineCorners
                       = [
                           new Vector3(secaoControlador.PosicoesCorpo[0], 0, secaoControlador.PosicoesCorpo[1]), // Ponto de Ligação Fundo
                           new Vector3(secaoControlador.PosicoesCorpo[2], 0, secaoControlador.PosicoesCorpo[3]),
                           new Vector3(secaoControlador.PosicoesCorpo[4], 0, secaoControlador.PosicoesCorpo[5]),
                           new Vector3(secaoControlador.PosicoesCorpo[6], 0, secaoControlador.PosicoesCorpo[7]), // Ponto de Ligação Frente
                            ],
                        Ligacao = secaoControlador.PontoDeLigacaoReferenciadoNoCorpo
                    });
                }

                // The pivot is built with the shared drawer, config and device. It is both placed
                // in the scene and stored by identity, so RemoveImplement and SetSections can find
                // it later.
                DefaultImplement3D defaultImplement3D = new(scene, persistentDrawer, persistentDrawerConfig, false);

                var pai = defaultImplement3D.GetEntityPivot(dataAux3d, device);

                scene.Add(pai);

                implements.Add(index, pai);
            });
        }

        /// <summary>
        /// Queued, so the removal follows any creation queued before it. The pivot is taken out of
        /// the scene before its map entries are dropped, and the identity must already be present.
        /// </summary>
        public void RemoveImplement(Controlador controlador)
        {
            functionQueue.Enqueue(() =>
            {
                scene.Remove(implements[controlador.Identidade]);
                implements.Remove(controlador.Identidade);
                implementsStatus.Remove(controlador.Identidade);
            });
        }

        /// <summary>
        /// Same as ClearImplements except that a null scene is tolerated. The status flags are
        /// dropped together with the pivots.
        /// </summary>
        public void RemoveAllImplement()
        {
            functionQueue.Enqueue(() =>
            {
                foreach (var item in implements.Values)
                {
                    scene?.Remove(item);
                }

                implements.Clear();
                implementsStatus.Clear();
            });
        }

        /// <summary>
        /// Queued: every pivot leaves the scene and both maps are emptied. Handlers attached to the
        /// controllers are left as they are.
        /// </summary>
        public void ClearImplements()
        {
            functionQueue.Enqueue(() =>
            {
                foreach (var item in implements.Values)
                {
                    scene.Remove(item);
                }

                implements.Clear();
                implementsStatus.Clear();
            });
        }

        /// <summary>
        /// Runs when Implements receives a new collection. It moves the collection handler from the
        /// old collection to the new one, detaches section handlers from the old controllers,
        /// attaches them to the new ones, and queues a full rebuild.
        /// </summary>
        private static void ImplementsPropertyChanged(Mapa3DComponent mapa3DComponent, AvaloniaPropertyChangedEventArgs e)
        {
            var newCollection = (ObservableCollection<Controlador>)e.NewValue;
            var oldCollection = (ObservableCollection<Controlador>)e.OldValue;

            if (oldCollection is INotifyCollectionChanged oldNotifyCollection)
            {
                oldNotifyCollection.CollectionChanged -= mapa3DComponent.Implements_CollectionChanged;
            }

            if (newCollection is INotifyCollectionChanged newNotifyCollection)
            {
                // Detaching before attaching keeps a single subscription when the same collection
                // is set again.
                newNotifyCollection.CollectionChanged -= mapa3DComponent.Implements_CollectionChanged;
                newNotifyCollection.CollectionChanged += mapa3DComponent.Implements_CollectionChanged;
            }

            // This is queued before the AddImplement calls at the end, so in FIFO order the old
            // pivots are removed before the new ones are built.
            mapa3DComponent.ClearImplements();

            if (oldCollection != null)
            {
                foreach (var controlador in oldCollection)
                {
                    // The handler is looked up by the identity's string form, the same key
                    // SectionsCollectionChange stores it under. The entry stays in the dictionary,
                    // so a later attach reuses the same delegate.
                    if (mapa3DComponent.eventCollectionHandlerDictionary.TryGetValue($"{controlador.Identidade}", out NotifyCollectionChangedEventHandler? h))
                        ((INotifyCollectionChanged)controlador.Secoes).CollectionChanged -= h;

                    // SectionPropertyChange returns the cached handler for this identity and
                    // index, which is what lets -= find the delegate that was subscribed.
                    for (int i = 0; i < controlador.Secoes.Count; i++)
                        controlador.Secoes[i].PropertyChanged -= mapa3DComponent.SectionPropertyChange(controlador.Identidade, i);
                }
            }

            // A null new value stops here, after the old pivots have been queued for removal.
            if (mapa3DComponent.Implements == null)
                return;

            if (newCollection != null)
            {
                foreach (var controlador in newCollection)
                {
                    ((INotifyCollectionChanged)controlador.Secoes).CollectionChanged += mapa3DComponent.SectionsCollectionChange(controlador.Identidade);

                    for (int i = 0; i < controlador.Secoes.Count; i++)
                    {
                        var secaoControlador = controlador.Secoes[i];
                        secaoControlador.PropertyChanged += mapa3DComponent.SectionPropertyChange(controlador.Identidade, i);
                    }
                }
            }

            // These calls only queue work; the pivots appear the next time functionQueue is
            // drained.
            foreach (var controlador in mapa3DComponent.Implements)
            {
                mapa3DComponent.AddImplement(controlador);
            }
        }

        /// <summary>
        /// Keeps pivots in step with the controller collection. Add wires the new controllers and
        /// queues their pivots. Remove unwires the removed controllers and rebuilds every remaining
        /// implement. Reset queues removal of all pivots, and Move and Replace do nothing here.
        /// Example: for [A, B, C] with B removed, a clear is queued, followed by AddImplement for A
        /// and then C.
        /// </summary>
        private void Implements_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        if (e.NewItems != null)
                        {
                            foreach (var newItem in e.NewItems)
                            {
                                Controlador controlador = (Controlador)newItem;

                                ((INotifyCollectionChanged)controlador.Secoes).CollectionChanged += SectionsCollectionChange(controlador.Identidade);

                                for (int i = 0; i < controlador.Secoes.Count; i++)
                                {
                                    var secaoControlador = controlador.Secoes[i];
                                    secaoControlador.PropertyChanged += SectionPropertyChange(controlador.Identidade, i);
                                }

                                AddImplement(controlador);
                            }
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (Controlador controlador in e.OldItems!)
                        {
                            ((INotifyCollectionChanged)controlador.Secoes).CollectionChanged -= SectionsCollectionChange(controlador.Identidade);
                            for (int i = 0; i < controlador.Secoes.Count; i++)
                                controlador.Secoes[i].PropertyChanged -= SectionPropertyChange(controlador.Identidade, i);
                        }

                        ClearImplements();
                        if (Implements == null || Implements.Count == 0)
                            break;

                        // Remaining controllers keep their section property handlers. Only the
                        // Secoes handler is detached and reattached, and because the cached
                        // delegate is reused, one subscription remains.
                        foreach (var controlador in Implements)
                        {
                            ((INotifyCollectionChanged)controlador.Secoes).CollectionChanged -= SectionsCollectionChange(controlador.Identidade);
                            ((INotifyCollectionChanged)controlador.Secoes).CollectionChanged += SectionsCollectionChange(controlador.Identidade);
                            AddImplement(controlador);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    ClearImplements();
                    break;
            }
        }

        /// <summary>
        /// Builds a handler bound to one controller identity and records it in
        /// eventCollectionHandlerDictionary. A later call for the same identity returns the stored
        /// handler, so it can be detached.
        /// </summary>
        NotifyCollectionChangedEventHandler SectionsCollectionChange(IdentidadeDispositivoControlando identidadeControlador)
        {
            // A null sender is ignored; any other event is forwarded together with the captured
            // identity.
            NotifyCollectionChangedEventHandler eventCollection = new NotifyCollectionChangedEventHandler(
                (object? sender, NotifyCollectionChangedEventArgs args) => { if (sender != null) OnSecoesControladorCollectionChanged(sender, args, identidadeControlador); })!;

            // When an entry already exists, the delegate built above is discarded and the stored
            // one is returned.
            if (eventCollectionHandlerDictionary.TryAdd($"{identidadeControlador}", eventCollection))
                return eventCollection;

            return eventCollectionHandlerDictionary[$"{identidadeControlador}"];
        }

    /// <summary>
    /// Only the "Status" property matters. The flag is stored first, then the implement is
    /// recoloured if its pivot is already in the scene. The pivot may still be pending in the
    /// queue. One handler is kept per controller identity and section index, so it can be
    /// detached.
    /// </summary>
    PropertyChangedEventHandler SectionPropertyChange(IdentidadeDispositivoControlando identidadeControlador, int indexSecao) => sectionHandlerDictionary.TryGetValue($"{identidadeControlador}/{indexSecao}", out var handler) ? handler : sectionHandlerDictionary[$"{identidadeControlador}/{indexSecao}"] = new PropertyChangedEventHandler(
        (object? sender, PropertyChangedEventArgs args) =>
        {
            if (sender != null)
            {
                // Events from senders that are not ControladorSecao are ignored.
                ControladorSecao? secao = (sender as ControladorSecao);
                if (secao == null)
                    return;

                if (args.PropertyName == "Status")
                {
                    // Stores nothing and returns false when the identity has no flags yet. Its
                    // result is not checked here, so a known pivot is recoloured on every Status
                    // event, even when the flag did not change.
                    UpdateSectionStatus(identidadeControlador, indexSecao, secao.Status);
                    if (!implements.TryGetValue(identidadeControlador, out var pivot))
                        return;

                    // implementsStatus holds this identity whenever implements does, because
                    // AddImplement and the removal methods change both maps in the same queued
                    // action.
                    SetSections(pivot, implementsStatus[identidadeControlador]);
                }
            }
        });

        /// <summary>
        /// Colours each child of the pivot: corLigado (mostly green) when the flag is true,
        /// corDesligado (mostly red) when false. Children are matched to flags by enumeration order
        /// of the ParentOf relationships. That order must match section order, and there must be no
        /// more than 32 children.
        /// </summary>
        private void SetSections(Entity pivot, List<bool> status)
        {
            Vector4 corDesligado = new Vector4(0.8f, 0.058973f, 0.033046f, 1);
            Vector4 corLigado = new Vector4(0.058973f, 0.8f, 0.033046f, 1);
            // The flag is read before index advances, so the first child uses status[0]. Example:
            // with status [true, false, ...], the first child is coloured corLigado and the second
            // corDesligado.
            int index = 0;
            // Find the pivot of implement and select the section
            ref var relationship = ref pivot.GetRelationships<ParentOf>();

            foreach (var kvValue in relationship)
            {
                if (status[index++])
                {
                    SetMeshesColor(kvValue.Key, corLigado);
                }
                else
                {
                    SetMeshesColor(kvValue.Key, corDesligado);
                }
            }
        }

        /// <summary>
        /// Recolours every implement from its stored flags. Each key in implementsStatus has a
        /// pivot in implements, because both maps change together.
        /// </summary>
        private void UpdateAllSections()
        {
            foreach (var pair in implementsStatus)
            {
                SetSections(implements[pair.Key], pair.Value);
            }
        }

        /// <summary>
        /// Returns true only when the flag actually changed. An unknown identity or an equal value
        /// returns false and changes nothing. Example: with flag 3 false, newStatus true sets it
        /// and returns true; the same call again returns false. index must be in 0 to 31.
        /// </summary>
        private bool UpdateSectionStatus(IdentidadeDispositivoControlando identidadeControlador, int index, bool newStatus)
        {
            if (!implementsStatus.TryGetValue(identidadeControlador, out var statusSecoes))
                return false;

            if (statusSecoes[index] == newStatus)
                return false;

            statusSecoes[index] = newStatus;

            return true;
        }

        /// <summary>
        /// Only NewItems are used, so events without them, such as Remove or Reset, have no effect.
        /// Nothing happens until the controller's pivot exists.
        /// </summary>
        private void OnSecoesControladorCollectionChanged(object sender, NotifyCollectionChangedEventArgs e, IdentidadeDispositivoControlando identidadeControlador)
        {
            if (!implements.TryGetValue(identidadeControlador, out var pivot))
                return;

            var secoesControlador = sender as IEnumerable<ControladorSecao>;
            if (secoesControlador == null)
                return;

            Collection<ControladorSecao> items = new Collection<ControladorSecao>();

            if (e.NewItems != null)
            {
                foreach (ControladorSecao item in e.NewItems)
                {
                    items.Add(item);
                }

                // Finds the positions of each new item in the current sections with IndexesOf and
                // flattens them into one array. When the count differs from the number of new
                // items, the event is dropped, so indexes[i] can be paired with NewItems[i].
                var indexes = items.Select(x => secoesControlador.IndexesOf(y => y.Equals(x))).Flatten().ToArray();

                if (indexes.Length != e.NewItems.Count)
                    return;

                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        {
                            // Recolours once, after all flags are updated, and only when at least
                            // one flag changed. A null section counts as false.
                            bool change = false;
                            for (int i = 0; i < indexes.Length; i++)
                            {
                                int index = indexes[i];
                                ControladorSecao secaoControlador = (ControladorSecao)e.NewItems[i];
                                if (UpdateSectionStatus(identidadeControlador, index, secaoControlador != null ? secaoControlador.Status : false))
                                {
                                    change = true;
                                }
                            }
                            if (change)
                                SetSections(pivot, implementsStatus[identidadeControlador]);
                            break;
                        }
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Remove: break;
                    case NotifyCollectionChangedAction.Replace:
                        {
                            // Works like Add, except that the pivot is recoloured inside the loop
                            // once any item has changed a flag.
                            bool change = false;
                            for (int i = 0; i < e.NewItems.Count; i++)
                            {
                                int index = indexes[i];
                                ControladorSecao secaoControlador = (ControladorSecao)e.NewItems[i];
                                if (UpdateSectionStatus(identidadeControlador, index, secaoControlador != null ? secaoControlador.Status : false))
                                {
                                    change = true;
                                }

                                if (change)
                                    SetSections(pivot, implementsStatus[identidadeControlador]);
                            }
                            break;
                        }
                    case NotifyCollectionChangedAction.Reset: break;
                }
            }
        }

        #endregion

        #region LINES IN MAP 3D
        /// <summary>
        /// Holds the bound line collection. SetAndRaise raises its property only when the reference
        /// changes.
        /// </summary>
        public ObservableCollection<InformacaoShapeLinha>? ColecaoDeInformacaoShapeLinhaMutable
        {
            get => collectionInformacaoShapeLinha;
            set => SetAndRaise(ColecaoDeInformacaoShapeLinhaMutableProperty, ref collectionInformacaoShapeLinha, value);
        }

        /// <summary>
        /// Same pattern as implements: handlers move to the new collection, and each line is wired.
        /// Then all lines are cleared and re-added from the current value.
        /// </summary>
        private static void ColecaoDeInformacaoShapeLinhaMutablePropertyChanged(Mapa3DComponent map3D, AvaloniaPropertyChangedEventArgs e)
        {
            var newCollection = (ObservableCollection<InformacaoShapeLinha>?)e.NewValue;
            var oldCollection = (ObservableCollection<InformacaoShapeLinha>?)e.OldValue;

            if (oldCollection is INotifyCollectionChanged oldNotifyCollection)
            {
                oldNotifyCollection.CollectionChanged -= map3D.ColecaoInformacaoShapeLinhaMutable_CollectionChanged;
            }

            if (newCollection is INotifyCollectionChanged newNotifyCollection)
            {
                newNotifyCollection.CollectionChanged += map3D.ColecaoInformacaoShapeLinhaMutable_CollectionChanged;
            }

            if (oldCollection != null)
            {
                for (int i = 0; i < oldCollection.Count; i++)
                {
                    var line = oldCollection[i];

                    ((INotifyCollectionChanged)line.Linhas).CollectionChanged -= map3D.InformacaoShapeLinhaMutable_CollectionChanged;
                    line.PropertyChanged -= map3D.InformacaoShapeLinhaMutable_PropertyChanged;
                }
            }

            if (newCollection != null)
            {
                for (int i = 0; i < newCollection.Count; i++)
                {
                    var line = newCollection[i];

                    ((INotifyCollectionChanged)line.Linhas).CollectionChanged += map3D.InformacaoShapeLinhaMutable_CollectionChanged;
                    line.PropertyChanged += map3D.InformacaoShapeLinhaMutable_PropertyChanged;
                }
            }


            // Lines are cleared in both branches. When a collection is set, every line is added
            // again in collection order, so layer positions match collection positions.
            if (map3D.ColecaoDeInformacaoShapeLinhaMutable == null)
            {
                map3D.ClearLines();
                return;
            }

            map3D.ClearLines();
            foreach (var line in map3D.ColecaoDeInformacaoShapeLinhaMutable)
            {
                map3D.AddLine(line);
            }
        }

        /// <summary>
        /// Line layers are addressed by position in the collection. Add wires handlers, Remove drops
        /// the layer at OldStartingIndex, and Replace rewrites the layer in place. Removed and
        /// replaced lines are unwired.
        /// </summary>
        private void ColecaoInformacaoShapeLinhaMutable_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Runs for every action. Lines leaving the collection through Remove or Replace are
            // unwired before the switch, while Reset carries no old items.
            foreach (var line in e.OldItems?.Cast<InformacaoShapeLinha>() ?? [])
            {
                ((INotifyCollectionChanged)line.Linhas).CollectionChanged -= InformacaoShapeLinhaMutable_CollectionChanged;
                line.PropertyChanged -= InformacaoShapeLinhaMutable_PropertyChanged;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        if (e.NewItems != null)
                        {
                            // Each new line is detached and then attached, which keeps one
                            // subscription per handler if the same line object is added again.
                            // AddLine then creates its layer.
                            foreach (var newItem in e.NewItems)
                            {
                                InformacaoShapeLinha line = (InformacaoShapeLinha)newItem;

                                // Remove
                                ((INotifyCollectionChanged)line.Linhas).CollectionChanged -= InformacaoShapeLinhaMutable_CollectionChanged;
                                line.PropertyChanged -= InformacaoShapeLinhaMutable_PropertyChanged;

                                // Adiciona
                                ((INotifyCollectionChanged)line.Linhas).CollectionChanged += InformacaoShapeLinhaMutable_CollectionChanged;
                                line.PropertyChanged += InformacaoShapeLinhaMutable_PropertyChanged;

                                AddLine(line);
                            }
                        }
                        break;
                    }
                // Relies on OldStartingIndex matching the layer's position, which holds while
                // layers follow collection order.
                case NotifyCollectionChangedAction.Remove:
                    {
                        // Only the first removed position is passed.
                        RemoveLineLayer(e.OldStartingIndex);
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    ClearLines();
                    break;
                case NotifyCollectionChangedAction.Replace:
                    {
                        if (e.NewItems != null)
                        {
                            // Replacement lines are wired the same way as added ones, and SetLine
                            // rewrites the layer at NewStartingIndex instead of adding a new one.
                            foreach (var newItem in e.NewItems)
                            {
                                InformacaoShapeLinha line = (InformacaoShapeLinha)newItem;

                                // Remove
                                ((INotifyCollectionChanged)line.Linhas).CollectionChanged -= InformacaoShapeLinhaMutable_CollectionChanged;
                                line.PropertyChanged -= InformacaoShapeLinhaMutable_PropertyChanged;

                                // Adiciona
                                ((INotifyCollectionChanged)line.Linhas).CollectionChanged += InformacaoShapeLinhaMutable_CollectionChanged;
                                line.PropertyChanged += InformacaoShapeLinhaMutable_PropertyChanged;

                                // Change Line
                                SetLine(line, e.NewStartingIndex);
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// The index is the line's position in the collection when the event arrives, so events
        /// target lines[index] whatever was removed before it. A line no longer in the collection
        /// is ignored.
        /// </summary>
        void InformacaoShapeLinhaMutable_PropertyChanged(object? sender, PropertyChangedEventArgs args)
        {
            // IndexOf uses the collection's equality. The result is -1 when the collection is null
            // or no longer holds the sender, and then nothing is done.
            int index = ColecaoDeInformacaoShapeLinhaMutable?.IndexOf((InformacaoShapeLinha)sender!) ?? -1;
            if (index >= 0) InformacaoShapeLinhaMutablePropertyChanged(sender!, args, index);
        }

        void InformacaoShapeLinhaMutable_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
        {
            // Matches on the Linhas reference, not on the line itself. ToList copies the
            // collection so FindIndex can be used. -1 means no bound line owns that inner
            // collection any more.
            int index = ColecaoDeInformacaoShapeLinhaMutable?.ToList().FindIndex(x => x.Linhas == sender) ?? -1;
            if (index >= 0) InformacaoShapeLinhaMutableCollectionChanged(sender!, args, index);
        }

        /// <summary>
        /// Visibility and legend changes are applied in place. A column change rebuilds the layer in
        /// its own place. Any other property name is ignored.
        /// </summary>
        private void InformacaoShapeLinhaMutablePropertyChanged(object sender, PropertyChangedEventArgs e, int index)
        {
            var infoShape = (InformacaoShapeLinha)sender;

            switch (e.PropertyName)
            {
                case "Visivel":
                    // lines is indexed in parallel with the collection, so index addresses this
                    // line's layer.
                    lines[index].Visible = infoShape.Visivel;
                    break;
                case "Legenda":
                    lines[index].Legend = infoShape.Legenda;
                    break;
                case "Coluna":
                    // SetLine rebuilds the layer at the same index, just as a Replace does.
                    SetLine(infoShape, index);
                    break;
            }
        }

        #endregion

    }
}
