// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D): reads text and glTF models
// from the embedded resources of the registered assembly.
using System.Numerics;
using System.Reflection;
using System.Text.Json;

namespace Solribex.Apresentacao.Engine3D;

public static class ResourceLoader
{
	private static Assembly? assembly;

	public static void Init(Assembly assembly)
	{
		ResourceLoader.assembly = assembly;
	}

	public static string LoadText(string path)
	{
		using var reader = new StreamReader(Open(path));
		return reader.ReadToEnd();
	}

	// One root node in the default scene gives that node; several are gathered under one node.
	public static NodeData LoadModel(string path)
	{
		using var stream = Open(path);
		using var document = JsonDocument.Parse(stream);
		var gltf = document.RootElement;
		var nodes = gltf.GetProperty("nodes");
		var sceneIndex = gltf.TryGetProperty("scene", out var scene) ? scene.GetInt32() : 0;
		var roots = gltf.GetProperty("scenes")[sceneIndex].GetProperty("nodes").EnumerateArray()
			.Select(index => ReadNode(nodes, index.GetInt32()))
			.ToList();

		return roots.Count == 1 ? roots[0] : new NodeData(Path.GetFileNameWithoutExtension(path), new Transform(), false, roots);
	}

	private static Stream Open(string path)
	{
		if (assembly is null)
			throw new InvalidOperationException("ResourceLoader.Init was not called.");

		return assembly.GetManifestResourceStream(path) ?? throw new FileNotFoundException($"No embedded resource '{path}'.", path);
	}

	private static NodeData ReadNode(JsonElement nodes, int index)
	{
		var node = nodes[index];
		var transform = new Transform();

		if (node.TryGetProperty("translation", out var t))
			transform.Position = new Vector3(t[0].GetSingle(), t[1].GetSingle(), t[2].GetSingle());

		if (node.TryGetProperty("rotation", out var r))
			transform.Rotation = new Quaternion(r[0].GetSingle(), r[1].GetSingle(), r[2].GetSingle(), r[3].GetSingle());

		if (node.TryGetProperty("scale", out var s))
			transform.Scale = new Vector3(s[0].GetSingle(), s[1].GetSingle(), s[2].GetSingle());

		var children = node.TryGetProperty("children", out var c)
			? c.EnumerateArray().Select(child => ReadNode(nodes, child.GetInt32())).ToList()
			: new List<NodeData>();
		var name = node.TryGetProperty("name", out var n) ? n.GetString() ?? "" : "";

		return new NodeData(name, transform, node.TryGetProperty("mesh", out _), children);
	}
}
