// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D.SceneComponents.Components):
// the components that scene entities carry.
using System.Numerics;
using Solribex.Apresentacao.Engine3D.Renderer;

namespace Solribex.Apresentacao.Engine3D.SceneComponents.Components;

public struct TransformComponent
{
	public Transform localTransform;
	public Transform worldTransform;

	public TransformComponent()
	{
		localTransform = new Transform();
		worldTransform = new Transform();
	}
}

public struct TagComponent
{
	public string Name;
}

public struct MaterialComponent
{
	public Vector4 Albedo;
}

public struct VisibilityComponent
{
	public bool Visible;
}

public struct ScriptComponet
{
	public Behaviour behaviour;
}

public struct EmitterComponent
{
	public Emitter Emitter;
	public Vector4 Color;
	public Vector3 MinPosition;
	public Vector3 PositionRange;
	public float MinLife;
	public float LifeRange;
	public Vector3 MinVelocity;
	public Vector3 VelocityRange;
	public float MinSize;
	public float SizeRange;
	public bool Running;
	public bool Visible;
}

// The relationship from a parent to each of its children.
public struct ParentOf
{
}
