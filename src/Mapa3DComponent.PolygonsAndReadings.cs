/*
 * Builds and edits shapefile polygon layers and per-device telemetry and alarm layers for the 3D
 * map. Shapefile polygons become Polygon3D shapes valued by one of five chosen columns and are
 * kept as layers in the polygons list, which the Set, Change, Remove and Clear methods then
 * address by index. Each telemetry or alarm overload of AddPolygonImutable looks up the device now
 * but defers the drawing: it enqueues a closure on functionQueue that later finds that device's
 * layer, takes the reading for the device's configured sensor (0 when absent) and adds a quad,
 * polygon, polyline or point. The ChangePolygon overloads read each existing shape's Color.X back
 * and pass it on as the value.
 */
using Arch.Core.Extensions;
using Solribex.Apresentacao.Engine3D;
using Solribex.Apresentacao.Engine3D.Geometry;
using Solribex.Apresentacao.Engine3D.Renderer;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;
using Solribex.Apresentacao.Graficos.MapaShape;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using System.Numerics;
using Solribex.Mathematics.Model.Drawing;
using System;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia;

public partial class Mapa3DComponent : GPUAcceleratedFramedComponent, IDisposable
{
    /// <summary>
    /// Pairs every polygon with its own five-column reading, builds one shape per polygon with the
    /// selected column's value, and appends the whole set as a new layer using the shapefile's
    /// legend.
    /// </summary>
    public void AddPolygon(InformacaoShapePoligono informacaoShapePoligono)
    {
        // A null input leaves polygons untouched.
        if (informacaoShapePoligono is null) return;

        // Both projections come from the same Poligonos sequence, so after ToArray coords[i] and
        // values[i] describe the same polygon.
        var coordData = informacaoShapePoligono.Poligonos.Select(x => x.Poligono);

        var sensorData = informacaoShapePoligono.Poligonos.Select(x => new Sensors([x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5]));

        // Maps the chosen column to a slot in the five-value Sensors array; any other selection
        // falls back to slot 0 (Coluna1). For example Coluna3 reads SensorsValue[2], the third
        // value.
        int index = informacaoShapePoligono.Coluna switch
        {
            ColunaSelecionada.Coluna1 => 0,
            ColunaSelecionada.Coluna2 => 1,
            ColunaSelecionada.Coluna3 => 2,
            ColunaSelecionada.Coluna4 => 3,
            ColunaSelecionada.Coluna5 => 4,
            _ => 0,
        };

        GeoPolygon2D[] coords = coordData.ToArray();

        GeometryLayerMutable<Polygon3D> layer = new(informacaoShapePoligono.Legenda);

        Sensors[] values = sensorData.ToArray();

        for (int i = 0; i < coords.Length; i++)
        {
            float sensorValue = values[i].SensorsValue[index];

            var shape = GeoPolygonToPolygon3D(coords[i], sensorValue);

            layer.Geometrys.Add(shape);
        }

        // The new layer lands after the existing ones; with two layers present it becomes index 2,
        // the index later passed to SetPolygon, ChangePolygon or RemovePolygonLayer.
        polygons.Add(layer);
    }

    /// <summary>
    /// Builds a layer exactly as AddPolygon does but overwrites the layer already at index, so the
    /// layer count does not change.
    /// </summary>
    public void SetPolygon(InformacaoShapePoligono informacaoShapePoligono, int index)
    {
        if (informacaoShapePoligono is null) return;
        var coordData = informacaoShapePoligono.Poligonos.Select(x => x.Poligono);

        var sensorData = informacaoShapePoligono.Poligonos.Select(x => new Sensors([x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5]));

        // Here i is the column slot and j walks the polygons, the reverse of the names used in
        // AddPolygon.
        int i = informacaoShapePoligono.Coluna switch
        {
            ColunaSelecionada.Coluna1 => 0,
            ColunaSelecionada.Coluna2 => 1,
            ColunaSelecionada.Coluna3 => 2,
            ColunaSelecionada.Coluna4 => 3,
            ColunaSelecionada.Coluna5 => 4,
            _ => 0,
        };

        GeoPolygon2D[] coords = coordData.ToArray();

        Sensors[] values = sensorData.ToArray();

        GeometryLayerMutable<Polygon3D> mainLayer = new(informacaoShapePoligono.Legenda);

        for (int j = 0; j < coords.Length; j++)
        {
            float sensorValue = values[j].SensorsValue[i];

            var shape = GeoPolygonToPolygon3D(coords[j], sensorValue);

            mainLayer.Geometrys.Add(shape);
        }

        polygons[index] = mainLayer;
    }

    /// <summary>
    /// Rebuilds a layer with new outlines while keeping its legend and each shape's value. The
    /// value for item i comes from Color.X of the old layer's shape i, so the collection must not
    /// hold more items than that layer has shapes.
    /// </summary>
    public void ChangePolygon(System.Collections.ObjectModel.Collection<GeoPolygon2D> polygons, int index)
    {
        // The parameter shadows the field, hence this.polygons for the stored layers.
        GeometryLayerMutable<Polygon3D> mainLayer = new(this.polygons[index].Legend);

        for (int i = 0; i < polygons.Count; i++)
        {
            var sensorDatas = this.polygons[index].Geometrys[i].Color.X;

            var shape = GeoPolygonToPolygon3D(polygons[i], sensorDatas);

            mainLayer.Geometrys.Add(shape);
        }

        this.polygons[index] = mainLayer;
    }

    /// <summary>
    /// Swaps one shape in place instead of building a new layer; the replacement keeps the old
    /// shape's Color.X value.
    /// </summary>
    public void ChangePolygon(int index, GeoPolygon2D polygon, int polygonIndex)
    {
        float sensorDatas = this.polygons[index].Geometrys[polygonIndex].Color.X;
        var shape = GeoPolygonToPolygon3D(polygon, sensorDatas);
        polygons[index].Geometrys[polygonIndex] = shape;
    }

    public void RemovePolygonLayer(int index) => polygons.RemoveAt(index);

    /// <summary>
    /// Empties the shapes but keeps the layer and its legend, so the index stays usable for later
    /// ChangePolygon or SetPolygon calls.
    /// </summary>
    public void ClearPolygonLayer(int index) => polygons[index].Geometrys.Clear();

    public void ClearPolygons() => polygons.Clear();

    public void AddPolygonImutable(Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados.TelemetriaContinuaGeometria telemetriaContinuaGeometria)
    {
        if (telemetriaContinuaGeometria is null) return;

        // First throws when no working device has this identity, so the message must belong to a
        // known device.
        var disp = DispositivosTrabalhandoPorAplicacao.First(e => e.Identidade == telemetriaContinuaGeometria.Identidade.IdentidadeDispositivoAplicando);

        // The layer update happens when the queued closure runs, not during this call; only the
        // device lookup happens immediately.
        functionQueue.Enqueue(() =>
        {
            var layer = layersTelemetryContinues[telemetriaContinuaGeometria.Identidade.IdentidadeDispositivoAplicando];
            foreach (var secao in telemetriaContinuaGeometria.Secoes)
            {
                // Sections with a false Status add no quad.
                if (!secao.Status) continue;

                // Picks the reading whose sensor id matches the one the device uses for continuous
                // telemetry; when none matches, the shape gets value 0.
                var sensor = secao.ColecaoValorSensor.ListaSensores.FirstOrDefault(sensor => sensor.IdentidadeSensor == disp.ColecaoTelemetriaContinua.IdentidadeSensor);

                var geo = secao.Geometria;

                var childPolygon = GeoPolygonToPolygon3D(geo, sensor is null ? 0f : sensor.Valor);

                layer.AddQuad(childPolygon);
            }
        });
    }

    /// <summary>
    /// Unlike the other overloads, both the device and the layer lookups tolerate absence: if
    /// either is missing the queued closure adds nothing.
    /// </summary>
    public void AddPolygonImutable(Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados.TelemetriaContinuaResumidaGeometria telemetriaContinuaGeometria)
    {
        if (telemetriaContinuaGeometria is null) return;

        var disp = DispositivosTrabalhandoPorAplicacao.FirstOrDefault(e => e.Identidade == telemetriaContinuaGeometria.Identidade.IdentidadeDispositivoAplicando);

        functionQueue.Enqueue(() =>
        {
            var layer = layersTelemetryContinuesSummarized.GetValueOrDefault(telemetriaContinuaGeometria.Identidade.IdentidadeDispositivoAplicando);
            if (layer is not null && disp is not null)
            {
                // Uses the section averages carried by the summarized message rather than
                // per-section readings.
                var sensor = telemetriaContinuaGeometria.MediaSensoresSecao.ListaSensores.FirstOrDefault(sensor => sensor.IdentidadeSensor == disp.ColecaoTelemetriaContinuaResumida.IdentidadeSensor);

                var geo = telemetriaContinuaGeometria.Geometria;

                var childPolygon = GeoPolygonToPolygon3D(geo, sensor is null ? 0f : sensor.Valor);

                layer.AddPolygon(childPolygon);
            }
        });
    }

    /// <summary>
    /// Intermittent readings are drawn as a polyline built from the edge geometry and the layer's
    /// paint size.
    /// </summary>
    public void AddPolygonImutable(Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitente.Dados.TelemetriaIntermitente telemetriaIntermitente)
    {
        if (telemetriaIntermitente is null) return;

        var disp = DispositivosTrabalhandoPorAplicacao.First(e => e.Identidade == telemetriaIntermitente.Identidade.IdentidadeDispositivoAplicando);

        functionQueue.Enqueue(() =>
        {
            var layer = layersTelemetryIntermittent[telemetriaIntermitente.Identidade.IdentidadeDispositivoAplicando];

            var sensor = telemetriaIntermitente.ColecaoValorSensor.ListaSensores.FirstOrDefault(sensor => sensor.IdentidadeSensor == disp.ColecaoTelemetriaIntermitente.IdentidadeSensor);

            var childPolyline = GeoEdgeToPolyline3D(telemetriaIntermitente.Geometria, layer.GetPaintSize(),
                sensor is null ? 0f : sensor.Valor);

            layer.AddPolyline(childPolyline);
        });
    }

    public void AddPolygonImutable(Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados.TelemetriaIntermitenteResumida telemetriaIntermitenteResumida)
    {
        if (telemetriaIntermitenteResumida is null) return;

        var disp = DispositivosTrabalhandoPorAplicacao.First(e => e.Identidade == telemetriaIntermitenteResumida.Identidade.IdentidadeDispositivoAplicando);

        functionQueue.Enqueue(() =>
        {
            var layer = layersTelemetryIntermittentSummarized[telemetriaIntermitenteResumida.Identidade.IdentidadeDispositivoAplicando];

            var sensor = telemetriaIntermitenteResumida.ColecaoValorSensor.ListaSensores.FirstOrDefault(sensor => sensor.IdentidadeSensor == disp.ColecaoTelemetriaIntermitenteResumida.IdentidadeSensor);

            // One sensor value is shared by every edge in the summarized message.
            foreach (var geo in telemetriaIntermitenteResumida.Geometria)
            {
                var childPolyline = GeoEdgeToPolyline3D(geo, layer.GetPaintSize(), sensor is null ? 0f : sensor.Valor);
                layer.AddPolyline(childPolyline);
            }
        });
    }

    /// <summary>
    /// Point readings become a point at the position's X and Z, dropping Y, sized by the layer's
    /// paint size scaled by dataScale.
    /// </summary>
    public void AddPolygonImutable(Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados.TelemetriaPontual telemetriaPontual)
    {
        if (telemetriaPontual is null) return;
        var disp = DispositivosTrabalhandoPorAplicacao.First(e => e.Identidade == telemetriaPontual.Identidade.IdentidadeDispositivoAplicando);
        functionQueue.Enqueue(() =>
        {
            var layer = layersTelemetryPunctual[telemetriaPontual.Identidade.IdentidadeDispositivoAplicando];
            var sensor = telemetriaPontual.ColecaoValorSensor.ListaSensores.FirstOrDefault(sensor => sensor.IdentidadeSensor == disp.ColecaoTelemetriaPontual.IdentidadeSensor);
            var position = Position2DToVector3(telemetriaPontual.Geometria);

            layer.AddPoint(new Vector2(position.X, position.Z), layer.GetPaintSize() * dataScale, sensor is null ? 0f : sensor.Valor);
        });
    }

    public void AddPolygonImutable(Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados.TelemetriaPontualResumida telemetriaPontualResumida)
    {
        if (telemetriaPontualResumida is null) return;
        var disp = DispositivosTrabalhandoPorAplicacao.First(e => e.Identidade == telemetriaPontualResumida.Identidade.IdentidadeDispositivoAplicando);
        functionQueue.Enqueue(() =>
        {
            var layer = layersTelemetryPunctualSummarized[telemetriaPontualResumida.Identidade.IdentidadeDispositivoAplicando];
            var sensor = telemetriaPontualResumida.ColecaoValorSensor.ListaSensores.FirstOrDefault(sensor => sensor.IdentidadeSensor == disp.ColecaoTelemetriaPontualResumida.IdentidadeSensor);

            // Every position in the summarized message gets the same sensor value.
            foreach (var geometria in telemetriaPontualResumida.Geometria)
            {
                var position = Position2DToVector3(geometria);

                layer.AddPoint(new Vector2(position.X, position.Z), layer.GetPaintSize() * dataScale, sensor is null ? 0f : sensor.Valor);
            }
        });
    }

    /// <summary>
    /// Same flow as the punctual overload, but against the alarm layer and the device's alarm
    /// sensor id.
    /// </summary>
    public void AddPolygonImutable(Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados.ApontamentoAlarme apontamentoAlarme)
    {
        if (apontamentoAlarme is null) return;
        var disp = DispositivosTrabalhandoPorAplicacao.First(e => e.Identidade == apontamentoAlarme.Identidade.IdentidadeDispositivoAplicando);
        functionQueue.Enqueue(() =>
        {
            var layer = layersAlarmNotification[apontamentoAlarme.Identidade.IdentidadeDispositivoAplicando];
            var sensor = apontamentoAlarme.ColecaoValorSensor.ListaSensores.FirstOrDefault(sensor => sensor.IdentidadeSensor == disp.ColecaoApontamentoAlarme.IdentidadeSensor);
            var position = Position2DToVector3(apontamentoAlarme.Geometria);

            layer.AddPoint(new Vector2(position.X, position.Z), layer.GetPaintSize() * dataScale, sensor is null ? 0f : sensor.Valor);
        });
    }

    /// <summary>
    /// The value comes straight from the message's Valor instead of being looked up in a sensor
    /// list.
    /// </summary>
    public void AddPolygonImutable(Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados.ApontamentoAlarmeResumido apontamentoAlarmeResumido)
    {
        if (apontamentoAlarmeResumido is null) return;
        DispositivoTrabalhandoPorAplicacao disp = DispositivosTrabalhandoPorAplicacao.First(e => e.Identidade == apontamentoAlarmeResumido.Identidade.IdentidadeDispositivoAplicando);
        functionQueue.Enqueue(() =>
        {
            var layer = layersAlarmNotificationSummarized[apontamentoAlarmeResumido.Identidade.IdentidadeDispositivoAplicando];
            var position = Position2DToVector3(apontamentoAlarmeResumido.Geometria);

            layer.AddPoint(new Vector2(position.X, position.Z), layer.GetPaintSize() * dataScale, apontamentoAlarmeResumido.Valor);
        });
    }

    /// <summary>
    /// Resolves each polygon's paint through the legend from its selected-column value, then walks
    /// the polygon's points.
    /// </summary>
    public void AddPolygonImutable(InformacaoShapePoligono informacaoShapePoligono)
    {
        if (informacaoShapePoligono is null) return;

        var coordData = informacaoShapePoligono.Poligonos.Select(x => x.Poligono);

        var sensorData = informacaoShapePoligono.Poligonos.Select(x => new Sensors([x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5]));

        int i = informacaoShapePoligono.Coluna switch
        {
            ColunaSelecionada.Coluna1 => 0,
            ColunaSelecionada.Coluna2 => 1,
            ColunaSelecionada.Coluna3 => 2,
            ColunaSelecionada.Coluna4 => 3,
            ColunaSelecionada.Coluna5 => 4,
            _ => 0,
        };

        GeoPolygon2D[] coords = coordData.ToArray();

        Sensors[] values = sensorData.ToArray();

        for (int j = 0; j < coords.Length; j++)
        {
            Paint paint = informacaoShapePoligono.
                    Legenda.GetPaint(values[j].SensorsValue[i]);

            var childPolyline = GeoPolygonToPoints(coords[j]);

            // Stopping at Length - 1 visits each consecutive pair once; a ring of 5 points gives 4
            // segments.
            for (int k = 0; k < childPolyline.Length - 1; k++)
            {
                Vector4 line_color = PaintToVector4(paint);
            }
        }
    }

    /// <summary>
    /// Clears only polygonsImutables; the polygons list and the telemetry layers are left as they
    /// are.
    /// </summary>
    public void ClearPolygonsImutables() => polygonsImutables.Clear();

    public void SetFlagVisible(bool visible)
    {
        // Before initialization the request is dropped rather than stored.
        if (!componentInitialized) return;
        scene.SetVisible(flag, visible);
    }

    public void ZoomIn()
    {
        if (!componentInitialized) return;
        // The cast yields null when the camera's behaviour is some other script, in which case
        // ZoomIn does nothing.
        var script = camera.Get<ScriptComponet>().behaviour as CameraController;
        if (script is not null) script.ZoomIn();
    }
}
