/// <summary>
/// The integer-state machine held by FiniteStateMachine.
/// </summary>
public class FSMObject : SBS.Core.FSM.Object<FSMObject, int> {
}
