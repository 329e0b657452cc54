// Stand-in for SolreTec.MiniAppsCommon.Client, the cabinet's common client, with a small game server of its own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace SolreTec.MiniAppsCommon.Client
{
    public class MiniAppsGameClient
    {
        public static MiniAppsGameClient Instance = new MiniAppsGameClient();
        public Dictionary<uint, ulong> Balances = new Dictionary<uint, ulong> { [1] = 1000 };
        public List<ulong> Bets = new List<ulong> { 10, 20, 50, 100 };
        public List<int> Kfs = new List<int> { 1000, 300, 50, 150, 1000 };
        public System.Random Random = new System.Random();

        public IObservable<PClientResponse> Request(PPlinkoGameRequest request, uint playerIndex)
        {
            var plinko = new PPlinkoGameResponse { Info = new PPlinkoInfo { Bets = Bets, Kfs = Kfs } };
            if (request.Pull != null)
            {
                var bet = request.Pull.Bet.Bet;
                if (bet > Balances[playerIndex]) return Observable.Throw<PClientResponse>(new Exception($"Bet {bet} is over the balance {Balances[playerIndex]}"));
                var win = Random.Next(2) == 0;
                var kf = win ? Kfs[Random.Next(Kfs.Count)] : 0;
                var amount = bet * (ulong)kf / 100;
                Balances[playerIndex] = Balances[playerIndex] - bet + amount;
                Kfs = Kfs.OrderBy(k => Random.Next()).ToList();
                plinko = new PPlinkoGameResponse
                {
                    Info = new PPlinkoInfo { Kfs = Kfs },
                    State = new PPlinkoState { State = win ? PPlinkoStateStatus.Win : PPlinkoStateStatus.Lose, Kf = (uint)kf },
                    Pull = new PPlinkoPull { Bet = new PPlinkoBet { Bet = bet, PlaceId = playerIndex, Win = amount } }
                };
            }
            var balances = Balances.Select(b => new PBalance { PlaceId = b.Key, Value = b.Value }).ToList();
            return Observable.Return(new PClientResponse { Plinko = plinko, Balances = balances });
        }
    }

    public static class ServerToClient
    {
        public static void Upd_Balance(PBalance balance, bool updateView)
        {
            var model = Model.Players[(int)balance.PlaceId];
            model.Set("BalanceValue", balance.Value);
            if (updateView) model.Set("ViewBalance", balance.Value);
        }

        public static void Upd_BetArr(int player, IList<ulong> bets) => Model.Players[player].Set("BetArray", bets);

        public static void CheckAndSetValidBet(int player)
        {
            var model = Model.Players[player];
            void Check()
            {
                var bets = model.Get<IList<ulong>>("BetArray");
                var index = Math.Clamp(model.GetInt("BetArrayIndex", 0), 0, bets.Count - 1);
                model.Set("BetArrayIndex", index);
                model.Set("BetValue", bets[index]);
            }
            Check();
            model.EventManager.Add("BetArrayIndex", args => Check());
        }
    }

    public static class CommonStates
    {
        public class ToLobbyState : FSMScopeState
        {
            public override string StateName => "ToLobby";

            public ToLobbyState(int playerIndex, IBinderScope scope) : base(playerIndex, scope)
            {
                AddEnter(() => Model.EventManager.Invoke("ToLobby"));
            }

            protected override bool CanLeaveToLobbyOnStart => false;
        }

        public class OnErrorState : FSMScopeState
        {
            public override string StateName => "OnError";

            public OnErrorState(int playerIndex, IBinderScope scope) : base(playerIndex, scope)
            {
                AddEnter(() => Model.EventManager.Invoke("OnError"));
            }
        }
    }
}
