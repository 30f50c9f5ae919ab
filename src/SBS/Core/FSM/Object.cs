using System.Collections.Generic;

namespace SBS.Core.FSM {
	/// <summary>
	/// A state machine whose handlers get the machine itself (T) and the master clock's total time.
	/// Setting State runs the old state's exit and then the new state's enter at once, even to the
	/// same state; during the enter, State is the new state and PrevState the one just left.
	/// </summary>
	public class Object<T, S> where T : Object<T, S> {
		public delegate void Function(T self, float time);

		protected class Handlers {
			public Function enter;
			public Function exec;
			public Function exit;
		}

		protected Dictionary<S, Handlers> states = new Dictionary<S, Handlers>();
		protected S state;
		protected S prevState;
		protected bool hasState = false;

		public S State {
			get { return state; }
			set {
				S oldState = state;
				Handlers old = hasState ? GetHandlers(oldState) : null;
				if (old != null) {
					Run(old.exit);
				}
				prevState = oldState;
				state = value;
				hasState = true;
				Handlers next = GetHandlers(value);
				if (next != null) {
					Run(next.enter);
				}
			}
		}

		public S PrevState { get { return prevState; } }

		public void AddState(S _state, Function enter, Function exec, Function exit) {
			Handlers handlers = new Handlers();
			handlers.enter = enter;
			handlers.exec = exec;
			handlers.exit = exit;
			states[_state] = handlers;
		}

		public void Update() {
			if (!hasState) {
				return;
			}
			Handlers current = GetHandlers(state);
			if (current != null) {
				Run(current.exec);
			}
		}

		protected Handlers GetHandlers(S _state) {
			Handlers handlers;
			return states.TryGetValue(_state, out handlers) ? handlers : null;
		}

		protected void Run(Function function) {
			if (function != null) {
				function((T)this, TimeManager.Instance.MasterSource.TotalTime);
			}
		}
	}
}
