// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D): the scene graph, a tree of
// entities under Root linked by ParentOf relationships.
using System.Numerics;
using Arch.Core;
using Arch.Core.Extensions;
using Arch.Relationships;
using Solribex.Apresentacao.Engine3D.SceneComponents.Components;

namespace Solribex.Apresentacao.Engine3D;

public class Scene
{
	private readonly Dictionary<Entity, Entity> parents = new();

	public Scene()
	{
		Root = NewEntity("Root");
	}

	public static Scene CurrentScene { get; private set; } = null!;

	public Entity Root { get; }

	public Entity MainCamera { get; set; }

	public void Bind()
	{
		CurrentScene = this;
	}

	public Entity CreateEntity(string name)
	{
		var entity = NewEntity(name);
		Attach(Root, entity);
		return entity;
	}

	public Entity Append(NodeData node)
	{
		var entity = Build(node);
		Attach(Root, entity);
		return entity;
	}

	public Entity CloneEntityTree(Entity source, bool withChildren)
	{
		var clone = Copy(source, withChildren);

		if (parents.TryGetValue(source, out var parent))
			Attach(parent, clone);

		return clone;
	}

	public void MakeParent(Entity parent, Entity child)
	{
		Detach(child);
		Attach(parent, child);
	}

	public void Remove(Entity entity)
	{
		Detach(entity);
	}

	public void Add(Entity entity)
	{
		MakeParent(Root, entity);
	}

	public void SetVisible(Entity entity, bool visible)
	{
		entity.Get<VisibilityComponent>().Visible = visible;

		foreach (var child in Children(entity))
			SetVisible(child, visible);
	}

	public List<Entity> FindEntitiesStartsWith(Entity root, string prefix) =>
		Descendants(root).Where(e => e.Get<TagComponent>().Name.StartsWith(prefix, StringComparison.Ordinal)).ToList();

	// The entity and everything under it, parents before children.
	internal static IEnumerable<Entity> Descendants(Entity entity) => Children(entity).SelectMany(Descendants).Prepend(entity);

	internal static Entity NewEntity(string name)
	{
		var entity = Entity.Create();
		entity.Add(new TagComponent { Name = name });
		entity.Add(new TransformComponent());
		entity.Add(new VisibilityComponent { Visible = true });
		return entity;
	}

	internal static List<Entity> Children(Entity entity)
	{
		if (!entity.HasRelationship<ParentOf>())
			return new List<Entity>();

		return entity.GetRelationships<ParentOf>().Select(pair => pair.Key).ToList();
	}

	private void Attach(Entity parent, Entity child)
	{
		parent.AddRelationship(child, new ParentOf());
		parents[child] = parent;
	}

	private void Detach(Entity child)
	{
		if (parents.Remove(child, out var parent))
			parent.RemoveRelationship<ParentOf>(child);
	}

	private Entity Build(NodeData node)
	{
		var entity = NewEntity(node.Name);
		entity.Get<TransformComponent>().localTransform = node.Transform;

		if (node.HasMesh)
			entity.Add(new MaterialComponent { Albedo = Vector4.One });

		foreach (var child in node.Children)
			Attach(entity, Build(child));

		return entity;
	}

	// The engine's own components are copied; scripts and cameras stay with the source.
	private Entity Copy(Entity source, bool withChildren)
	{
		var copy = Entity.Create();
		CopyComponent<TagComponent>(source, copy);
		CopyComponent<TransformComponent>(source, copy);
		CopyComponent<VisibilityComponent>(source, copy);
		CopyComponent<MaterialComponent>(source, copy);
		CopyComponent<EmitterComponent>(source, copy);

		if (withChildren)
		{
			foreach (var child in Children(source))
				Attach(copy, Copy(child, true));
		}

		return copy;
	}

	private static void CopyComponent<T>(Entity source, Entity target)
	{
		if (source.Has<T>())
			target.Add(source.Get<T>());
	}
}
