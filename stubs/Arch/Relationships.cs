// Replacement for the Arch.Relationships package: relationships of one kind from an entity to
// others, kept in the order they were added.
using System.Collections;
using Arch.Core;
using Arch.Core.Extensions;

namespace Arch.Relationships;

public sealed class Relationship<T> : IEnumerable<KeyValuePair<Entity, T>>
{
	private readonly List<KeyValuePair<Entity, T>> elements = new();

	public int Count => elements.Count;

	internal void Add(Entity target, T relationship) => elements.Add(new(target, relationship));

	internal void Remove(Entity target) => elements.RemoveAll(e => e.Key == target);

	public List<KeyValuePair<Entity, T>>.Enumerator GetEnumerator() => elements.GetEnumerator();

	IEnumerator<KeyValuePair<Entity, T>> IEnumerable<KeyValuePair<Entity, T>>.GetEnumerator() => GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public static class RelationshipExtensions
{
	public static void AddRelationship<T>(this Entity source, Entity target, T relationship = default!)
	{
		if (!source.Has<Relationship<T>>())
			source.Add(new Relationship<T>());

		source.Get<Relationship<T>>().Add(target, relationship);
	}

	public static void RemoveRelationship<T>(this Entity source, Entity target)
	{
		if (source.Has<Relationship<T>>())
			source.Get<Relationship<T>>().Remove(target);
	}

	public static bool HasRelationship<T>(this Entity source) => source.Has<Relationship<T>>() && source.Get<Relationship<T>>().Count > 0;

	public static ref Relationship<T> GetRelationships<T>(this Entity source)
	{
		if (!source.Has<Relationship<T>>())
			source.Add(new Relationship<T>());

		return ref source.Get<Relationship<T>>();
	}
}
