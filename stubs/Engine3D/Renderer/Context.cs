// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D.Renderer): the GL context,
// the screen's pixel density, frame commands and particle emitters.
using Avalonia.Media;
using Silk.NET.OpenGLES;

namespace Solribex.Apresentacao.Engine3D.Renderer;

public static class GPUContext
{
	public static GL GL { get; internal set; } = null!;
}

public static class ScreenMetrics
{
	public static float PixelDensity { get; internal set; } = 1f;
}

public static class RendererCommand
{
	// The colour of the last ClearBuffers; GPUAcceleratedFramedComponent fills its bounds with it.
	public static Color ClearColor { get; private set; }

	// Starts a new frame: what PrimitiveRenderer and its batches kept is dropped.
	public static void ClearBuffers(int r, int g, int b, int a)
	{
		ClearColor = Color.FromArgb((byte)a, (byte)r, (byte)g, (byte)b);
		PrimitiveRenderer.NewFrame();
	}

	public static void DispatchTriangles(int count)
	{
	}
}

public class Emitter
{
	public Emitter(int count)
	{
	}
}
