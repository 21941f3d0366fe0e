// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D.Util): a state machine whose
// states run entry, update and exit actions.
namespace Solribex.Apresentacao.Engine3D.Util;

public class StateMachine<T>
{
	private readonly StateNode<T>[] nodes;
	private StateNode<T> active;

	public StateMachine(params StateNode<T>[] nodes)
	{
		this.nodes = nodes;
		active = nodes[0];
		CurrentState = active.State;
	}

	// Setting it only asks for the state; Update switches to it.
	public T CurrentState { get; set; }

	public void Update()
	{
		if (!EqualityComparer<T>.Default.Equals(CurrentState, active.State))
		{
			active.OnExit(this);
			active = nodes.First(node => EqualityComparer<T>.Default.Equals(node.State, CurrentState));
			active.OnEntry(this);
		}

		active.OnUpdate(this);
	}

	public bool InState(T state) => EqualityComparer<T>.Default.Equals(CurrentState, state);
}

public class StateNode<T>
{
	public StateNode(T state, Action<StateMachine<T>> onEntry, Action<StateMachine<T>> onUpdate, Action<StateMachine<T>> onExit)
	{
		State = state;
		OnEntry = onEntry;
		OnUpdate = onUpdate;
		OnExit = onExit;
	}

	internal T State { get; }

	internal Action<StateMachine<T>> OnEntry { get; }

	internal Action<StateMachine<T>> OnUpdate { get; }

	internal Action<StateMachine<T>> OnExit { get; }
}
