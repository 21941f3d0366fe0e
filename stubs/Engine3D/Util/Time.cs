// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D.Util): frame timing.
namespace Solribex.Apresentacao.Engine3D.Util;

public static class Time
{
	// Seconds between the last two frames, set by GPUAcceleratedFramedComponent.
	public static float DeltaTime { get; internal set; }
}
