/*
 * Static helpers for drawing sensor data. Init builds a rectangle batch shader and a circle batch
 * shader from asset text files, and Deinit disposes them; the getters return null until Init has
 * run. DrawCircle writes a flat two-triangle quad into a batch requested from an
 * ImmutableGPUVector. Each vertex carries a position, a 0–1 corner pair and the sensor value. A
 * static configuration holds a depth-test flag, which MakeState applies to GL and SaveState reads
 * back from it.
 */
using Silk.NET.OpenGLES;
using Solribex.Apresentacao.Engine3D.Renderer;
using Solribex.Apresentacao.Engine3D;
using System.Numerics;

namespace Solribex.Maquina.Cadastro.Mapas3D.Avalonia
{
    internal sealed class SensorRenderer
    {
        /// <summary>
        /// Shared by every caller; SetConfiguration replaces it as a whole.
        /// </summary>
        static SentorRendererConfiguration configuration = new SentorRendererConfiguration();
        private static Shader lineBatchShader;
        private static Shader circleBatchShader;

        public static void SetConfiguration(SentorRendererConfiguration configuration)
        {
            SensorRenderer.configuration = configuration;
        }

        public static void Init()
        {
            lineBatchShader = new Shader(ResourceLoader.LoadText("Assets/SensorRectBatch.vs"), ResourceLoader.LoadText("Assets/SensorRectBatch.fs"));
            circleBatchShader = new Shader(ResourceLoader.LoadText("Assets/SensorCircleBatch.vs"), ResourceLoader.LoadText("Assets/SensorCircleBatch.fs"));
        }

        public static void Deinit()
        {
            lineBatchShader?.Dispose();
            circleBatchShader?.Dispose();
        }

        public static Shader GetLineShader()
        {
            return lineBatchShader;
        }

        public static Shader GetCircleShader()
        {
            return circleBatchShader;
        }

        public unsafe static void DrawTriangles(ImmutableGPUVector gpuVector, float[] points)
        {
            // The size is the float count times 4, the byte size of a float; DrawCircle's 36
            // floats request 144.
            Batch batch = gpuVector.Request((uint)points.Length * 4, 0);

            // Pinning keeps the garbage collector from moving the array while its address is
            // passed to AddVertices.
            fixed (void* ptr = points)
                batch.AddVertices(ptr, (uint)(points.Length * 4));
        }

        public static void DrawCircle(ImmutableGPUVector gpuVector, Vector3 position, float radius, float sensor)
        {
            // Six vertices of six floats each: x, y, z, a corner pair in 0..1, and the sensor
            // value. The quad lies flat at position.Y, centred on the position, with side length
            // equal to radius. For example, radius 2 at the origin spans -1 to 1 on X and Z.
            float[] points =
            {
                -0.5f * radius + position.X, 0f * radius + position.Y, -0.5f * radius + position.Z, 0, 0, sensor,
                  0.5f * radius + position.X, 0f * radius + position.Y, -0.5f * radius + position.Z, 1, 0, sensor,
                  0.5f * radius + position.X, 0f * radius + position.Y,  0.5f * radius + position.Z, 1, 1, sensor,
                  0.5f * radius + position.X, 0f * radius + position.Y,  0.5f * radius + position.Z, 1, 1, sensor,
                -0.5f * radius + position.X, 0f * radius + position.Y,  0.5f * radius + position.Z, 0, 1, sensor,
                -0.5f * radius + position.X, 0f * radius + position.Y, -0.5f * radius + position.Z, 0, 0, sensor,
            };

            DrawTriangles(gpuVector, points);
        }

        private static void MakeState(SentorRendererConfiguration configuration)
        {
            // Turns GL depth testing on or off to match the configuration.
            if (configuration.DephtTest)
            {
                GPUContext.GL.Enable(EnableCap.DepthTest);
            }
            else
            {
                GPUContext.GL.Disable(EnableCap.DepthTest);
            }
        }

        /// <summary>
        /// Takes the configuration by ref so the caller's own copy receives the current GL
        /// depth-test state.
        /// </summary>
        private static void SaveState(ref SentorRendererConfiguration configuration)
        {
            configuration.DephtTest = GPUContext.GL.IsEnabled(EnableCap.DepthTest);
        }
    }

    public struct SentorRendererConfiguration
    {
        public bool DephtTest;

        /// <summary>
        /// Explicit parameterless constructor, so new SentorRendererConfiguration() has DephtTest
        /// true, while default(SentorRendererConfiguration) skips it and leaves it false.
        /// </summary>
        public SentorRendererConfiguration()
        {
            this.DephtTest = true;
        }
    }
}
