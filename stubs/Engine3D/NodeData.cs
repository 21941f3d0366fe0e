// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D): one node of a loaded model.
namespace Solribex.Apresentacao.Engine3D;

public sealed class NodeData
{
	public NodeData(string name, Transform transform, bool hasMesh, IReadOnlyList<NodeData> children)
	{
		Name = name;
		Transform = transform;
		HasMesh = hasMesh;
		Children = children;
	}

	public string Name { get; }

	public Transform Transform { get; }

	public bool HasMesh { get; }

	public IReadOnlyList<NodeData> Children { get; }
}
