/*
 * Pass-through state: it announces the bet outcome, and if new multipliers arrived it applies them
 * to GameLogic and redraws the gates. It then discards the stored drop result and returns straight
 * to BetAwait while the balls animate on their own.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;

namespace SolreTec.Plinko.States
{
    public class DropState : FSMScopeState
    {
        public override string StateName => "Drop";

        public DropState(int playerIndex, IBinderScope scope) : base(playerIndex, scope)
        {
            AddEnter(Enter);
        }

        public void Enter()
        {
            Model.EventManager.Invoke("UI_HideAllTooltips");

            var ballData = Model.Get<DropData>("PlinkoBallDropData");

            if (ballData.IsWin)
            {
                Model.EventManager.Invoke("BetWin");
            }
            else
            {
                Model.EventManager.Invoke("BetLose");
            }

            if (ballData.ReceivedKfs != null)
            {
                Model.Get<GameLogic>("GameLogicInstance").SetNewKFs(ballData.ReceivedKfs);
                Model.EventManager.Invoke("RedrawGates");
            }

            // Removed so that each result is consumed once.
            Model.Remove("PlinkoBallDropData");

            Parent.Change("BetAwait");
        }
    }
}
