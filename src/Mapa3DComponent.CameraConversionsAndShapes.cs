/*
 * Connects geographic data to the 3D scene of the map component. Camera commands are passed to the
 * CameraController script on the camera entity, and geographic positions, edges, polylines and
 * polygons are turned into scene shapes. Each conversion runs a position through the current
 * reference position into UTM metres, then to single precision, then onto the plane as (-Y, -X)
 * times dataScale, and it gives up with an empty shape when no reference position can be set.
 * Point and polygon layers are watched at three levels: the outer collection, each item's
 * PropertyChanged, and each item's inner Pontos or Poligonos collection. Each change is routed to
 * the layer whose index is the item's index in the outer collection.
 */
using Arch.Core.Extensions;
using Avalonia;
using Solribex.Apresentacao.Engine3D.Geometry;
using Solribex.Apresentacao.Engine3D.Renderer;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;
using Solribex.Mathematics.Model.Geographic;
using System.Numerics;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geometry;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia
{
    public partial class Mapa3DComponent : GPUAcceleratedFramedComponent, IDisposable
    {
        public void ZoomOut()
        {
            // The camera entity and its script exist only after initialization, so calls made
            // before it are dropped silently.
            if (!componentInitialized) return;

            // The behaviour of the camera's ScriptComponet is expected to be a CameraController,
            // and zooming is entirely up to that controller.
            var cameraController = camera.Get<ScriptComponet>().behaviour as CameraController;
            cameraController.ZoomOut();
        }

        public void ChangeView()
        {
            if (!componentInitialized) return;

            // This uses the same lookup as ZoomOut, and the controller decides what changing the
            // view means.
            var cameraController = camera.Get<ScriptComponet>().behaviour as CameraController;
            cameraController.ChangeView();
        }

        public void SetVelocity(float velocity)
        {
            if (!componentInitialized) return;
        }

        public void SetAngleAxis(float angle)
        {
            if (!componentInitialized) return;
        }

        /// <summary>
        /// Steps through three cursor states, 0, 1 and 2, and sets the arrow's visibility from the
        /// state before the step. Starting at 0, the first call hides the arrow and moves to 1. The
        /// second hides it and moves to 2. The third shows it and wraps to 0, so the arrow stays
        /// visible until the next call.
        /// </summary>
        public void ChangeCursor()
        {
            if (this.currentCursor == 0)
            {
                scene.SetVisible(this.arrow, false);
            }

            if (this.currentCursor == 1)
            {
                scene.SetVisible(this.arrow, false);
            }

            if (this.currentCursor == 2)
            {
                scene.SetVisible(this.arrow, true);
            }

            this.currentCursor = (this.currentCursor + 1) % 3;
        }

        /// <summary>
        /// Orders the points by their angle around the centroid, which is the mean of all vertices.
        /// Atan2 runs from -π to π, so the result goes counter-clockwise in standard axes, starting
        /// near the negative X axis. For (0,0), (2,0), (2,2), (0,2), the centroid is (1,1) and the
        /// angles are -3π/4, -π/4, π/4 and 3π/4, so the order is unchanged. An empty list makes
        /// Average throw. The sorted ring follows the true outline for convex shapes, but concave
        /// vertex order can be rearranged.
        /// </summary>
        private static List<Vector2> SortPoints(List<Vector2> points)
        {
            var centroidX = points.Average(p => p.X);
            var centroidY = points.Average(p => p.Y);

            return points.OrderBy(p => Math.Atan2(p.Y - centroidY, p.X - centroidX)).ToList();
        }

        /// <summary>
        /// Builds a scene polyline from a geographic polyline. Vertices are converted one by one in
        /// input order, and the paint's colour and size become the line's colour and width.
        /// </summary>
        private Polyline3D GeoPolyLineToPolyline3D(GeoPolyLine2D geoPolyLine, Paint paint)
        {
            var points = new System.Numerics.Vector2[geoPolyLine.Length];

            for (int index = 0; index < geoPolyLine.Length; index++)
            {
                // The reference position may be set from this vertex if none exists yet. The check
                // that follows abandons the whole line with an empty Polyline3D instead of
                // returning a partial one.
                UpdateReferencePositionIfNull(geoPolyLine[index]);

                if (this.currentReferencePosition == null)
                    return new Polyline3D();

                // UTM coordinates are taken relative to the shared reference position, so all
                // shapes converted against the same reference line up with each other.
                var utm = this.currentReferencePosition.ConvertGeoToUtm(geoPolyLine[index]);
                var point = Point2DConversion.ToSinglePrecision(utm.ToMetrePoint());

                // The axes are swapped and negated before scaling. A metre point (100, 50) with
                // dataScale 0.01 becomes (-50, -100) × 0.01 = (-0.5, -1.0).
                points[index] = new System.Numerics.Vector2(-point.Y, -point.X) * this.dataScale;
            }

            // Byte channels are normalised to the 0–1 range, so Red 255 gives 1.0 and Alpha 128
            // gives about 0.502. Here the paint's own alpha is kept.
            var color = new System.Numerics.Vector4(paint.Color.Red / 255f, paint.Color.Green / 255f, paint.Color.Blue / 255f, paint.Color.Alpha / 255f);
            var size = paint.Size;

            return new(points, color, size, Polyline3D.JointStyle.CornerMitter);
        }

        /// <summary>
        /// Converts a polygon into a closed ring of plane points. Unlike GeoPolygonToPolygon3D, it
        /// reorders the vertices by angle around their centroid. A polygon with no vertices reaches
        /// SortPoints with an empty list.
        /// </summary>
        private System.Numerics.Vector2[] GeoPolygonToPoints(GeoPolygon2D geoPolygon)
        {
            var newPoints = new List<System.Numerics.Vector2>();

            for (int index = 0; index < geoPolygon.Length; index++)
            {
                UpdateReferencePositionIfNull(geoPolygon[index]);

                if (this.currentReferencePosition == null)
                    return Array.Empty<System.Numerics.Vector2>();

                var utm = this.currentReferencePosition.ConvertGeoToUtm(geoPolygon[index]);
                var point = Point2DConversion.ToSinglePrecision(utm.ToMetrePoint());

                newPoints.Add(new System.Numerics.Vector2(-point.Y * this.dataScale, -point.X * this.dataScale));
            }

            // Sorting discards the input vertex order, so the ring relies on the angle order
            // matching the outline.
            newPoints = SortPoints(newPoints);

            // Repeating the first point closes the ring, so a four-vertex polygon gives five
            // points.
            newPoints.Add(newPoints[0]);

            return newPoints.ToArray();
        }
        /// <summary>
        /// Places a circle at the converted position. Only the centre is scaled by dataScale.
        /// Radius and sensor are passed through unchanged.
        /// </summary>
        private Circle3D Position2DToCircle3D(Position2D position, float radius, float sensor)
        {
            UpdateReferencePositionIfNull(position);

            if (this.currentReferencePosition == null)
                return new Circle3D();

            var utm = this.currentReferencePosition.ConvertGeoToUtm(position);
            var point = Point2DConversion.ToSinglePrecision(utm.ToMetrePoint());
            var position2d = new System.Numerics.Vector2(-point.Y * this.dataScale, -point.X * this.dataScale);

            return new Circle3D(position2d, radius, sensor);
        }

        /// <summary>
        /// Makes a two-point polyline from an edge. Only StartPoint can set the reference position,
        /// and EndPoint is converted against whatever reference results. This constructor overload
        /// takes a float sensor value where GeoPolyLineToPolyline3D passes a colour vector.
        /// </summary>
        private Polyline3D GeoEdgeToPolyline3D(GeoEdge2D geoEdge, float thickness, float sensor)
        {
            var points = new System.Numerics.Vector2[2];

            UpdateReferencePositionIfNull(geoEdge.StartPoint);

            if (this.currentReferencePosition == null)
                return new Polyline3D();

            var utm = this.currentReferencePosition.ConvertGeoToUtm(geoEdge.StartPoint);
            var point = Point2DConversion.ToSinglePrecision(utm.ToMetrePoint());

            points[0] = new System.Numerics.Vector2(-point.Y, -point.X) * this.dataScale;

            utm = this.currentReferencePosition.ConvertGeoToUtm(geoEdge.EndPoint);
            point = Point2DConversion.ToSinglePrecision(utm.ToMetrePoint());

            points[1] = new System.Numerics.Vector2(-point.Y, -point.X) * this.dataScale;

            return new(points, sensor, thickness, Polyline3D.JointStyle.CornerMitter);
        }

        /// <summary>
        /// Keeps the polygon's vertex order and adds no closing point, unlike GeoPolygonToPoints.
        /// The new array starts zeroed and is returned only if every vertex converts.
        /// </summary>
        private Polygon3D GeoPolygonToPolygon3D(GeoPolygon2D geoPolygon, float sensor)
        {
            var points = new System.Numerics.Vector2[geoPolygon.Length];

            for (int index = 0; index < geoPolygon.Length; index++)
            {
                UpdateReferencePositionIfNull(geoPolygon[index]);

                if (this.currentReferencePosition == null)
                    return new Polygon3D();

                var utm = this.currentReferencePosition.ConvertGeoToUtm(geoPolygon[index]);
                var point = Point2DConversion.ToSinglePrecision(utm.ToMetrePoint());

                // Assigning fields of an array element writes straight into the array, because
                // indexing a struct array yields the element itself rather than a copy.
                points[index].X = -point.Y * this.dataScale;
                points[index].Y = -point.X * this.dataScale;
            }

            return new(points, sensor);
        }

        /// <summary>
        /// Maps a position onto the XZ ground plane with height 0, using the same (-Y, -X) swap and
        /// scaling as the 2D shapes. With no reference position it returns Vector3.Zero, which
        /// looks the same as a point at the origin.
        /// </summary>
        private System.Numerics.Vector3 Position2DToVector3(Position2D position)
        {
            UpdateReferencePositionIfNull(position);

            if (this.currentReferencePosition == null)
                return System.Numerics.Vector3.Zero;

            var utm = this.currentReferencePosition.ConvertGeoToUtm(position);
            var point = Point2DConversion.ToSinglePrecision(utm.ToMetrePoint());

            return new System.Numerics.Vector3(-point.Y * this.dataScale, 0, -point.X * this.dataScale);
        }

        private System.Numerics.Vector4 PaintToVector4(Paint paint)
        {
            // Alpha is fixed at 0.5 whatever the paint's alpha is. Colour channels are divided by
            // 255 as in GeoPolyLineToPolyline3D.
            return new(paint.Color.Red / 255f, paint.Color.Green / 255f, paint.Color.Blue / 255f, 0.5f);
        }

        /// <summary>
        /// Returns the unsigned angle in radians, from 0 to π, using the arc cosine of the
        /// normalised dot product. For (1,0) and (0,1) the dot product is 0, so the angle is π/2 ≈
        /// 1.5708. A zero-length vector gives 0/0 = NaN. Rounding that pushes the cosine slightly
        /// past ±1 also makes Acos return NaN.
        /// </summary>
        private float AngleBetweenVectors(System.Numerics.Vector2 vector1, System.Numerics.Vector2 vector2)
        {
            float DotProduct = System.Numerics.Vector2.Dot(vector1, vector2);
            float Magnitude = vector1.Length() * vector2.Length();
            float CosineSimilarity = DotProduct / Magnitude;
            float Angle = (float)Math.Acos(CosineSimilarity);

            return Angle;
        }

        // Ponto

        public ObservableCollection<InformacaoShapePonto> ColecaoDeInformacaoShapePontoMutable
        {
            // Returns the backing field that the layer handlers index into.
            get => this.collectionInformacaoShapePonto;
            // SetAndRaise stores the value in the field before raising the Avalonia property
            // change. The static change handler relies on this when it reads the property back.
            set => SetAndRaise(ColecaoDeInformacaoShapePontoMutableProperty, ref this.collectionInformacaoShapePonto, value);
        }

        /// <summary>
        /// Moves every subscription from the old collection to the new one, then rebuilds all point
        /// layers from scratch. Points are cleared and each item is added in collection order, so
        /// layer i belongs to item i.
        /// </summary>
        private static void ColecaoDeInformacaoShapePontoMutablePropertyChanged(Mapa3DComponent map3D, AvaloniaPropertyChangedEventArgs e)
        {
            var newColecaoShapePonto = e.NewValue as ObservableCollection<InformacaoShapePonto>;
            var oldColecaoShapePonto = e.OldValue as ObservableCollection<InformacaoShapePonto>;

            // The outer collection's handler is detached before the new one is attached. When old
            // and new are the same instance, it ends up subscribed once.
            if (oldColecaoShapePonto != null)
                (oldColecaoShapePonto as INotifyCollectionChanged).CollectionChanged -= map3D.ColecaoInformacaoShapePontoMutable_CollectionChanged;
            if (newColecaoShapePonto != null)
                (newColecaoShapePonto as INotifyCollectionChanged).CollectionChanged += map3D.ColecaoInformacaoShapePontoMutable_CollectionChanged;

            // Each item carries two subscriptions: its PropertyChanged and its inner Pontos
            // collection. Both must be detached, or items from the old collection would keep
            // driving layers.
            if (oldColecaoShapePonto != null)
            {
                for (int i = 0; i < oldColecaoShapePonto.Count; i++)
                {
                    var infoShape = oldColecaoShapePonto[i];

                    (infoShape.Pontos as INotifyCollectionChanged).CollectionChanged -= map3D.InformacaoShapePontoMutable_CollectionChanged;

                    infoShape.PropertyChanged -= map3D.InformacaoShapePontoMutable_PropertyChanged;
                }
            }

            if (newColecaoShapePonto != null)
            {
                for (int i = 0; i < newColecaoShapePonto.Count; i++)
                {
                    var infoShape = newColecaoShapePonto[i];

                    (infoShape.Pontos as INotifyCollectionChanged).CollectionChanged += map3D.InformacaoShapePontoMutable_CollectionChanged;

                    infoShape.PropertyChanged += map3D.InformacaoShapePontoMutable_PropertyChanged;
                }
            }

            // Both branches clear first, so assigning null leaves no point layers behind.
            if (map3D.ColecaoDeInformacaoShapePontoMutable == null)
            {
                map3D.ClearPoints();
            }
            else
            {
                map3D.ClearPoints();

                foreach (var informacaoShapePonto in map3D.ColecaoDeInformacaoShapePontoMutable)
                {
                    map3D.AddPoint(informacaoShapePonto);
                }
            }
        }

        /// <summary>
        /// Keeps point layers in step with changes to the outer collection. Only Add, Remove, Reset
        /// and Replace are handled, and Move is ignored. Removed and replaced items are unwired.
        /// </summary>
        private void ColecaoInformacaoShapePontoMutable_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Items leaving the collection in Remove or Replace are unsubscribed before the
            // switch. Their handlers would otherwise find no index, or a wrong one.
            foreach (var shapePonto in e.OldItems?.Cast<InformacaoShapePonto>() ?? [])
            {
                (shapePonto.Pontos as INotifyCollectionChanged).CollectionChanged -= InformacaoShapePontoMutable_CollectionChanged;

                shapePonto.PropertyChanged -= InformacaoShapePontoMutable_PropertyChanged;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (var shapePonto in e.NewItems.Cast<InformacaoShapePonto>())
                        {
                            (shapePonto.Pontos as INotifyCollectionChanged).CollectionChanged -= this.InformacaoShapePontoMutable_CollectionChanged;

                            shapePonto.PropertyChanged -= InformacaoShapePontoMutable_PropertyChanged;

                            (shapePonto.Pontos as INotifyCollectionChanged).CollectionChanged += InformacaoShapePontoMutable_CollectionChanged;

                            shapePonto.PropertyChanged += InformacaoShapePontoMutable_PropertyChanged;

                            // AddPoint receives only the item and not e.NewStartingIndex.
                            this.AddPoint(shapePonto);
                        }
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    // The layer to drop is found by the position the item had in the collection,
                    // taken from the event.
                    this.RemovePointLayer(e.OldStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // A Reset carries no OldItems, so the items of a cleared collection keep their
                    // subscriptions. Their handlers then find no index and do nothing.
                    this.ClearPoints();
                    break;

                case NotifyCollectionChangedAction.Replace:
                    if (e.NewItems != null)
                    {
                        foreach (var shapePonto in e.NewItems.Cast<InformacaoShapePonto>())
                        {
                            (shapePonto.Pontos as INotifyCollectionChanged).CollectionChanged -= this.InformacaoShapePontoMutable_CollectionChanged;

                            shapePonto.PropertyChanged -= InformacaoShapePontoMutable_PropertyChanged;

                            (shapePonto.Pontos as INotifyCollectionChanged).CollectionChanged += InformacaoShapePontoMutable_CollectionChanged;

                            shapePonto.PropertyChanged += InformacaoShapePontoMutable_PropertyChanged;

                            // The replaced position is rebuilt in place from the new item's data,
                            // so later layers keep their indices.
                            this.SetPoint(shapePonto, e.NewStartingIndex);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// The layer position is the sender's position in the collection when the event arrives,
        /// so it stays right after other layers are removed. A layer no longer in the collection is
        /// ignored.
        /// </summary>
        private void InformacaoShapePontoMutable_PropertyChanged(object? sender, PropertyChangedEventArgs args)
        {
            // A null collection or an unknown sender gives -1, and the event is then ignored.
            int index = ColecaoDeInformacaoShapePontoMutable?.IndexOf((InformacaoShapePonto)sender!) ?? -1;
            if (index >= 0)
            {
                InformacaoShapePontoMutable_PropertyChanged(sender!, args, index);
            }
        }

        /// <summary>
        /// Same idea as the property handler: the layer is the one whose Pontos raised the event.
        /// </summary>
        private void InformacaoShapePontoMutable_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
        {
            // The sender is the inner Pontos collection, not the item. Because sender is typed
            // object, == compares references. The outer collection is copied to a list on every
            // event to search it.
            int index = ColecaoDeInformacaoShapePontoMutable?.ToList().FindIndex(x => x.Pontos == sender) ?? -1;
            if (index >= 0)
            {
                InformacaoShapePontoMutableCollectionChanged(sender!, args, index);
            }
        }

        /// <summary>
        /// The index points into circles. Visivel and Legenda change only that layer. Coluna
        /// rebuilds the layer in its own place.
        /// </summary>
        private void InformacaoShapePontoMutable_PropertyChanged(object sender, PropertyChangedEventArgs e, int index)
        {
            var infoShape = sender as InformacaoShapePonto;

            switch (e.PropertyName)
            {
                case "Visivel":
                    // circles is indexed in step with the outer collection, so this relies on both
                    // having the same order and length.
                    this.circles[index].Visible = infoShape.Visivel;
                    break;

                case "Legenda":
                    this.circles[index].Legend = infoShape.Legenda;
                    break;

                case "Coluna":
                    this.SetPoint(infoShape, index);
                    break;
            }
        }

        private void InformacaoShapePontoMutableCollectionChanged(object sender, NotifyCollectionChangedEventArgs e, int index)
        {
            if (this.ColecaoDeInformacaoShapePontoMutable == null)
            {
                this.ClearPoints();
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // Add gathers the Ponto of each new ShapePonto and passes them together to
                        // the layer at index, not to a single point slot.
                        var newPoints = new Collection<Position2D>();

                        if (e.NewItems != null)
                        {
                            foreach (var item in e.NewItems.Cast<ShapePonto>())
                            {
                                newPoints.Add(item.Ponto);
                            }
                        }

                        this.ChangePoint(newPoints, index);

                        break;

                    // Remove and Reset rebuild the layer in its own place from the points it still
                    // holds.
                    case NotifyCollectionChangedAction.Remove:
                        // SetPoint rebuilds from the item's current Pontos, which already reflect
                        // the removal when the event fires.
                        SetPoint(ColecaoDeInformacaoShapePontoMutable[index], index);
                        break;

                    case NotifyCollectionChangedAction.Reset:
                        SetPoint(ColecaoDeInformacaoShapePontoMutable[index], index);
                        break;

                    case NotifyCollectionChangedAction.Replace:
                        if (e.NewItems != null)
                        {
                            for (int i = 0; i < e.NewItems.Count; i++)
                            {
                                var shapePonto = e.NewItems[i] as ShapePonto;

                                if (shapePonto != null)
                                {
                                    // The arguments are the layer index, the new position, and the
                                    // point's position inside the layer. Replacing two items that
                                    // start at 3 updates points 3 and 4 of that layer.
                                    this.ChangePoint(index, shapePonto.Ponto, e.NewStartingIndex + i);
                                }
                            }
                        }

                        break;
                }
            }
        }

        // Poligono
        public ObservableCollection<InformacaoShapePoligono> ColecaoDeInformacaoShapePoligonoMutable
        {
            // Returns the backing field that the polygon layer handlers index into.
            get => this.collectionInformacaoShapePoligono;
            set => SetAndRaise(ColecaoDeInformacaoShapePoligonoMutableProperty, ref this.collectionInformacaoShapePoligono, value);
        }

        /// <summary>
        /// Follows the same sequence as the point handler: move subscriptions from the old outer
        /// collection and its items to the new ones, then clear every polygon layer and add one per
        /// item in collection order.
        /// </summary>
        private static void ColecaoDeInformacaoShapePoligonoMutablePropertyChanged(Mapa3DComponent map3D, AvaloniaPropertyChangedEventArgs e)
        {
            var newColecaoShapePoligono = e.NewValue as ObservableCollection<InformacaoShapePoligono>;
            var oldColecaoShapePoligono = e.OldValue as ObservableCollection<InformacaoShapePoligono>;

            // Detach before attach, so reassigning the same collection keeps a single
            // subscription.
            if (oldColecaoShapePoligono != null)
                (oldColecaoShapePoligono as INotifyCollectionChanged).CollectionChanged -= map3D.ColecaoInformacaoShapePoligonoMutable_CollectionChanged;
            if (newColecaoShapePoligono != null)
                (newColecaoShapePoligono as INotifyCollectionChanged).CollectionChanged += map3D.ColecaoInformacaoShapePoligonoMutable_CollectionChanged;

            // Both the item's PropertyChanged and its inner Poligonos collection must be unhooked,
            // or retired items would keep updating layers.
            if (oldColecaoShapePoligono != null)
            {
                for (int i = 0; i < oldColecaoShapePoligono.Count; i++)
                {
                    var infoShape = oldColecaoShapePoligono[i];

                    (infoShape.Poligonos as INotifyCollectionChanged).CollectionChanged -= map3D.InformacaoShapePoligonoMutable_CollectionChanged;

                    infoShape.PropertyChanged -= map3D.InformacaoShapePoligonoMutable_PropertyChanged;
                }
            }

            if (newColecaoShapePoligono != null)
            {
                for (int i = 0; i < newColecaoShapePoligono.Count; i++)
                {
                    var infoShape = newColecaoShapePoligono[i];

                    (infoShape.Poligonos as INotifyCollectionChanged).CollectionChanged += map3D.InformacaoShapePoligonoMutable_CollectionChanged;

                    infoShape.PropertyChanged += map3D.InformacaoShapePoligonoMutable_PropertyChanged;
                }
            }

            // Both branches clear, so a null collection leaves no polygon layers.
            if (map3D.ColecaoDeInformacaoShapePoligonoMutable == null)
            {
                map3D.ClearPolygons();
            }
            else
            {
                map3D.ClearPolygons();

                foreach (var informacaoShapePoligono in map3D.ColecaoDeInformacaoShapePoligonoMutable)
                {
                    map3D.AddPolygon(informacaoShapePoligono);
                }
            }
        }

        /// <summary>
        /// Keeps polygon layers in step with the outer collection, and Move is not handled. Removed
        /// and replaced items are unwired.
        /// </summary>
        private void ColecaoInformacaoShapePoligonoMutable_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Items that leave through Remove or Replace stop being observed before their layers
            // change.
            foreach (var shapePoligono in e.OldItems?.Cast<InformacaoShapePoligono>() ?? [])
            {
                (shapePoligono.Poligonos as INotifyCollectionChanged).CollectionChanged -= InformacaoShapePoligonoMutable_CollectionChanged;

                shapePoligono.PropertyChanged -= InformacaoShapePoligonoMutable_PropertyChanged;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (var shapePoligono in e.NewItems.Cast<InformacaoShapePoligono>())
                        {
                            (shapePoligono.Poligonos as INotifyCollectionChanged).CollectionChanged -= this.InformacaoShapePoligonoMutable_CollectionChanged;

                            shapePoligono.PropertyChanged -= InformacaoShapePoligonoMutable_PropertyChanged;

                            (shapePoligono.Poligonos as INotifyCollectionChanged).CollectionChanged += InformacaoShapePoligonoMutable_CollectionChanged;

                            shapePoligono.PropertyChanged += InformacaoShapePoligonoMutable_PropertyChanged;

                            this.AddPolygon(shapePoligono);
                        }
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    // The layer is identified by the removed item's former position in the
                    // collection.
                    this.RemovePolygonLayer(e.OldStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    this.ClearPolygons();
                    break;

                case NotifyCollectionChangedAction.Replace:
                    if (e.NewItems != null)
                    {
                        foreach (var shapePoligono in e.NewItems.Cast<InformacaoShapePoligono>())
                        {
                            (shapePoligono.Poligonos as INotifyCollectionChanged).CollectionChanged -= this.InformacaoShapePoligonoMutable_CollectionChanged;

                            shapePoligono.PropertyChanged -= InformacaoShapePoligonoMutable_PropertyChanged;

                            (shapePoligono.Poligonos as INotifyCollectionChanged).CollectionChanged += InformacaoShapePoligonoMutable_CollectionChanged;

                            shapePoligono.PropertyChanged += InformacaoShapePoligonoMutable_PropertyChanged;

                            // The layer at the replaced position is rebuilt from the new item, so
                            // the other indices stay put.
                            this.SetPolygon(shapePoligono, e.NewStartingIndex);
                        }
                    }

                    break;
            }
        }

        private void InformacaoShapePoligonoMutable_PropertyChanged(object? sender, PropertyChangedEventArgs args)
        {
            // The index is resolved at event time. A null collection or a sender not in the
            // collection gives -1, and the event is dropped.
            int index = ColecaoDeInformacaoShapePoligonoMutable?.IndexOf((InformacaoShapePoligono)sender!) ?? -1;
            if (index >= 0)
            {
                InformacaoShapePoligonoMutable_PropertyChanged(sender!, args, index);
            }
        }

        private void InformacaoShapePoligonoMutable_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
        {
            // The match is by reference on the inner Poligonos collection that raised the event.
            // The outer collection is copied to a list each time.
            int index = ColecaoDeInformacaoShapePoligonoMutable?.ToList().FindIndex(x => x.Poligonos == sender) ?? -1;
            if (index >= 0)
            {
                InformacaoShapePoligonoMutableCollectionChanged(sender!, args, index);
            }
        }

        /// <summary>
        /// The index points into polygons. Coluna rebuilds the layer in its own place.
        /// </summary>
        private void InformacaoShapePoligonoMutable_PropertyChanged(object sender, PropertyChangedEventArgs e, int index)
        {
            var infoShape = sender as InformacaoShapePoligono;

            switch (e.PropertyName)
            {
                case "Visivel":
                    // polygons shares its order with the outer collection, and the index came from
                    // that collection.
                    this.polygons[index].Visible = infoShape.Visivel;
                    break;

                case "Legenda":
                    this.polygons[index].Legend = infoShape.Legenda;
                    break;

                case "Coluna":
                    this.SetPolygon(infoShape, index);
                    break;
            }
        }

        /// <summary>
        /// Translates changes inside one item's Poligonos into edits of the polygon layer at index.
        /// A null outer collection clears every polygon layer instead.
        /// </summary>
        private void InformacaoShapePoligonoMutableCollectionChanged(object sender, NotifyCollectionChangedEventArgs e, int index)
        {
            if (this.ColecaoDeInformacaoShapePoligonoMutable == null)
            {
                this.ClearPolygons();
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // New ShapePoligono items contribute their Poligono. All of them are added
                        // to this layer in one call.
                        var newPolygons = new Collection<GeoPolygon2D>();

                        if (e.NewItems != null)
                        {
                            foreach (var item in e.NewItems.Cast<ShapePoligono>())
                            {
                                newPolygons.Add(item.Poligono);
                            }
                        }

                        this.ChangePolygon(newPolygons, index);

                        break;

                    case NotifyCollectionChangedAction.Remove:
                        // The layer is rebuilt from the item's current Poligonos, which no longer
                        // hold the removed entries.
                        this.SetPolygon(ColecaoDeInformacaoShapePoligonoMutable[index], index);
                        break;

                    // Reset empties this layer in its own place.
                    case NotifyCollectionChangedAction.Reset:
                        this.ClearPolygonLayer(index);
                        break;

                    case NotifyCollectionChangedAction.Replace:
                        if (e.NewItems != null)
                        {
                            for (int i = 0; i < e.NewItems.Count; i++)
                            {
                                var shapePoligono = e.NewItems[i] as ShapePoligono;

                                if (shapePoligono != null)
                                {
                                    // Arguments are layer, new polygon, then the polygon's slot
                                    // inside the layer. A two-item replace starting at 1 updates
                                    // slots 1 and 2.
                                    this.ChangePolygon(index, shapePoligono.Poligono, e.NewStartingIndex + i);
                                }
                            }
                        }

                        break;
                }
            }
        }
    }
}
