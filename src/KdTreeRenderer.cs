/*
 * Keeps one map layer of circles, quads or polygons, fixed by layerType at construction, as a flat
 * float array of vertices. Each shape is also indexed in a 2D kd-tree by one anchor point plus the
 * offset where its floats start. The Add methods append floats and record the anchor. All of them
 * except AddPolyline also push the shape to a preview list that Draw renders one shape at a time
 * through PrimitiveRenderer. On each Draw, the GetVertices method for the layer asks the tree for
 * up to maxFind shapes nearest the camera position, copies their floats into a back buffer, swaps
 * it to the front and clears the preview list. That result is reused until the position moves at
 * least 0.3 × updateDistance away. Legend ranges become per-range shader uniforms.
 */
using System.Numerics;
using Solribex.Apresentacao.Engine3D.Geometry;
using Solribex.Apresentacao.Engine3D.Renderer;
using Solribex.Mathematics.Infraestrutura.KDTree.Constrained.SinglePrecision;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geometry.SinglePrecision;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia
{
    /// <summary>
    /// The constructor creates only the tree, vertex array and preview list for layerType. The
    /// members for the other layer types stay null for the object's lifetime.
    /// </summary>
    internal sealed class KdTreeLayer : IDisposable
    {
        /// <summary>
        /// Expected number of shapes. It sizes the initial vertices array and each growth step.
        /// </summary>
        private uint geometryCount;
        /// <summary>
        /// At most one of these three trees is non-null, chosen by layerType in the constructor and
        /// replaced by Clear.
        /// </summary>
        private TreeNode2D<KdTreePointElement> kdTreePoint;
        private TreeNode2D<KdTreeQuadElement> kdTreeQuad;
        private TreeNode2D<KdTreePolygonElement> kdTreePolygon;
        /// <summary>
        /// Preview list for the Circle layer. It is filled by AddPoint and emptied by the first
        /// buffer swap in GetVerticesCircles.
        /// </summary>
        private GeometryLayerMutable<Circle3D> circles;
        /// <summary>
        /// Preview list shared by the Quad and Polygon layers. It is emptied by the buffer swap in
        /// GetVerticesQuads or GetVerticesPolygons.
        /// </summary>
        private GeometryLayerMutable<Polygon3D> polygons;
        private LayerType layerType;
        /// <summary>
        /// All added shapes, back to back. Each tree element stores the float offset where its
        /// shape begins, so the array can grow but existing floats never move.
        /// </summary>
        private float[] vertices;

        /// <summary>
        /// Front buffer returned for drawing. Only its first usedBuffer floats are valid, since a
        /// buffer is reallocated only when too small and can be longer than its contents.
        /// </summary>
        private float[] drawVertices;
        private float[] drawVerticesBackBuffer;
        /// <summary>
        /// Number of floats filled in vertices, which is also the offset where the next shape is
        /// written.
        /// </summary>
        private uint vertexPosition;

        /// <summary>
        /// Upper limit on shapes returned by one nearest-neighbour search.
        /// </summary>
        private int maxFind = 500;
        /// <summary>
        /// A cached search is reused while the camera stays within 0.3 of this distance from the
        /// last searched position.
        /// </summary>
        private float updateDistance = 100;

        /// <summary>
        /// backbufferFillStart is set while a search fills the back buffer, and backbufferComplete
        /// while a filled back buffer waits for SwapBuffers. A new fill starts only when both are
        /// false.
        /// </summary>
        private AtomicBool backbufferFillStart = new AtomicBool(false);
        private AtomicBool backbufferComplete = new AtomicBool(false);
        /// <summary>
        /// Float counts valid in the back and front buffers. SwapBuffers exchanges them together
        /// with the arrays.
        /// </summary>
        private AtomicInt usedBackbuffer = new AtomicInt(0);
        private AtomicInt usedBuffer = new AtomicInt(0);

        /// <summary>
        /// Camera position of the last search, compared against the current position to decide
        /// whether to search again.
        /// </summary>
        private AtomicVector2 lastSearchedPosition = new AtomicVector2();

        /// <summary>
        /// Snapshot of the legend ranges. Entry i is uploaded to shader uniform slot i by the Draw
        /// methods.
        /// </summary>
        private ColorRange[] ranges;

        private LegendWithPaint legend;


        public bool Visible { get; set; }
        public LegendWithPaint Legend
        {
            get
            {
                return legend;
            }
            // Re-reads the ranges and forwards the legend to whichever preview list exists, so
            // both drawing paths pick up the new colours on the next draw.
            set
            {
                legend = value;
                ranges = Enumerable.ToArray(legend.GetRanges());

                if (polygons != null)
                    polygons.Legend = value;
                if (circles != null)
                    circles.Legend = value;

            }
        }

        /// <summary>
        /// Initial capacity fits geometryCount shapes: 30 floats per circle (6 vertices of x, y, u,
        /// v, sensor) or 18 per quad (6 vertices of 3 floats). For example, geometryCount 1000
        /// gives 30000 or 18000 floats.
        /// </summary>
        public KdTreeLayer(LayerType layerType, uint geometryCount, float updateDistance, int maxFind, LegendWithPaint legend)
        {
            this.layerType = layerType;
            this.geometryCount = geometryCount;
            this.updateDistance = updateDistance;
            this.legend = legend;
            ranges = Enumerable.ToArray(legend.GetRanges());

            Visible = true;
            this.maxFind = maxFind;
            switch (layerType)
            {
                case LayerType.Circle:
                    vertices = new float[30 * geometryCount];
                    kdTreePoint = new(32);
                    circles = new(legend);
                    break;
                case LayerType.Quad:
                    vertices = new float[18 * geometryCount];
                    kdTreeQuad = new(32);
                    polygons = new(legend);
                    break;
                case LayerType.Polygon:
                    vertices = new float[18 * geometryCount];
                    kdTreePolygon = new(32);
                    polygons = new(legend);
                    break;
            }
        }

        /// <summary>
        /// Chooses which tree, vertex layout, preview list and draw path the layer uses.
        /// </summary>
        internal enum LayerType
        {
            Circle, Quad, Polygon
        }

        /// <summary>
        /// Stores a circle as an axis-aligned square of two triangles centred on position, with
        /// side length radius. Each vertex carries x, y, texture coordinates in 0..1 and the sensor
        /// value. For example, position (10, 20) and radius 4 give corners from (8, 18) to (12,
        /// 22).
        /// </summary>
        public void AddPoint(Vector2 position, float radius, float sensor)
        {
            // The tree key is the centre, and the offset is taken before the append, so it points
            // at this circle's first float.
            KdTreePointElement element = new(new Point2D(position.X, position.Y), vertexPosition);
            kdTreePoint.AddPoint(element);

            float[] point = [
                -0.5f * radius + position.X, -0.5f * radius + position.Y, 0, 0, sensor,
                0.5f * radius + position.X, -0.5f * radius + position.Y, 1, 0, sensor,
                0.5f * radius + position.X, 0.5f * radius + position.Y, 1, 1, sensor,
                0.5f * radius + position.X, 0.5f * radius + position.Y, 1, 1, sensor,
                -0.5f * radius + position.X, 0.5f * radius + position.Y, 0, 1, sensor,
                -0.5f * radius + position.X, -0.5f * radius + position.Y, 0, 0, sensor
            ];

            // Each growth step adds 36 × geometryCount floats, so with geometryCount of at least 1
            // a single step always fits the 30 floats below. Old contents are copied, keeping
            // stored offsets valid.
            if (vertexPosition + point.Length > vertices.Length)
            {
                uint size = (uint)vertices.Length + 36 * geometryCount;
                float[] tmp = new float[size];
                Array.Copy(vertices, tmp, vertices.Length);
                vertices = tmp;
            }

            Array.Copy(point, 0, vertices, vertexPosition, point.Length);
            vertexPosition += (uint)point.Length;

            // The preview circle's size comes from the legend paint for this sensor value, scaled
            // by 0.3, rather than from radius.
            Paint paint = Legend.GetPaint(sensor);
            Circle3D circle3D = new Circle3D(position, paint.Size * 0.3f, sensor);

            circles.Geometrys.Add(circle3D);
        }

        /// <summary>
        /// Accepts only shapes with vertex data, ColorType 0 and exactly 6 vertices of 3 floats.
        /// Anything else returns without error or effect. The tree key is the first vertex's x and
        /// y.
        /// </summary>
        public void AddQuad(Polygon3D polygon)
        {
            if (polygon.Vertices == null)
                return;

            if (polygon.ColorType != 0)
                return;

            // Integer division, so 18 floats give 6 vertices.
            int vertexCount = polygon.Vertices.Length / 3;

            if (vertexCount != 6)
                return;

            KdTreeQuadElement element = new KdTreeQuadElement(new Point2D(polygon.Vertices[0], polygon.Vertices[1]), vertexPosition);
            kdTreeQuad.AddPoint(element);

            if (vertexPosition + polygon.Vertices.Length > vertices.Length)
            {
                // A quad is 18 floats, so one growth step of 18 times geometryCount floats holds it.
                uint size = (uint)vertices.Length + 18 * geometryCount;
                float[] tmp = new float[size];
                Array.Copy(vertices, tmp, vertices.Length);
                vertices = tmp;
            }

            Array.Copy(polygon.Vertices, 0, vertices, vertexPosition, polygon.Vertices.Length);
            vertexPosition += (uint)polygon.Vertices.Length;

            this.polygons.Geometrys.Add(polygon);
        }

        /// <summary>
        /// Takes polygons of any vertex count. The element records that count so a later search
        /// copies count × 3 floats, e.g. 12 floats give count 4. A non-null but empty Vertices
        /// array throws when the first vertex is read for the key.
        /// </summary>
        public void AddPolygon(Polygon3D polygon)
        {
            if (polygon.Vertices == null)
                return;

            if (polygon.ColorType != 0)
                return;

            // Floats are read as 3 per vertex, matching the copy size in GetVerticesPolygons.
            uint count = (uint)polygon.Vertices.Length / 3;

            KdTreePolygonElement element = new KdTreePolygonElement(new Point2D(polygon.Vertices[0], polygon.Vertices[1]), vertexPosition, count);
            kdTreePolygon.AddPoint(element);

            if (vertexPosition + polygon.Vertices.Length > vertices.Length)
            {
                // Grows by one step of 18 times geometryCount floats, or by the whole polygon when
                // that is longer, so the copy below always fits.
                uint size = (uint)vertices.Length + Math.Max(18 * geometryCount, (uint)polygon.Vertices.Length);
                float[] tmp = new float[size];
                Array.Copy(vertices, tmp, vertices.Length);
                vertices = tmp;
            }

            Array.Copy(polygon.Vertices, 0, vertices, vertexPosition, polygon.Vertices.Length);
            vertexPosition += (uint)polygon.Vertices.Length;

            this.polygons.Geometrys.Add(polygon);
        }

        /// <summary>
        /// Uses the same checks, polygon tree and vertex array as AddPolygon. It does not add to
        /// the preview list, so a polyline is drawn only once a kd-tree search returns it.
        /// </summary>
        public void AddPolyline(Polyline3D polygon)
        {
            if (polygon.Vertices == null)
                return;

            if (polygon.ColorType != 0)
                return;

            uint count = (uint)polygon.Vertices.Length / 3;

            KdTreePolygonElement element = new KdTreePolygonElement(new Point2D(polygon.Vertices[0], polygon.Vertices[1]), vertexPosition, count);
            kdTreePolygon.AddPoint(element);

            if (vertexPosition + polygon.Vertices.Length > vertices.Length)
            {
                uint size = (uint)vertices.Length + Math.Max(18 * geometryCount, (uint)polygon.Vertices.Length);
                float[] tmp = new float[size];
                Array.Copy(vertices, tmp, vertices.Length);
                vertices = tmp;
            }

            Array.Copy(polygon.Vertices, 0, vertices, vertexPosition, polygon.Vertices.Length);
            vertexPosition += (uint)polygon.Vertices.Length;
        }

        /// <summary>
        /// Returns the front buffer, with the count of valid floats in used. If the position is
        /// within 0.3 × updateDistance of the last search, the cached buffer comes back unchanged;
        /// with updateDistance 100, moves under 30 units reuse it. Otherwise the back buffer is
        /// refilled from the nearest circles, swapped to the front, and the circle preview list is
        /// cleared.
        /// </summary>
        public float[] GetVerticesCircles(Vector2 position, out uint used)
        {
            // The distance test applies only after a search has stored a position. Clear and
            // SetMaxFind reset the position so the next call searches again.
            if (!lastSearchedPosition.IsNaN())
                if ((position - lastSearchedPosition.Get()).Length() < updateDistance * .3f)
                {
                    used = (uint)usedBuffer.Get();
                    return drawVertices;
                }

            // Searches only when no fill is running and no finished buffer awaits a swap.
            if (!backbufferFillStart.Get() && !backbufferComplete.Get())
            {
                backbufferFillStart.Set(true);

                var bufferPoints = kdTreePoint.NearestNeighbours(new(position.X, position.Y), maxFind);
                // 30 floats per circle, so 500 neighbours need 15000 floats.
                int resultSize = (int)(bufferPoints.Count() * (6 * 5));

                // The back buffer is reused when already large enough, so it only ever grows.
                if (drawVerticesBackBuffer == null)
                {
                    drawVerticesBackBuffer = new float[resultSize];

                }
                else if (resultSize > drawVerticesBackBuffer.Length)
                {
                    drawVerticesBackBuffer = new float[resultSize];
                }

                int start = 0;
                foreach (var index in bufferPoints)
                {
                    // Copies each circle's 30 floats from its stored offset, in the order the tree
                    // returns them.
                    Array.Copy(vertices, index.Value.FirstIndex, drawVerticesBackBuffer, start, 30);
                    start += 30;
                }

                // Records the floats written, e.g. 3 circles give 90.
                usedBackbuffer.Set(start);
                lastSearchedPosition.Set(position);

                backbufferFillStart.Set(false);
                backbufferComplete.Set(true);
            }

            // The filled buffer becomes the front right away. Clearing the preview list leaves
            // only the buffered circles and any added later.
            if (backbufferComplete.Get())
            {
                SwapBuffers();
                circles.Geometrys.Clear();
            }

            // drawVertices stays null until the first swap, so the caller gets an empty array with
            // used 0.
            if (drawVertices == null)
            {
                used = 0;
                return Array.Empty<float>();
            }

            used = (uint)usedBuffer.Get();
            return drawVertices;
        }

        /// <summary>
        /// Works like GetVerticesCircles with 18 floats per quad, and clears the shared polygon
        /// preview list on swap.
        /// </summary>
        public float[] GetVerticesQuads(Vector2 position, out uint used)
        {
            if (!lastSearchedPosition.IsNaN())
                if ((position - lastSearchedPosition.Get()).Length() < updateDistance * .3f)
                {
                    used = (uint)usedBuffer.Get();
                    return drawVertices;
                }

            if (!backbufferFillStart.Get() && !backbufferComplete.Get())
            {
                backbufferFillStart.Set(true);

                var bufferPoints = kdTreeQuad.NearestNeighbours(new(position.X, position.Y), maxFind);
                // 18 floats per quad, so 500 neighbours need 9000 floats.
                int resultSize = (int)(bufferPoints.Count() * (6 * 3));

                if (drawVerticesBackBuffer == null)
                {
                    drawVerticesBackBuffer = new float[resultSize];
                }
                else if (resultSize > drawVerticesBackBuffer.Length)
                {
                    drawVerticesBackBuffer = new float[resultSize];
                }

                int start = 0;
                foreach (var index in bufferPoints)
                {
                    Array.Copy(vertices, index.Value.FirstIndex, drawVerticesBackBuffer, start, 18);
                    start += 18;
                }

                usedBackbuffer.Set(start);
                lastSearchedPosition.Set(position);

                backbufferFillStart.Set(false);
                backbufferComplete.Set(true);
            }

            if (backbufferComplete.Get())
            {
                SwapBuffers();
                polygons.Geometrys.Clear();
            }

            if (drawVertices == null)
            {
                used = 0;
                return Array.Empty<float>();
            }

            used = (uint)usedBuffer.Get();
            return drawVertices;
        }

        /// <summary>
        /// Works like GetVerticesCircles, but each polygon brings its own length. Elements added by
        /// both AddPolygon and AddPolyline are returned, and the polygon preview list is cleared on
        /// swap.
        /// </summary>
        public float[] GetVerticesPolygons(Vector2 position, out uint used)
        {
            if (!lastSearchedPosition.IsNaN())
                if ((position - lastSearchedPosition.Get()).Length() < updateDistance * .3f)
                {
                    used = (uint)usedBuffer.Get();
                    return drawVertices;
                }

            if (!backbufferFillStart.Get() && !backbufferComplete.Get())
            {
                backbufferFillStart.Set(true);

                var bufferPoints = kdTreePolygon.NearestNeighbours(new(position.X, position.Y), maxFind);
                // Total size is the sum of each element's floats. For example, elements with 3 and
                // 6 vertices need 9 + 18 = 27 floats.
                int resultSize = bufferPoints.Sum(e => (int)e.Value.VertexCount * 3);

                if (drawVerticesBackBuffer == null)
                {
                    drawVerticesBackBuffer = new float[resultSize];
                }
                else if (resultSize > drawVerticesBackBuffer.Length)
                {
                    drawVerticesBackBuffer = new float[resultSize];
                }

                int start = 0;
                foreach (var index in bufferPoints)
                {
                    int count = (int)index.Value.VertexCount * 3;
                    // FirstVertex is the float offset recorded at insertion, so it indexes
                    // vertices directly.
                    Array.Copy(vertices, index.Value.FirstVertex, drawVerticesBackBuffer, start, count);
                    start += count;
                }

                usedBackbuffer.Set(start);
                lastSearchedPosition.Set(position);

                backbufferFillStart.Set(false);
                backbufferComplete.Set(true);
            }

            if (backbufferComplete.Get())
            {
                SwapBuffers();
                polygons.Geometrys.Clear();
            }

            if (drawVertices == null)
            {
                used = 0;
                return Array.Empty<float>();
            }

            used = (uint)usedBuffer.Get();
            return drawVertices;
        }

        /// <summary>
        /// Fetches the nearby circle buffer, binds the circle legend shader with the camera's
        /// projection-view and an identity model transform, and uploads every legend range plus
        /// their count. It then submits the valid floats in one batch Begin and End.
        /// </summary>
        public unsafe void DrawCircles(Camera camera, Solribex.Apresentacao.Engine3D.Transform cameraTransform, Vector2 position)
        {
            var vertices = GetVerticesCircles(position, out var used);

            var shader = PrimitiveRenderer.GetCircleLinearLegendShader();
            var batch = PrimitiveRenderer.GetCircleBatchWithLegend();

            shader.Bind();
            shader.SetMatrix4f("uv_projectionView", camera.GetProjectionViewMatrix(cameraTransform));
            shader.SetMatrix4f("uv_transform", Matrix4x4.Identity);

            for (int i = 0; i < ranges.Length; i++)
            {
                // Colour bytes become 0..1 floats, e.g. 255 gives 1.0 and 51 gives 0.2.
                Vector4 color = new(ranges[i].Color.Red / 255.0f, ranges[i].Color.Green / 255.0f, ranges[i].Color.Blue / 255.0f, ranges[i].Color.Alpha / 255.0f);

                shader.SetVector4f(ShaderString.GetColor(i), color);
                shader.SetFloat(ShaderString.GetMin(i), ranges[i].StartRange);
                shader.SetFloat(ShaderString.GetMax(i), ranges[i].EndRange);
            }

            // Tells the shader how many of the uploaded range slots are filled.
            shader.SetInteger("count", ranges.Length);

            batch.Begin();

            // fixed pins the array so the pointer stays valid during AddVertices. For an empty
            // array the pointer is null, and used is then 0.
            fixed (float* ptr = vertices)
            {
                // used counts floats, and the factor 4 matches the byte size of a float.
                batch.AddVertices(ptr, used * 4);
            }

            batch.End();
        }

        /// <summary>
        /// Same steps as DrawCircles, using the triangle legend shader and batch for the 18-float
        /// quads.
        /// </summary>
        public unsafe void DrawQuads(Camera camera, Solribex.Apresentacao.Engine3D.Transform cameraTransform, Vector2 position)
        {
            var vertices = GetVerticesQuads(position, out var used);

            var shader = PrimitiveRenderer.GetTriangleLinearLegendShader();
            var batch = PrimitiveRenderer.GetTriangleBatchWithLegend();

            shader.Bind();
            shader.SetMatrix4f("uv_projectionView", camera.GetProjectionViewMatrix(cameraTransform));
            shader.SetMatrix4f("uv_transform", Matrix4x4.Identity);

            for (int i = 0; i < ranges.Length; i++)
            {
                Vector4 color = new(ranges[i].Color.Red / 255.0f, ranges[i].Color.Green / 255.0f, ranges[i].Color.Blue / 255.0f, ranges[i].Color.Alpha / 255.0f);

                shader.SetVector4f(ShaderString.GetColor(i), color);
                shader.SetFloat(ShaderString.GetMin(i), ranges[i].StartRange);
                shader.SetFloat(ShaderString.GetMax(i), ranges[i].EndRange);
            }

            shader.SetInteger("count", ranges.Length);

            batch.Begin();

            fixed (float* ptr = vertices)
            {
                batch.AddVertices(ptr, used * 4);
            }

            batch.End();
        }

        /// <summary>
        /// Same steps as DrawQuads, drawing the variable-length polygon floats collected by
        /// GetVerticesPolygons.
        /// </summary>
        public unsafe void DrawPolygons(Camera camera, Solribex.Apresentacao.Engine3D.Transform cameraTransform, Vector2 position)
        {
            var vertices = GetVerticesPolygons(position, out var used);

            var shader = PrimitiveRenderer.GetTriangleLinearLegendShader();
            var batch = PrimitiveRenderer.GetTriangleBatchWithLegend();

            shader.Bind();
            shader.SetMatrix4f("uv_projectionView", camera.GetProjectionViewMatrix(cameraTransform));
            shader.SetMatrix4f("uv_transform", Matrix4x4.Identity);

            for (int i = 0; i < ranges.Length; i++)
            {
                Vector4 color = new(ranges[i].Color.Red / 255.0f, ranges[i].Color.Green / 255.0f, ranges[i].Color.Blue / 255.0f, ranges[i].Color.Alpha / 255.0f);

                shader.SetVector4f(ShaderString.GetColor(i), color);
                shader.SetFloat(ShaderString.GetMin(i), ranges[i].StartRange);
                shader.SetFloat(ShaderString.GetMax(i), ranges[i].EndRange);
            }

            shader.SetInteger("count", ranges.Length);

            batch.Begin();

            fixed (float* ptr = vertices)
            {
                batch.AddVertices(ptr, used * 4);
            }

            batch.End();
        }

        /// <summary>
        /// Does nothing while Visible is false. Each branch first draws the preview list shape by
        /// shape, then the kd-tree buffer for position. Since the buffer swap inside the second
        /// step empties the preview list, later frames draw preview shapes only for those added
        /// after that swap.
        /// </summary>
        public void Draw(Camera camera, Solribex.Apresentacao.Engine3D.Transform cameraTransform, Vector2 position)
        {
            if (!Visible)
                return;

            switch (layerType)
            {
                case LayerType.Circle:
                    PrimitiveRenderer.Begin(camera, cameraTransform);
                    // The legend is sent before the per-shape loop so the preview shapes are
                    // coloured with the current ranges.
                    circles.SendLegend(PrimitiveRenderer.GetTriangleLinearLegendShader());
                    for (int i = 0; i < circles.Geometrys.Count; i++)
                    {
                        PrimitiveRenderer.DrawCircle(circles.Geometrys[i]);
                    }
                    PrimitiveRenderer.End();

                    DrawCircles(camera, cameraTransform, position);
                    break;
                case LayerType.Quad:
                    PrimitiveRenderer.Begin(camera, cameraTransform);
                    polygons.SendLegend(PrimitiveRenderer.GetTriangleLinearLegendShader());
                    for (int i = 0; i < polygons.Geometrys.Count; i++)
                    {
                        PrimitiveRenderer.DrawPolygon(polygons.Geometrys[i]);
                    }
                    PrimitiveRenderer.End();

                    DrawQuads(camera, cameraTransform, position);
                    break;
                case LayerType.Polygon:
                    PrimitiveRenderer.Begin(camera, cameraTransform);
                    polygons.SendLegend(PrimitiveRenderer.GetTriangleLinearLegendShader());
                    for (int i = 0; i < polygons.Geometrys.Count; i++)
                    {
                        PrimitiveRenderer.DrawPolygon(polygons.Geometrys[i]);
                    }
                    PrimitiveRenderer.End();

                    DrawPolygons(camera, cameraTransform, position);
                    break;
            }
        }

        /// <summary>
        /// Clear resets storage, the tree and lastSearchedPosition, so the next draw searches the
        /// emptied tree again. The draw buffers and the preview lists are kept until then.
        /// </summary>
        public void Clear()
        {
            switch (layerType)
            {
                case LayerType.Circle:
                    vertices = new float[30 * geometryCount];
                    kdTreePoint = new(24);
                    break;
                case LayerType.Quad:
                    vertices = new float[18 * geometryCount];
                    kdTreeQuad = new(24);
                    break;
                case LayerType.Polygon:
                    vertices = new float[18 * geometryCount];
                    kdTreePolygon = new(24);
                    break;
            }

            // Offsets stored in the old tree are dropped with it, so writing again from offset 0
            // keeps new elements consistent with the new array.
            vertexPosition = 0;
            lastSearchedPosition.Reset();
        }

        /// <summary>
        /// Paint size of the legend entry for sensor value 0.
        /// </summary>
        public float GetPaintSize()
        {
            return Legend.GetPaint(0).Size;
        }

        /// <summary>
        /// Resetting the stored position makes the next GetVertices call search again with the new
        /// limit, even if the camera has not moved.
        /// </summary>
        public void SetMaxFind(int maxFind)
        {
            this.maxFind = maxFind;
            this.lastSearchedPosition.Reset();
        }

        /// <summary>
        /// Takes effect at the next distance comparison. The cached buffer is kept.
        /// </summary>
        public void SetUpdateDistance(float updateDistance)
        {
            this.updateDistance = updateDistance;
        }

        /// <summary>
        /// The null-conditional calls are needed because only the tree for layerType exists. Arrays
        /// are left to the garbage collector.
        /// </summary>
        public void Dispose()
        {
            kdTreePoint?.Dispose();
            kdTreeQuad?.Dispose();
            kdTreePolygon?.Dispose();
            vertexPosition = 0;
        }

        /// <summary>
        /// Exchanges the arrays and their float counts, so the old front array becomes the next
        /// back buffer and is reused if it is large enough. Clearing backbufferComplete lets the
        /// next search start.
        /// </summary>
        private void SwapBuffers()
        {
            var tmp = drawVertices;
            drawVertices = drawVerticesBackBuffer;
            drawVerticesBackBuffer = tmp;
            int swap = usedBackbuffer.Get();
            usedBackbuffer.Set(usedBuffer.Get());
            usedBuffer.Set(swap);
            backbufferComplete.Set(false);
        }
    }

    /// <summary>
    /// Tree entry for a circle: the centre as key, and FirstIndex as the float offset of its 30
    /// floats in vertices.
    /// </summary>
    internal sealed class KdTreePointElement : Point2DIndexable
    {
        private uint firstIndex;
        private Point2D position;

        public uint FirstIndex
        {
            get
            {
                return firstIndex;
            }
        }

        public KdTreePointElement(Point2D position, uint firstIndex) : base(position)
        {
            this.position = position;
            this.firstIndex = firstIndex;
        }
    }

    /// <summary>
    /// Tree entry for a quad: the first vertex as key, and FirstIndex as the float offset of its 18
    /// floats in vertices.
    /// </summary>
    internal sealed class KdTreeQuadElement : Point2DIndexable
    {
        private uint firstIndex;
        private Point2D pointIndex;

        public uint FirstIndex
        {
            get
            {
                return firstIndex;
            }
        }

        public KdTreeQuadElement(Point2D pointIndex, uint firstIndex) : base(pointIndex)
        {
            this.pointIndex = pointIndex;
            this.firstIndex = firstIndex;
        }
    }

    /// <summary>
    /// Tree entry for a polygon or polyline. FirstVertex holds the float offset into vertices,
    /// since vertexPosition counts floats, and VertexCount counts vertices of 3 floats each.
    /// </summary>
    internal sealed class KdTreePolygonElement : Point2DIndexable
    {
        private uint firstVertex;
        private uint vertexCount;
        private Point2D pointIndex;

        public uint FirstVertex
        {
            get
            {
                return firstVertex;
            }
        }

        public uint VertexCount
        {
            get
            {
                return vertexCount;
            }
        }

        public KdTreePolygonElement(Point2D pointIndex, uint firstVertex, uint vertexCount) : base(pointIndex)
        {
            this.pointIndex = pointIndex;
            this.firstVertex = firstVertex;
            this.vertexCount = vertexCount;
        }
    }
}
