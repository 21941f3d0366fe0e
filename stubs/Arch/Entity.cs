// Replacement for the Arch ECS package (Arch.Core), which the NuGet registry here does not serve:
// a small entity store where each entity keeps its components by type.
namespace Arch.Core;

public readonly struct Entity : IEquatable<Entity>
{
	private static int lastId;

	internal readonly Dictionary<Type, object>? components;

	public int Id { get; }

	private Entity(int id, Dictionary<Type, object> components)
	{
		Id = id;
		this.components = components;
	}

	public static Entity Create() => new(Interlocked.Increment(ref lastId), new Dictionary<Type, object>());

	internal Dictionary<Type, object> Components => components ?? throw new InvalidOperationException("The entity was never created.");

	public bool Equals(Entity other) => Id == other.Id;

	public override bool Equals(object? obj) => obj is Entity other && Equals(other);

	public override int GetHashCode() => Id;

	public static bool operator ==(Entity left, Entity right) => left.Equals(right);

	public static bool operator !=(Entity left, Entity right) => !left.Equals(right);

	public override string ToString() => $"Entity {Id}";
}

internal sealed class ComponentBox<T>
{
	public T Value = default!;
}
