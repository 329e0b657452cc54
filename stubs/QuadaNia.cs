// Stand-in for the game server's messages (ZalmeNo.Internal.Proto.QuadaNia): plain classes.
using System.Collections.Generic;

namespace ZalmeNo.Internal.Proto.QuadaNia
{
    public enum PPlinkoStateStatus { Lose, Win }

    public class PPlinkoGameRequest
    {
        public bool Info;
        public PPlinkoPull Pull;
    }

    public class PPlinkoPull
    {
        public PPlinkoBet Bet;
    }

    public class PPlinkoBet
    {
        public ulong Bet;
        public uint PlaceId;
        public ulong Win;
    }

    public class PClientResponse
    {
        public PPlinkoGameResponse Plinko;
        public List<PBalance> Balances;
    }

    public class PPlinkoGameResponse
    {
        public PPlinkoInfo Info;
        public PPlinkoState State;
        public PPlinkoPull Pull;
    }

    public class PPlinkoInfo
    {
        public IList<ulong> Bets;
        public IList<int> Kfs;
    }

    public class PPlinkoState
    {
        public PPlinkoStateStatus State;
        public uint Kf;
    }

    public class PBalance
    {
        public uint PlaceId;
        public ulong Value;
    }
}
