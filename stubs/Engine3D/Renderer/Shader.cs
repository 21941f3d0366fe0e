// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D.Renderer): a shader program
// that compiles nothing and keeps the uniforms it is sent.
using System.Numerics;

namespace Solribex.Apresentacao.Engine3D.Renderer;

public class Shader
{
	private readonly Dictionary<string, object> uniforms = new();

	public Shader(string vertexSource, string fragmentSource)
	{
	}

	// The last value sent to each uniform: Matrix4x4, Vector4, float or int.
	public IReadOnlyDictionary<string, object> Uniforms => uniforms;

	public void Bind()
	{
	}

	public void Unbind()
	{
	}

	public void SetMatrix4f(string name, Matrix4x4 value)
	{
		uniforms[name] = value;
	}

	public void SetVector4f(string name, Vector4 value)
	{
		uniforms[name] = value;
	}

	public void SetFloat(string name, float value)
	{
		uniforms[name] = value;
	}

	public void SetInteger(string name, int value)
	{
		uniforms[name] = value;
	}

	public void Dispose()
	{
	}
}
