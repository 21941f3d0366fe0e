/*
 * Exposes the map's points, flag, perspective mode, shape collections and vehicles as Avalonia
 * direct properties, and wires each one to a class-level handler that pushes the new value into
 * the 3D scene. The vehicle methods do not touch the scene when called; they enqueue closures on
 * functionQueue, so their effects happen later, in the order the calls were made. Those closures
 * share the vehicles dictionary, keyed by Identidade, and the selectedVehicle key. Selecting a
 * vehicle parents the camera under that vehicle's entity, so every removal path first moves the
 * camera back to the scene root.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Collections.ObjectModel;

using Arch.Core;

using Avalonia;
using Avalonia.Data;

using Solribex.Mathematics.Model.Geographic;

using Solribex.Apresentacao.Engine3D;
using Solribex.Apresentacao.Engine3D.Renderer;

using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia;

public partial class Mapa3DComponent : GPUAcceleratedFramedComponent, IDisposable
{
    /// <summary>
    /// Runs once per type, before any instance exists. Each property is registered first, because
    /// its Changed observable is only available once the property object exists. All of them
    /// default to one-way binding with data validation off.
    /// </summary>
    static Mapa3DComponent() {
      BandeirasProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, Position2D?>(
        nameof(Bandeiras), o => o.Bandeiras, (o, v) => o.Bandeiras = v, default, BindingMode.OneWay, false);
      ImplementsProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, ObservableCollection<Controlador>>(
        nameof(Implements), o => o.Implements, (o, v) => o.Implements = v, null, BindingMode.OneWay, false);
      ColecaoDeInformacaoShapeLinhaMutableProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, ObservableCollection<InformacaoShapeLinha>>(
        nameof(ColecaoDeInformacaoShapeLinhaMutable), o => o.ColecaoDeInformacaoShapeLinhaMutable, (o, v) => o.ColecaoDeInformacaoShapeLinhaMutable = v, null, BindingMode.OneWay, false);
      ColecaoDeInformacaoShapePontoMutableProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, ObservableCollection<InformacaoShapePonto>>(
        nameof(ColecaoDeInformacaoShapePontoMutable), o => o.ColecaoDeInformacaoShapePontoMutable, (o, v) => o.ColecaoDeInformacaoShapePontoMutable = v, null, BindingMode.OneWay, false);
      ColecaoDeInformacaoShapePoligonoMutableProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, ObservableCollection<InformacaoShapePoligono>>(
        nameof(ColecaoDeInformacaoShapePoligonoMutable), o => o.ColecaoDeInformacaoShapePoligonoMutable, (o, v) => o.ColecaoDeInformacaoShapePoligonoMutable = v, null, BindingMode.OneWay, false);
      DispositivosTrabalhandoPorAplicacaoProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, ObservableCollection<DispositivoTrabalhandoPorAplicacao>>(
        nameof(DispositivosTrabalhandoPorAplicacao), o => o.DispositivosTrabalhandoPorAplicacao, (o, v) => o.DispositivosTrabalhandoPorAplicacao = v, null, BindingMode.OneWay, false);
      PontoAProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, Position2D?>(
        nameof(PontoA), o => o.PontoA, (o, v) => o.PontoA = v, default, BindingMode.OneWay, false);
      PontoBProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, Position2D?>(
        nameof(PontoB), o => o.PontoB, (o, v) => o.PontoB = v, default, BindingMode.OneWay, false);
      PerspectiveModeProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, bool?>(
        nameof(PerspectiveMode), o => o.PerspectiveMode, (o, v) => o.PerspectiveMode = v, default, BindingMode.OneWay, false);
      VeiculosProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, ObservableCollection<DispositivoTrabalhando>>(
        nameof(Veiculos), o => o.Veiculos, (o, v) => o.Veiculos = v, null, BindingMode.OneWay, false);
      SelectedVehicleProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, DispositivoTrabalhando>(
        nameof(SelectedVehicle), o => o.SelectedVehicle, (o, v) => o.SelectedVehicle = v, null, BindingMode.OneWay, false);
      GeometryCountProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, int>(
        nameof(GeometryCount), o => o.GeometryCount, (o, v) => o.GeometryCount = v, 0, BindingMode.OneWay, false);
      UpdateDistanceProperty = AvaloniaProperty.RegisterDirect<Mapa3DComponent, float>(
        nameof(UpdateDistance), o => o.UpdateDistance, (o, v) => o.UpdateDistance = v, 0f, BindingMode.OneWay, false);

      // Resource loading is pointed at the assembly that contains this component.
      ResourceLoader.Init(typeof(Mapa3DComponent).Assembly);

      // Class handlers fire for every instance. The handlers read the instance's current property
      // value rather than the values carried in the event args.
      SelectedVehicleProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => SelectedVehiclePropertyChanged(sender, e));
      GeometryCountProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => GeometryCountPropertyChanged(sender, e));
      UpdateDistanceProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => UpdateDistancePropertyChanged(sender, e));
      PontoAProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => PontoAPropertyChanged(sender, e));
      PontoBProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => PontoBPropertyChanged(sender, e));
      BandeirasProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => BandeirasPropertyChanged(sender, e));
      PerspectiveModeProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => PerspectiveModePropertyChanged(sender, e));
      ColecaoDeInformacaoShapePontoMutableProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => ColecaoDeInformacaoShapePontoMutablePropertyChanged(sender, e));
      ColecaoDeInformacaoShapeLinhaMutableProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => ColecaoDeInformacaoShapeLinhaMutablePropertyChanged(sender, e));
      ColecaoDeInformacaoShapePoligonoMutableProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => ColecaoDeInformacaoShapePoligonoMutablePropertyChanged(sender, e));
      VeiculosProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => VeiculosPropertyChanged(sender, e));
      DispositivosTrabalhandoPorAplicacaoProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => DispositivosTrabalhandoPorAplicacaoPropertyChanged(sender, e));
      ImplementsProperty.Changed.AddClassHandler<Mapa3DComponent>((sender, e) => ImplementsPropertyChanged(sender, e));
    }

    private static void PontoAPropertyChanged(Mapa3DComponent map3d, AvaloniaPropertyChangedEventArgs e) {
      // A null PontoA clears point A; any value moves it to that position.
      if (!map3d.PontoA.HasValue)
        map3d.ClearPointA();
      else
        map3d.SetPointAPosition(map3d.PontoA.Value);
    }

    /// <summary>
    /// Same pattern as PontoA, applied to point B.
    /// </summary>
    private static void PontoBPropertyChanged(Mapa3DComponent map3d, AvaloniaPropertyChangedEventArgs e) {
      if (!map3d.PontoB.HasValue)
        map3d.ClearPointB();
      else
        map3d.SetPointBPosition(map3d.PontoB.Value);
    }

    /// <summary>
    /// A null Bandeiras hides the flag instead of moving it.
    /// </summary>
    private static void BandeirasPropertyChanged(Mapa3DComponent map3d, AvaloniaPropertyChangedEventArgs e) {
      if (!map3d.Bandeiras.HasValue)
        map3d.ClearFlag();
      else
        map3d.SetFlagPosition(map3d.Bandeiras.Value);
    }

    /// <summary>
    /// The view is rebuilt on every change, including a change to null, without this handler
    /// looking at the new value.
    /// </summary>
    private static void PerspectiveModePropertyChanged(Mapa3DComponent map3d, AvaloniaPropertyChangedEventArgs e) {
      map3d.ChangeView();
    }

    /// <summary>
    /// SetAndRaise stores the collection in collectionDispositivoTrabalhando and raises
    /// VeiculosProperty's change only when the reference differs, which in turn triggers
    /// VeiculosPropertyChanged.
    /// </summary>
    public ObservableCollection<DispositivoTrabalhando> Veiculos {
      get => collectionDispositivoTrabalhando;
      set => SetAndRaise(VeiculosProperty, ref collectionDispositivoTrabalhando, value);
    }

    public void AddVehicle(DispositivoTrabalhando dispositivoTrabalhando) {
      functionQueue.Enqueue(() => {
        // A second add with the same Identidade does nothing, so it never clones a duplicate
        // arrow.
        if (vehicles.ContainsKey(dispositivoTrabalhando.Identidade))
          return;

        // Each vehicle gets its own deep clone of the arrow entity tree. The clone is registered
        // in vehicles before the lookup below, so it exists even if no position is applied.
        Entity entity = scene.CloneEntityTree(arrow, true);
        scene.SetVisible(entity, true);
        vehicles[dispositivoTrabalhando.Identidade] = entity;

        // Null when Veiculos is null or holds no item with this Identidade.
        DispositivoTrabalhando veiculo = Veiculos?.FirstOrDefault(x => x.Identidade == dispositivoTrabalhando.Identidade);
        // Position and heading are applied, and a redraw requested, only when Veiculos holds a
        // device with this Identidade. Otherwise the new entity keeps the transform it was cloned
        // with.
        if (veiculo is not null) {
          int? index = Veiculos?.IndexOf(veiculo);
          if (index.HasValue && index.Value != -1) {
            // Position must be set before rotation here, because both are keyed by the same
            // Identidade that was just registered in vehicles.
            UpdateDeviceData(dispositivoTrabalhando.Identidade, veiculo.Status.StatusSensorPosicao.Posicao);
            UpdateDeviceRotation(dispositivoTrabalhando.Identidade, veiculo.Status.StatusSensorPosicao.Heading);
            InvalidateDraw();
          }
        }
      });
    }

    public void RemoveVehicle(DispositivoTrabalhando dispositivoTrabalhando) {
      functionQueue.Enqueue(() => {
        // The camera may be parented to a vehicle's entity by SelectVehicle, so it is moved back
        // to the root before any vehicle entity is removed, keeping the camera out of the removed
        // tree. It then follows the selected vehicle again if that one stays.
        scene.MakeParent(scene.Root, camera);
        if (vehicles.TryGetValue(dispositivoTrabalhando.Identidade, out Entity entity)) {
          scene.Remove(entity);
          vehicles.Remove(dispositivoTrabalhando.Identidade);
        }
        // If the removed vehicle was the selected one, the selection is cleared and the camera
        // stays at the root. Otherwise the camera is reattached to the still-selected vehicle, if
        // there is one.
        if (selectedVehicle == dispositivoTrabalhando.Identidade)
          selectedVehicle = null;
        else if (selectedVehicle != null && vehicles.TryGetValue(selectedVehicle, out Entity selected))
          scene.MakeParent(selected, camera);
      });
    }

    /// <summary>
    /// Clears every vehicle in one queued step. The camera is reparented to the root first, then
    /// all entities are removed, the dictionary is emptied and the selection is dropped.
    /// </summary>
    public void RemoveAllVehicles() {
      functionQueue.Enqueue(() => {
        scene.MakeParent(scene.Root, camera);
        foreach (Entity entity in vehicles.Values)
          scene.Remove(entity);
        vehicles.Clear();
        selectedVehicle = null;
      });
    }

    /// <summary>
    /// Recolours the previously selected entity with the default colour and the new one with the
    /// selected colour. It also attaches the camera to the new vehicle and refreshes all sections.
    /// </summary>
    public void SelectVehicle(DispositivoTrabalhando dispositivoTrabalhando) {
      functionQueue.Enqueue(() => {
        // The two colours are RGBA values that swap the red and blue channels: the default has red
        // at 0.8, the selected one has blue at 0.8.
        Vector4 defaultColor = new(0.8f, 0.058973f, 0.033046f, 1.0f);
        Vector4 selectedColor = new(0.033046f, 0.058973f, 0.8f, 1.0f);
        if (selectedVehicle != null && vehicles.TryGetValue(selectedVehicle, out Entity previous))
          SetMeshesColor(previous, defaultColor);

        // selectedVehicle is set before the lookup. Selecting an Identidade that has no entity yet
        // still resets the previous vehicle's colour and records the new key, but the camera,
        // colour and sections stay unchanged.
        selectedVehicle = dispositivoTrabalhando.Identidade;
        if (!vehicles.TryGetValue(selectedVehicle, out Entity entity))
          return;

        scene?.MakeParent(entity, camera);
        SetMeshesColor(entity, selectedColor);
        // Sections are refreshed only after the camera has been attached and the colour applied,
        // and only when the entity exists.
        UpdateAllSections();
      });
    }
}
