/*
 * On entry, marks the model ready, raises RedrawGates then LoadScreenOut, and moves the parent
 * state machine straight on to BetAwait.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;

namespace SolreTec.Plinko.States
{
    public class ReadyState : FSMScopeState
    {
        public override string StateName => "Ready";

        public ReadyState(int playerIndex, IBinderScope scope) : base(playerIndex, scope)
        {
            AddEnter(Enter);
        }

        public void Enter()
        {
            Model.Set("IsReady", true);
            Model.EventManager.Invoke("RedrawGates");
            Model.EventManager.Invoke("LoadScreenOut");

            Parent.Change("BetAwait");
        }
    }
}
