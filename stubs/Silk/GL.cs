// Stand-in for Silk.NET.OpenGLES, which the NuGet registry here does not serve: no GPU is
// driven; it keeps which capabilities are enabled.
namespace Silk.NET.OpenGLES;

public enum EnableCap
{
	DepthTest = 0x0B71
}

public class GL
{
	private readonly HashSet<EnableCap> enabled = new();

	public void Enable(EnableCap cap) => enabled.Add(cap);

	public void Disable(EnableCap cap) => enabled.Remove(cap);

	public bool IsEnabled(EnableCap cap) => enabled.Contains(cap);
}
