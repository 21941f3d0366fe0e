/*
 * Keeps the 3D map's markers and its point and line layers in step with shape data given as
 * geographic positions with sensor readings. Markers A, B and the flag are placed by converting a
 * geographic position to metres relative to a reference position, then to scene coordinates scaled
 * by dataScale, and they take the arrow's rotation. Point and line layers are kept by index in the
 * circles and lines lists. Add appends a layer, Set rebuilds one in place, and the ChangePoint and
 * ChangeLine overloads move geometry while reusing each item's existing size or thickness and
 * colour. A collection-changed handler sends edits of one line layer to these methods using that
 * layer's index.
 */
using Solribex.Apresentacao.Engine3D.Renderer;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.Geometry;
using Solribex.Mathematics.Model.Geometry.SinglePrecision;
using Arch.Core;
using Arch.Core.Extensions;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using System.Collections.Specialized;
using System;

using Point2D = Solribex.Mathematics.Model.Geometry.SinglePrecision.Point2D;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Coluna = Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.ColunaSelecionada;
using DataSensors = Solribex.Apresentacao.Graficos.MapaShape.Sensors;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia;

public partial class Mapa3DComponent : GPUAcceleratedFramedComponent, IDisposable
{
	#region Data

	#region Mapa shape Sensor

	/// <summary>
	/// The index parameter is the position in lines of the layer whose collection raised the event;
	/// it is not part of the standard event signature, so the subscriber must supply it. If the
	/// whole source collection is null, every line layer is cleared, not only this one.
	/// </summary>
	private void InformacaoShapeLinhaMutableCollectionChanged(object sender, NotifyCollectionChangedEventArgs e, int index)
	{
		// Handle collection changes if needed - Talvez não seja necessario
		if (ColecaoDeInformacaoShapeLinhaMutable == null)
		{
			this.ClearLines();
		}
		else
		{

			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add: // Foi adicionado uma nova camada, onde em cada camada é uma lista de linhas.

					// Only the added items are collected, and ChangeLine replaces the layer's
					// whole geometry collection with them. Each new line takes the thickness and
					// colour of the geometry already at the same position, so the layer must
					// already hold at least as many geometries as there are new items.
					Collection<GeoPolyLine2D> geoPolyLines = new();

					if (e.NewItems != null)
						foreach (var informacao in e.NewItems.Cast<ShapeLinha>())
							geoPolyLines.Add(informacao.Linha);

					ChangeLine(geoPolyLines, index);

					break;
				case NotifyCollectionChangedAction.Remove: // Foi removida a camada de linhas.

					// Remove and Reset rebuild this layer in its own place from the lines it
					// still holds, so the other layers keep their positions.
					this.SetLine(ColecaoDeInformacaoShapeLinhaMutable[index], index);

					break;
				case NotifyCollectionChangedAction.Reset: // Foi reiniciado a lista de linhas

					this.SetLine(ColecaoDeInformacaoShapeLinhaMutable[index], index);

					break;
				case NotifyCollectionChangedAction.Replace: // Foi substituido valores dentro de uma camada de linhas.

					// Each new item replaces the single geometry at NewStartingIndex + i and keeps
					// that geometry's style. For example, with two items starting at 3, geometries
					// 3 and 4 are rebuilt. Null items are skipped.
					if (e.NewItems != null)
						for (int i = 0; i < e.NewItems.Count; i++)
						{
							ShapeLinha shapeLinha = (ShapeLinha)e.NewItems[i]!;
							if (shapeLinha is not null)
							{
								this.ChangeLine(index, shapeLinha.Linha, e.NewStartingIndex + i);
							}
						}
					break;
			}


		}
	}

	#endregion

	#endregion


	#region Public methods

	/// <summary>
	/// Flattens the vectors into interleaved X, Y, Z floats. Two vectors give six floats, and the
	/// second vector's X is at index 3. A null argument gives an empty array rather than an
	/// exception.
	/// </summary>
	public static float[] Convert(Vector3[] vectors)
	{
		if (vectors == null)
			return Array.Empty<float>();

		float[] floats = new float[vectors.Length * 3];

		for (int i = 0; i < vectors.Length; i++)
		{
			floats[i * 3] = vectors[i].X; // X coordinate
			floats[(i * 3) + 1] = vectors[i].Y; // Y coordinate
			floats[(i * 3) + 2] = vectors[i].Z; // Z coordinate
		}

		return floats;
	}
	#region flag - Markers - Arrow 

	public void SetPointAPosition(Position2D position)
	{
		// Calls made before the component is initialised are ignored silently.
		if (!componentInitialized) return;

		this.UpdateReferencePositionIfNull(position);

		// Returns without showing the marker if there is still no reference position to measure
		// from after the update call.
		if (this.currentReferencePosition == null) return;


		Point2D singlePosition = this.currentReferencePosition.ConvertGeoToUtm(position).ToMetrePoint().ToSinglePrecision();

		ref var transform = ref this.markA.Get<TransformComponent>();

		// Maps the planar metre point into the scene with height 0. The point's Y becomes negative
		// X and its X becomes negative Z. For example, (10, 20) with dataScale 1 gives (-20, 0,
		// -10).
		transform.localTransform.Position = new System.Numerics.Vector3(-singlePosition.Y, 0, -singlePosition.X) * dataScale;
		// The arrow's current rotation is copied, so the marker faces the same way as the arrow at
		// the moment it is placed.
		transform.localTransform.Rotation = this.arrow.Get<TransformComponent>().localTransform.Rotation;

		this.scene.SetVisible(this.markA, true);
	}

	/// <summary>
	/// Same steps as SetPointAPosition, but for markB.
	/// </summary>
	public void SetPointBPosition(Position2D position)
	{
		if (!componentInitialized) return;

		this.UpdateReferencePositionIfNull(position);

		if (this.currentReferencePosition == null) return;

		Point2D singlePosition = this.currentReferencePosition.ConvertGeoToUtm(position).ToMetrePoint().ToSinglePrecision();

		ref var transform = ref this.markB.Get<TransformComponent>();

		transform.localTransform.Position = new System.Numerics.Vector3(-singlePosition.Y, 0, -singlePosition.X) * dataScale;
		transform.localTransform.Rotation = this.arrow.Get<TransformComponent>().localTransform.Rotation;

		this.scene.SetVisible(this.markB, true);
	}

	/// <summary>
	/// Same steps as SetPointAPosition, but for the flag entity.
	/// </summary>
	public void SetFlagPosition(Position2D position)
	{
		if (!componentInitialized) return;

		this.UpdateReferencePositionIfNull(position);

		if (this.currentReferencePosition == null) return;

		Point2D singlePosition = this.currentReferencePosition.ConvertGeoToUtm(position).ToMetrePoint().ToSinglePrecision();

		ref var transform = ref this.flag.Get<TransformComponent>();

		transform.localTransform.Position = new System.Numerics.Vector3(-singlePosition.Y, 0, -singlePosition.X) * dataScale;
		transform.localTransform.Rotation = this.arrow.Get<TransformComponent>().localTransform.Rotation;

		this.scene.SetVisible(this.flag, true);
	}

	/// <summary>
	/// Only hides the marker. Its transform is kept, and the next Set call both moves it and shows
	/// it again.
	/// </summary>
	public void ClearPointA()
	{
		this.scene.SetVisible(this.markA, false);
	}
	public void ClearPointB()
	{
		this.scene.SetVisible(this.markB, false);
	}
	public void ClearFlag()
	{
		this.scene.SetVisible(this.flag, false);
	}
	#endregion

	#region Points

	/// <summary>
	/// Builds one circle layer, with one circle per entry in Pontos, and appends it to circles. A
	/// null argument adds nothing.
	/// </summary>
	public void AddPoint(InformacaoShapePonto informacaoShapePonto)
	{
		if (informacaoShapePonto == null) return;

		var positions = informacaoShapePonto.Pontos.Select(x => x.Ponto);
		var sensors = informacaoShapePonto.Pontos.Select(x => new DataSensors(x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5));

		// Picks which of the five sensor columns drives the legend. For example, Coluna3 gives
		// index 2, so the third reading is used. Any other value falls back to the first column.
		var indexSensor = informacaoShapePonto.Coluna switch
		{ 
			Coluna.Coluna1 => 0,
			Coluna.Coluna2 => 1,
			Coluna.Coluna3 => 2,
			Coluna.Coluna4 => 3,
			Coluna.Coluna5 => 4,
			_ => 0
		};

		var positionArray = positions.ToArray();
		GeometryLayerMutable<Apresentacao.Engine3D.Geometry.Circle3D> geometryLayer = new GeometryLayerMutable<Apresentacao.Engine3D.Geometry.Circle3D>(informacaoShapePonto.Legenda);

		var sensorArray = sensors.ToArray(); 

		// Positions and sensors are both projected from the same Pontos, so element i of each
		// array belongs to the same point.
		for (int i = 0; i < positionArray.Length; i++)
		{
			var sensor = sensorArray[i].SensorsValue[indexSensor];

			// The legend is assumed to be non-null here. GetPaint chooses the paint from the
			// selected sensor reading.
			var paint = informacaoShapePonto!.Legenda!.GetPaint(sensor);

			// The radius is the legend size scaled into scene units. For example, size 4 with
			// dataScale 0.5 gives a radius of 2. The raw sensor reading is passed along as the
			// third argument.
			var point = Position2DToCircle3D(positionArray[i], paint.Size * dataScale, sensor);

			geometryLayer.Geometrys.Add(point);

		}

		circles.Add(geometryLayer);
	}

	/// <summary>
	/// Builds the same kind of layer as AddPoint, but overwrites the existing layer at index, so
	/// the index must already be present in circles.
	/// </summary>
	public void SetPoint(InformacaoShapePonto informacaoShapePonto, int index)
	{
		if (informacaoShapePonto == null) return;

		var positions = informacaoShapePonto.Pontos.Select(x => x.Ponto);
		var sensors = informacaoShapePonto.Pontos.Select(x => new DataSensors(x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5));

		var indexSensor = informacaoShapePonto.Coluna switch
		{
			Coluna.Coluna1 => 0,
			Coluna.Coluna2 => 1,
			Coluna.Coluna3 => 2,
			Coluna.Coluna4 => 3,
			Coluna.Coluna5 => 4,
			_ => 0
		};


		var positionArray = positions.ToArray();
		var sensorArray = sensors.ToArray();

		GeometryLayerMutable<Apresentacao.Engine3D.Geometry.Circle3D> geometryLayer = new GeometryLayerMutable<Apresentacao.Engine3D.Geometry.Circle3D>(informacaoShapePonto.Legenda);

		for (int i = 0; i < positionArray.Length; i++)
		{
			var sensor = sensorArray[i].SensorsValue[indexSensor];

			var paint = informacaoShapePonto!.Legenda!.GetPaint(sensor);
			geometryLayer.Geometrys.Add(Position2DToCircle3D(positionArray[i], paint.Size * dataScale, sensor));
		}

		circles[index] = geometryLayer;
	}

	/// <summary>
	/// Rebuilds the positions of a layer. Each circle keeps the radius and the Color.X of the
	/// circle at the same position, which ChangePoint feeds back as the third argument. points must
	/// not hold more items than the layer already has.
	/// </summary>
	public void ChangePoint(Collection<Position2D> points, int index)
	{
		Collection<Apresentacao.Engine3D.Geometry.Circle3D> collection = new Collection<Apresentacao.Engine3D.Geometry.Circle3D>();

		for (int i = 0; i < points.Count; i++)
		{
			var position = points[i];

			collection.Add(Position2DToCircle3D(position, circles[index].Geometrys[i].Radius, circles[index].Geometrys[i].Color.X));

		}

		circles[index].Geometrys = collection;

	}

	/// <summary>
	/// Moves a single circle and keeps its radius and Color.X.
	/// </summary>
	public void ChangePoint(int index, Position2D position, int pointIndex)
	{
		circles[index].Geometrys[pointIndex] = Position2DToCircle3D(position, circles[index].Geometrys[pointIndex].Radius, circles[index].Geometrys[pointIndex].Color.X);
	}

	public void RemovePointLayer(int index)
	{
		// Layers after index shift down by one position.
		circles.RemoveAt(index);
	}

	public void ClearPoints()
	{
		circles.Clear();
	}
	#endregion

	#region Polylines

	/// <summary>
	/// Builds one polyline layer from Linhas, styling each line through the legend with the
	/// selected sensor column, and appends it to lines.
	/// </summary>
	public void AddLine(InformacaoShapeLinha informacaoShapeLinha)
	{
		if (informacaoShapeLinha == null) return;

		var positions = informacaoShapeLinha.Linhas.Select(x => x.Linha);
		var sensors = informacaoShapeLinha.Linhas.Select(x => new DataSensors(x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5));

		var indexSensor = informacaoShapeLinha.Coluna switch
		{
			Coluna.Coluna1 => 0,
			Coluna.Coluna2 => 1,
			Coluna.Coluna3 => 2,
			Coluna.Coluna4 => 3,
			Coluna.Coluna5 => 4,
			_ => 0
		};

		var positionArray = positions.ToArray();
		GeometryLayerMutable<Apresentacao.Engine3D.Geometry.Polyline3D> geometryLayer = new GeometryLayerMutable<Apresentacao.Engine3D.Geometry.Polyline3D>(informacaoShapeLinha.Legenda);

		var sensorArray = sensors.ToArray();

		for (int i = 0; i < positionArray.Length; i++)
		{
			var paint = informacaoShapeLinha!.Legenda!.GetPaint(sensorArray[i].SensorsValue[indexSensor]);

			geometryLayer.Geometrys.Add(GeoPolyLineToPolyline3D(positionArray[i], paint));
		}

		lines.Add(geometryLayer);
	}

	/// <summary>
	/// Same steps as AddLine, but replaces the existing layer at index.
	/// </summary>
	public void SetLine(InformacaoShapeLinha informacaoShapeLinha, int index)
	{
		if (informacaoShapeLinha == null) return;

		var positions = informacaoShapeLinha.Linhas.Select(x => x.Linha);
		var sensors = informacaoShapeLinha.Linhas.Select(x => new DataSensors(x.Coluna1, x.Coluna2, x.Coluna3, x.Coluna4, x.Coluna5));

		var indexSensor = informacaoShapeLinha.Coluna switch
		{
			Coluna.Coluna1 => 0,
			Coluna.Coluna2 => 1,
			Coluna.Coluna3 => 2,
			Coluna.Coluna4 => 3,
			Coluna.Coluna5 => 4,
			_ => 0
		};

		var positionArray = positions.ToArray();
		var sensorArray = sensors.ToArray();
		GeometryLayerMutable<Apresentacao.Engine3D.Geometry.Polyline3D> geometryLayer = new GeometryLayerMutable<Apresentacao.Engine3D.Geometry.Polyline3D>(informacaoShapeLinha.Legenda);
		
		for (int i = 0; i < positionArray.Length; i++)
		{
			var paint = informacaoShapeLinha!.Legenda!.GetPaint(sensorArray[i].SensorsValue[indexSensor]);

			geometryLayer.Geometrys.Add(GeoPolyLineToPolyline3D(positionArray[i], paint));
		}

		lines[index] = geometryLayer;
	}

	/// <summary>
	/// Replaces every geometry in the layer with the given polylines, rebuilding each one's paint
	/// from the geometry at the same position.
	/// </summary>
	public void ChangeLine(Collection<GeoPolyLine2D> polylines, int index)
	{

		Collection<Apresentacao.Engine3D.Geometry.Polyline3D> collection = new Collection<Apresentacao.Engine3D.Geometry.Polyline3D>();


		for (int i = 0; i < polylines.Count; i++)
		{
			// Stored colours are floats and Color takes integers. Scaling by 255.999 maps 1.0 to
			// 255 and 0.5 to 127, because 127.9995 is truncated.
			var paint = new Paint(
				lines[index].Geometrys[i].Thickness,
				new Color((int)(255.999 * lines[index].Geometrys[i].Color.X),
						  (int)(255.999 * lines[index].Geometrys[i].Color.Y),
						  (int)(255.999 * lines[index].Geometrys[i].Color.Z),
						  (int)(255.999 * lines[index].Geometrys[i].Color.W)));

			collection.Add(GeoPolyLineToPolyline3D(polylines[i], paint));

		}

		lines[index].Geometrys = collection;

	}

	public void ChangeLine(int index, GeoPolyLine2D polyline, int lineIndex)
	{
		var paint = new Paint(
			lines[index].Geometrys[lineIndex].Thickness,
			new Color((int)(255.999 * lines[index].Geometrys[lineIndex].Color.X),
					  (int)(255.999 * lines[index].Geometrys[lineIndex].Color.Y),
					  (int)(255.999 * lines[index].Geometrys[lineIndex].Color.Z),
					  (int)(255.999 * lines[index].Geometrys[lineIndex].Color.W)));

		// Only the geometry at lineIndex changes. Its thickness and colour come from the geometry
		// it replaces.
		lines[index].Geometrys[lineIndex] = GeoPolyLineToPolyline3D(polyline, paint);
	}

	/// <summary>
	/// Later line layers shift down one index.
	/// </summary>
	public void RemoveLineLayer(int index)
	{
		lines.RemoveAt(index);
	}

	/// <summary>
	/// Removes every line layer at once.
	/// </summary>
	public void ClearLines()
	{
		lines.Clear();
	}



	#endregion

	#endregion
}
