/*
 * First state for each player. It starts with no active balls and not ready, shows the loading
 * screen, and asks the server for game info. A valid reply sets the balance, the bet list, a valid
 * bet index and the gate multipliers, then moves to Ready. A disabled-game setting sends the
 * player to the lobby instead, and any missing data goes to the error handler.
 */
using System;
using Rewired;
using UnityEngine;
using SolreTec.Common.Device;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Coroutines;
using SolreTec.MiniAppsCommon.Client;
using ZalmeNo.Internal.Proto.QuadaNia;
using UniRx;
using SettingsModel = org.ElvoMex.Core.Settings.Model;

namespace SolreTec.Plinko.States
{
    public class InitState : FSMScopeState
    {
        public override string StateName => "Init";

        public InitState(int playerIndex, IBinderScope scope) : base(playerIndex, scope)
        {
            AddEnter(Enter);

            // SendInitCall is registered through AddOne with 0.5f rather than called from Enter.
            AddOne(SendInitCall, 0.5f);
        }

        public void Enter()
        {
            Model.Set("ActiveBallsCount", 0);
            Model.Set("IsReady", false);

            Model.EventManager.Invoke("LoadScreenIn");
        }

        /// <summary>
        /// Sends a request to initialize the Plinko game and sets up event listeners for the response.
        /// </summary>
        private void SendInitCall()
        {
            Model.EventManager.Invoke("InitGame"); // Triggers the game initialization event.
            MiniAppsGameClient.Instance.Request(
                    new PPlinkoGameRequest()
                    {
                        Info = true
                    },
                    playerIndex: (uint)PlayerIndex)
                .ObserveOnMainThread()
                .Subscribe(
                    OnServerResponse,
                    OnServerRequestError);
        }

        /// <summary>
        /// Processes the server response for initializing the Plinko game.
        /// </summary>
        /// <param name="response">The response object from the server containing game information.</param>
        private void OnServerResponse(PClientResponse response)
        {
            try
            {
                // Checked before the reply is read, so a disabled game leaves without touching the
                // balance or bets.
                if(SettingsModel.GetBool("PlinkoOff", false))
                { GameDisabledToLobby(); return; }

                var res = response.Plinko;
                if (res.Info == null) throw new Exception("'Plinko.Info' is null or empty!");

                // The balance is applied before the bets check, so it is updated even if that
                // check then fails.
                ServerToClient.Upd_Balance(response.Balances[PlayerIndex - 1], true);
                if (res.Info.Bets == null || res.Info.Bets.Count == 0) throw new Exception("'Plinko.Info.Bets' is null or empty!");
                ServerToClient.Upd_BetArr(PlayerIndex, res.Info.Bets);

                // An existing index is kept across re-initialisation; CheckAndSetValidBet then
                // checks it against the new bet list.
                if (!Model.ContainsKey("BetArrayIndex"))
                    Model.Set("BetArrayIndex", 0);
                ServerToClient.CheckAndSetValidBet(PlayerIndex);

                if (res.Info.Kfs == null || res.Info.Kfs.Count==0) throw new Exception("'Plinko.Info.Kfs' is null or empty!");

                // TowerGameFSM puts GameLogicInstance into the model before starting the FSM.
                Model.Get<GameLogic>("GameLogicInstance").SetNewKFs(res.Info.Kfs);
                Model.Set("WinAmount", 0UL);
            }
            catch (Exception e)
            {
                // Every validation failure ends here and skips the move to Ready.
                OnServerRequestError(e);
                return;
            }


            Parent.Change("Ready");
        }
    }
}
