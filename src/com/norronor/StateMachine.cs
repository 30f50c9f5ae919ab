using System.Collections.Generic;

namespace com.norronor
{
    /// <summary>
    /// Keeps states by Id. Changing state calls Exit on the current state and Enter on the new one;
    /// Update goes to the current state.
    /// </summary>
    public class StateMachine
    {
        protected Dictionary<string, IState> states = new Dictionary<string, IState>();
        protected IState currentState;

        public IState CurrentState
        {
            get { return currentState; }
        }

        public void AddState(IState state)
        {
            states[state.Id] = state;
        }

        public void ChangeState(string id)
        {
            IState next = states[id];
            if (currentState != null)
            {
                currentState.Exit();
            }
            currentState = next;
            currentState.Enter();
        }

        public void Update()
        {
            if (currentState != null)
            {
                currentState.Update();
            }
        }
    }
}
