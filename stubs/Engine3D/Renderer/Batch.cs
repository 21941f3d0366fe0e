// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D.Renderer): vertex batches
// that keep the floats they receive instead of uploading them, and ImmutableGPUVector, the GPU
// vertex buffer that hands out such batches.
namespace Solribex.Apresentacao.Engine3D.Renderer;

public class Batch
{
	private readonly List<float> pending = new();
	private readonly List<float[]> submissions = new();

	// The floats received between each Begin and End of the current frame.
	public IReadOnlyList<float[]> Submissions => submissions;

	public void Begin()
	{
		pending.Clear();
	}

	public unsafe void AddVertices(void* data, uint byteCount)
	{
		pending.AddRange(new ReadOnlySpan<float>(data, (int)(byteCount / sizeof(float))));
	}

	public void End()
	{
		submissions.Add(pending.ToArray());
	}

	internal void Clear()
	{
		submissions.Clear();
	}
}

public class ImmutableGPUVector
{
	public Batch Request(uint bytes, int index) => new();
}
