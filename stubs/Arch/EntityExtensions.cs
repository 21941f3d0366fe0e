// Replacement for the Arch ECS package (Arch.Core.Extensions): component access on an entity.
using Arch.Core;

namespace Arch.Core.Extensions;

public static class EntityExtensions
{
	public static ref T Get<T>(this Entity entity)
	{
		if (!entity.Components.TryGetValue(typeof(T), out var box))
			throw new KeyNotFoundException($"{entity} has no {typeof(T).Name}.");

		return ref ((ComponentBox<T>)box).Value;
	}

	public static bool Has<T>(this Entity entity) => entity.Components.ContainsKey(typeof(T));

	public static void Add<T>(this Entity entity) => entity.Add<T>(default!);

	public static void Add<T>(this Entity entity, T component)
	{
		if (!entity.Components.TryAdd(typeof(T), new ComponentBox<T> { Value = component }))
			throw new InvalidOperationException($"{entity} already has {typeof(T).Name}.");
	}

	public static void Set<T>(this Entity entity, T component)
	{
		if (!entity.Components.TryGetValue(typeof(T), out var box))
			throw new KeyNotFoundException($"{entity} has no {typeof(T).Name}.");

		((ComponentBox<T>)box).Value = component;
	}
}
