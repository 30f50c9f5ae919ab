/*
 * A state with an identifier and Enter, Update and Exit hooks.
 */
using UnityEngine;

namespace com.norronor {
    public interface IState {
        string Id { get; }
        void Enter();
        void Update();
        void Exit();
    }
}
