/*
 * Turns incoming telemetry, alarm and vehicle messages into map content. Each geographic position
 * is made relative to one shared UTM reference, set from the first position seen, then converted
 * to metres in single precision, mapped onto the scene plane and multiplied by dataScale. The
 * point handlers first look up the applying device in DispositivosTrabalhandoPorAplicacao under
 * the AtualizaMapa lock, then add points to per-device KdTreeLayer collections. The vehicle
 * handlers move and turn entities held in vehicles. Every scene change in this file is queued
 * through OnUiThread, and UpdateControladorAdicionado needs the controller's vehicle entity to
 * exist already.
 */
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Mathematics.Model.Geometry;
using DoublePrecision = Solribex.Mathematics.Model.Geometry.DoublePrecision;
using System.Numerics;
using System.Collections.ObjectModel;
using SinglePrecision = Solribex.Mathematics.Model.Geometry.SinglePrecision;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Silk.NET.OpenGLES;
using Solribex.Apresentacao.Engine3D.Renderer;
using Solribex.Apresentacao.Engine3D.Util;
using Arch.Core;
using Arch.Core.Extensions;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia
{
    public partial class Mapa3DComponent : GPUAcceleratedFramedComponent, IDisposable
    {
        /// <summary>
        /// Kinds of telemetry and alarm data the map distinguishes, each with a summarized variant.
        /// </summary>
        private enum TelemetryType
        {
            Continues,
            ContinuesSummarized,
            Intermittent,
            IntermittentSummarized,
            Punctual,
            PunctualSummarized,
            AlarmNotification,
            AlarmNotificationSummarized
        }

        /// <summary>
        /// Lock object that serializes the device lookups in the Atualize methods; the UI-thread
        /// work they queue runs outside it.
        /// </summary>
        private readonly object AtualizaMapa = new();

        /// <summary>
        /// The first position seen becomes the reference that every later position is measured from.
        /// </summary>
        private void UpdateReferencePositionIfNull(Position2D position)
        {
            // Once set, the reference is kept, so every later position in the session is measured
            // from the same UTM origin.
            if (currentReferencePosition == null)
                currentReferencePosition = new UtmZoneRelative(position);
        }

        /// <summary>
        /// Looks up the applying device in DispositivosTrabalhandoPorAplicacao and drops the message
        /// if that device is not part of it. The lookup runs under the AtualizaMapa lock, but the
        /// plotting is queued to the UI thread and runs after the lock is released.
        /// </summary>
        public void AtualizeTelemetriaPontualResumida(TelemetriaPontualResumida telemetriaPontualResumida)
        {
            lock (AtualizaMapa)
            {
                // Matches on the applying device's identity; if several entries share it, the
                // first one in the collection is used.
                DispositivoTrabalhandoPorAplicacao? dispositivo = DispositivosTrabalhandoPorAplicacao.FirstOrDefault(disp => disp.Identidade == telemetriaPontualResumida.Identidade.IdentidadeDispositivoAplicando);
                if (dispositivo == null)
                {
                    return;
                }
                else
                {
                    OnUiThread(() =>
                    {
                        // Expects a layer to exist in layersTelemetryPunctualSummarized for this
                        // device before its messages arrive.
                        KdTreeLayer layer = layersTelemetryPunctualSummarized[telemetriaPontualResumida.Identidade.IdentidadeDispositivoAplicando];
                        // The reading shown is the one whose sensor matches the device's punctual
                        // summarized telemetry sensor. If no reading matches, the point is still
                        // plotted with value 0.
                        ValorSensor? sensor = telemetriaPontualResumida.ColecaoValorSensor.ListaSensores.FirstOrDefault(sensor => sensor.IdentidadeSensor == dispositivo.ColecaoTelemetriaPontualResumida.IdentidadeSensor);
                        // Each position in the geometry becomes a separate point, and all of them
                        // carry the same sensor value.
                        foreach (Position2D position in telemetriaPontualResumida.Geometria)
                        {
                            // Must run before ConvertGeoToUtm, which reads
                            // currentReferencePosition.
                            UpdateReferencePositionIfNull(position);
                            PositionUtm2D localUtmPosition = currentReferencePosition.ConvertGeoToUtm(position);
                            DoublePrecision.Point2D localMetricUtmPoint = localUtmPosition.ToMetrePoint();
                            // The narrowing to float happens on the reference-relative metre
                            // point, where small offsets keep more precision than large absolute
                            // coordinates would.
                            SinglePrecision.Point2D localSinglePrecisionMetricUtmPoint = Point2DConversion.ToSinglePrecision(ref localMetricUtmPoint);
                            // Both axes are swapped and negated: metre Y becomes -X of the vector
                            // and metre X becomes -Y. For example, a point at X=10, Y=4 with
                            // dataScale 1 gives (-4, -10). The vehicles use the same mapping, so
                            // points and vehicles line up.
                            Vector2 v = new Vector2((-localSinglePrecisionMetricUtmPoint.Y * dataScale), (-localSinglePrecisionMetricUtmPoint.X * dataScale));

                            // Point size is the layer's paint size multiplied by the same
                            // dataScale as the coordinates; the value is the matched reading, or 0
                            // when none matched.
                            layer.AddPoint(v, layer.GetPaintSize() * dataScale, sensor == null ? 0 : sensor.Valor);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Follows the same flow as the punctual summarized handler, with three differences. The
        /// alarm carries a single position, the point goes to layersAlarmNotification, and the
        /// reading is the one matching the sensor set in the device's ColecaoApontamentoAlarme, or
        /// 0 if none matches.
        /// </summary>
        public void AtualizeApontamentoAlarme(ApontamentoAlarme apontamentoAlarme)
        {
            lock (AtualizaMapa)
            {
                DispositivoTrabalhandoPorAplicacao? dispositivo = DispositivosTrabalhandoPorAplicacao.FirstOrDefault(disp => disp.Identidade == apontamentoAlarme.Identidade.IdentidadeDispositivoAplicando);
                if (dispositivo == null)
                {
                    return;
                }
                else
                {
                    OnUiThread(() =>
                    {
                        KdTreeLayer layer = layersAlarmNotification[apontamentoAlarme.Identidade.IdentidadeDispositivoAplicando];
                        ValorSensor? sensor = apontamentoAlarme.ColecaoValorSensor.ListaSensores.FirstOrDefault(sensor => sensor.IdentidadeSensor == dispositivo.ColecaoApontamentoAlarme.IdentidadeSensor);
                        Position2D position = apontamentoAlarme.Geometria;
                        UpdateReferencePositionIfNull(position);
                        PositionUtm2D localUtmPosition = currentReferencePosition.ConvertGeoToUtm(position);
                        DoublePrecision.Point2D localMetricUtmPoint = localUtmPosition.ToMetrePoint();
                        SinglePrecision.Point2D localSinglePrecisionMetricUtmPoint = Point2DConversion.ToSinglePrecision(ref localMetricUtmPoint);
                        Vector2 v = new Vector2((-localSinglePrecisionMetricUtmPoint.Y * dataScale), (-localSinglePrecisionMetricUtmPoint.X * dataScale));
                        layer.AddPoint(v, layer.GetPaintSize() * dataScale, sensor == null ? 0 : sensor.Valor);
                    });
                }
            }
        }

        /// <summary>
        /// A summarized alarm carries its value directly in Valor, so no sensor lookup is needed;
        /// the point goes to layersAlarmNotificationSummarized.
        /// </summary>
        public void AtualizeApontamentoAlarmeResumido(ApontamentoAlarmeResumido apontamentoAlarmeResumido)
        {
            lock (AtualizaMapa)
            {
                DispositivoTrabalhandoPorAplicacao? dispositivo = DispositivosTrabalhandoPorAplicacao.FirstOrDefault(disp => disp.Identidade == apontamentoAlarmeResumido.Identidade.IdentidadeDispositivoAplicando);
                if (dispositivo == null)
                {
                    return;
                }
                else
                {
                    OnUiThread(() =>
                    {
                        KdTreeLayer layer = layersAlarmNotificationSummarized[apontamentoAlarmeResumido.Identidade.IdentidadeDispositivoAplicando];
                        float sensor = apontamentoAlarmeResumido.Valor;
                        Position2D position = apontamentoAlarmeResumido.Geometria;
                        UpdateReferencePositionIfNull(position);
                        PositionUtm2D localUtmPosition = currentReferencePosition.ConvertGeoToUtm(position);
                        DoublePrecision.Point2D localMetricUtmPoint = localUtmPosition.ToMetrePoint();
                        SinglePrecision.Point2D localSinglePrecisionMetricUtmPoint = Point2DConversion.ToSinglePrecision(ref localMetricUtmPoint);
                        Vector2 v = new Vector2((-localSinglePrecisionMetricUtmPoint.Y * dataScale), (-localSinglePrecisionMetricUtmPoint.X * dataScale));
                        layer.AddPoint(v, layer.GetPaintSize() * dataScale, sensor);
                    });
                }
            }
        }

        /// <summary>
        /// Moves a vehicle entity to a geographic position. Unlike the Atualize methods, it takes
        /// no lock and does not check DispositivosTrabalhandoPorAplicacao. A message may still set
        /// the shared reference even when no vehicle exists for the identity.
        /// </summary>
        public void UpdateDeviceData(IdentidadeDispositivo identidade, Position2D position)
        {
            OnUiThread(() =>
            {
                UpdateReferencePositionIfNull(position);

                if (this.currentReferencePosition == null)
                    return;

                PositionUtm2D localUtmPosition = currentReferencePosition.ConvertGeoToUtm(position);
                DoublePrecision.Point2D localMetricUtmPoint = localUtmPosition.ToMetrePoint();
                SinglePrecision.Point2D localSinglePrecisionMetricUtmPoint = Point2DConversion.ToSinglePrecision(ref localMetricUtmPoint);

                // A vehicle without an arrow is skipped; AddVehicle applies its position when it runs.
                if (!vehicles.TryGetValue(identidade, out Entity vehicle))
                    return;
                // Takes the component by ref so the write below lands in the entity's stored
                // transform, not in a copy.
                ref TransformComponent transform = ref vehicle.Get<TransformComponent>();
                // Uses the data layers' axis mapping on the XZ plane at height 0; multiplying the
                // whole vector by dataScale leaves Y at 0.
                transform.localTransform.Position = new Vector3((-localSinglePrecisionMetricUtmPoint.Y), 0, (-localSinglePrecisionMetricUtmPoint.X)) * dataScale;
            });

        }

        /// <summary>
        /// Sets only the yaw of the vehicle; identities without a vehicle entity are ignored.
        /// </summary>
        public void UpdateDeviceRotation(IdentidadeDispositivo identidade, ArcDegree heading)
        {
            OnUiThread(() =>
            {
                if (!vehicles.TryGetValue(identidade, out Entity vehicle))
                    return;
                ref TransformComponent transform = ref vehicle.Get<TransformComponent>();
                // The heading in radians is shifted by a quarter turn and negated to give the yaw.
                // A heading of 0 degrees gives π/2, 90 degrees gives 0, and 180 degrees gives
                // -π/2.
                transform.localTransform.Rotation = Quaternion.CreateFromYawPitchRoll(-((float)Conversion.ToRadian(heading).Value - MathF.PI / 2.0f), 0, 0);
            });

        }

        /// <summary>
        /// Builds the controller's implement under its vehicle. A pivot is placed at the work
        /// session offset, and under it goes one visible clone of the implement template per
        /// section. Each clone is stretched to the section width and coloured by the section's on
        /// or off status. The pivot and the list of section states are stored under the controller
        /// identity, replacing any earlier entries.
        /// </summary>
        public void UpdateControladorAdicionado(Controlador controlador)
        {
            OnUiThread(() =>
            {
                IdentidadeDispositivoControlando identidadeDispositivoControlando = controlador.Identidade;
                // Offset X goes into y and negated offset Y into x. Since the position is written
                // as (y, 0, x), offset X lands on the scene's X axis and -Y on Z.
                float x = -(float)controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y.Value * dataScale;
                float y = (float)controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X.Value * dataScale;
                ObservableCollection<SessaoDeTrabalhoSecao> secoesTrabalho = controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes;
                ObservableCollection<ControladorSecao> secoesControlador = controlador.Secoes;
                // Expects an entry in vehicles for the controller's device; this lookup does not
                // use TryGetValue.
                Entity veiculo = vehicles[identidadeDispositivoControlando.IdentidadeDispositivo];
                Entity pivot = scene.CreateEntity("Pivot");
                {
                    ref TransformComponent transformComponent = ref pivot.Get<TransformComponent>();
                    transformComponent.localTransform.Position = new Vector3(y, 0f, x);
                }
                // The pivot becomes a child of the vehicle, so its offset is local to the
                // vehicle's transform.
                scene.MakeParent(veiculo, pivot);
                List<bool> estados = new List<bool>();
                // Opaque colours: mostly red for a section that is off, mostly green for one that
                // is on.
                var corDesligado = new Vector4(0.8f, 0.058973f, 0.033046f, 1.0f);
                var corLigado = new Vector4(0.058973f, 0.8f, 0.033046f, 1.0f);
                // Loops over the session's sections but also indexes secoesControlador, so the
                // controller must have at least as many sections as the work session. States are
                // recorded in session order.
                for (var i = 0; i < secoesTrabalho.Count; i++)
                {
                    estados.Add(secoesControlador[i].Status);
                    float width = (float)secoesTrabalho[i].Largura.Value * dataScale;
                    float dy = (float)secoesTrabalho[i].Deslocamento.Y.Value * dataScale;
                    float dx = (float)secoesTrabalho[i].Deslocamento.X.Value * dataScale;
                    // Each section gets its own copy of the implement entity tree, and the copy is
                    // made visible explicitly.
                    Entity clone = scene.CloneEntityTree(implement, true);
                    scene.SetVisible(clone, true);
                    {
                        ref TransformComponent transformComponent = ref clone.Get<TransformComponent>();
                        // Width scales only X. The section offset is placed directly on X and Z,
                        // without the swap and negation used for the pivot.
                        transformComponent.localTransform.Scale = new Vector3(width, 1, 1);
                        transformComponent.localTransform.Position = new Vector3(dx, 0f, dy);
                    }
                    if (secoesControlador[i].Status)
                    {
                        SetMeshesColor(clone, corLigado);
                    }
                    else
                    {
                        SetMeshesColor(clone, corDesligado);
                    }
                    scene.MakeParent(pivot, clone);
                }
                implements[identidadeDispositivoControlando] = pivot;
                implementsStatus[identidadeDispositivoControlando] = estados;
            });
        }
    }
}
