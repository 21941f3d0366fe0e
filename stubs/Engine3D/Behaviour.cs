// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D): the base of the scripts
// that ScriptSystem runs each frame.
using Arch.Core;
using Arch.Core.Extensions;

namespace Solribex.Apresentacao.Engine3D;

public abstract class Behaviour
{
	protected Entity entity;

	public void SetEntity(Entity entity)
	{
		this.entity = entity;
	}

	public virtual void OnCreate()
	{
	}

	public virtual void OnUpdate()
	{
	}

	protected ref T Get<T>() => ref entity.Get<T>();
}
