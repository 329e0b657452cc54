/*
 * Idle betting state for one player. Entering it announces that a bet is awaited and shows the
 * start tooltip. Releasing the primary button checks the bet against both balances and sends one
 * pull request. The reply is stored as drop data before the state switches to Drop. The secondary
 * button and the scroll wheel move the bet index. While balls are still in flight, the double
 * button is refused and leaving to the lobby at start is blocked.
 */
using System;
using org.ElvoMex.Core;
using SolreTec.Common.Device;
using org.ElvoMex.Core.FiniteStateMachine;
using SolreTec.MiniAppsCommon.Client;
using ZalmeNo.Internal.Proto.QuadaNia;
using UniRx;

namespace SolreTec.Plinko.States
{
    public class BetAwaitState : FSMScopeState
    {
        public override string StateName => "BetAwait";

        public BetAwaitState(int playerIndex, IBinderScope scope) : base(playerIndex, scope)
        {
            AddEnter(Enter);

            Bind<ECustomInputCode, EButtonMode>("OnPlayerInputEvent", InputReceived);
        }

        /// <summary>
        /// Leaving is allowed only when no balls are still animating.
        /// </summary>
        protected override bool CanLeaveToLobbyOnStart => Model.GetInt("ActiveBallsCount", 0) <= 0;

        public void Enter()
        {
            Model.EventManager.Invoke("AwaitingBet");
            // Re-armed on each entry, so at most one request goes out per visit to this state.
            reqSent = false;

            Model.EventManager.Invoke("UI_ShowStartTooltip");
        }

        private bool reqSent = false;

        private void InputReceived(ECustomInputCode input, EButtonMode mode)
        {
            // With no active balls, DoubleButton falls through and matches none of the branches
            // below.
            if (input == ECustomInputCode.DoubleButton)
            {
                if (Model.GetInt("ActiveBallsCount", 0) > 0)
                {
                    Model.EventManager.Invoke("UI_CantLeaveToLobby");
                    return;
                }
            }

            if (input == ECustomInputCode.PrimaryButton && mode == EButtonMode.Up && !reqSent)
            {
                // The bet must fit both the server balance and the displayed balance.
                if (Model.Get<ulong>("BetValue", 0) > Model.Get<ulong>("BalanceValue", 0) || Model.Get<ulong>("BetValue", 0) > Model.Get<ulong>("ViewBalance", 0))
                {
                    Model.EventManager.Invoke("UI_InsufficientBalance");
                    return;
                }

                MiniAppsGameClient.Instance.Request(
                        new PPlinkoGameRequest()
                        {
                            Pull = new PPlinkoPull()
                            {
                                Bet = new PPlinkoBet()
                                {
                                    Bet = Model.Get<ulong>("BetValue", 0),
                                    PlaceId = (uint)PlayerIndex
                                }
                            }
                        },
                        playerIndex: (uint)PlayerIndex)
                    .ObserveOnMainThread()
                    .Subscribe(response =>
                        {
                            var res = response.Plinko;
                            DropData dropData = new DropData() { IsWin = res.State.State == PPlinkoStateStatus.Win };
                              // The displayed balance drops by the bet at once; the real balance
                              // is applied from the reply below.
                              Model.Set("ViewBalance", Model.Get<ulong>("ViewBalance", 0) - res.Pull.Bet.Bet);

                            if (res.State.State == PPlinkoStateStatus.Win)
                            {
                                dropData.TargetKF = res.State.Kf;
                                dropData.WinAmount = (ulong)res.Pull.Bet.Win;
                            }

                            // PlayerIndex is 1-based here: player 1 reads Balances[0].
                            ServerToClient.Upd_Balance(response.Balances[PlayerIndex - 1], false);

                            Model.Set("PlinkoBallDropData", dropData);
                            // ReceivedKfs stays null unless a non-empty list arrived; DropState
                            // relies on null to skip redrawing the gates.
                            if (res.Info?.Kfs != null)
                                if (res.Info?.Kfs.Count > 0)
                                {
                                    dropData.ReceivedKfs = res.Info.Kfs;
                                }

                            Parent.Change("Drop");

                        },
                        OnServerRequestError);
                // Set right after subscribing rather than in the callback, so presses during the
                // round trip are ignored.
                reqSent = true;
            }
            else if (input == ECustomInputCode.SecondButton && mode == EButtonMode.Up)
            {
                // The secondary button and scroll-up both raise BetArrayIndex, and scroll-down
                // lowers it.
                Model.Inc("BetArrayIndex");
            }
            else if(input == ECustomInputCode.ScrollMoveUp && mode == EButtonMode.Down)
            {
                Model.Inc("BetArrayIndex");
            }
            else if (input == ECustomInputCode.ScrollMoveDown && mode == EButtonMode.Down)
            {
                Model.Dec("BetArrayIndex");
            }
        }

    }
}
