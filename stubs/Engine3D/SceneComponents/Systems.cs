// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D.SceneComponents.Systems):
// world transforms, the record of what would be drawn, and the scripts, walked over the scene tree.
using System.Numerics;
using Arch.Core;
using Arch.Core.Extensions;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;

namespace Solribex.Apresentacao.Engine3D.SceneComponents.Systems;

public static class RenderSystem
{
	// The visible entities with a material at the last Update, in tree order.
	public static IReadOnlyList<Entity> DrawnEntities { get; private set; } = new List<Entity>();

	public static void TransformsUpdate(Entity root)
	{
		UpdateWorld(root, Matrix4x4.Identity);
	}

	public static void Update()
	{
		var drawn = new List<Entity>();
		Collect(Scene.CurrentScene.Root);
		DrawnEntities = drawn;

		void Collect(Entity entity)
		{
			if (!entity.Get<VisibilityComponent>().Visible)
				return;

			if (entity.Has<MaterialComponent>())
				drawn.Add(entity);

			foreach (var child in Scene.Children(entity))
				Collect(child);
		}
	}

	public static void DisposeMeshes()
	{
		DrawnEntities = new List<Entity>();
	}

	private static void UpdateWorld(Entity entity, Matrix4x4 parentWorld)
	{
		ref var transform = ref entity.Get<TransformComponent>();
		var world = transform.localTransform.Matrix * parentWorld;
		Matrix4x4.Decompose(world, out var scale, out var rotation, out var position);
		transform.worldTransform = new Transform { Position = position, Rotation = rotation, Scale = scale };

		foreach (var child in Scene.Children(entity))
			UpdateWorld(child, world);
	}
}

public static class ScriptSystem
{
	public static void Update()
	{
		foreach (var entity in Scene.Descendants(Scene.CurrentScene.Root).Where(e => e.Has<ScriptComponet>()).ToList())
			entity.Get<ScriptComponet>().behaviour?.OnUpdate();
	}
}
