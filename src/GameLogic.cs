/*
 * Links the nail grid into a neighbour graph when binding starts and turns each BetWin or BetLose
 * into a ball dropped along a random path. Each nail gets four entries: left, right and the two
 * cells below. On the bottom row the cells below lead to gates or out, and elsewhere to a nail or
 * out. DropBall gives a pooled ball the model's drop data and a path that BuildPath traces upward
 * from a random matching end.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using UnityEngine;

namespace SolreTec.Plinko
{
    public class GameLogic : Binder
    {
        public Nail[] Nails;
        public PlinkoGate[] Gates;
        public ObjectPool<PlinkoBall> BallPool;
        public OutUIPool LeftOutPool, RightOutPool;
        public Transform DropPoint;

        protected override void BindOnStart()
        {
            // ToDictionary throws if two nails share a grid cell.
            var grid = Nails.ToDictionary(n => n.GridPos);
            int bottom = Nails.Max(n => n.GridPos.y);
            foreach (var nail in Nails)
            {
                var pos = nail.GridPos;
                // Even rows are one nail wider, so the cells below nail x are x-1 and x on even
                // rows, and x and x+1 on odd ones.
                int left = pos.y % 2 == 0 ? pos.x - 1 : pos.x;
                nail.Near.Add(Side(PathItem.Dirs.Left, grid, new Vector2Int(pos.x - 1, pos.y)));
                nail.Near.Add(Side(PathItem.Dirs.Right, grid, new Vector2Int(pos.x + 1, pos.y)));
                nail.Near.Add(Below(PathItem.Dirs.BottomLeft, grid, new Vector2Int(left, pos.y + 1), pos.y == bottom));
                nail.Near.Add(Below(PathItem.Dirs.BottomRight, grid, new Vector2Int(left + 1, pos.y + 1), pos.y == bottom));
            }

            AutoBind("BetWin", DropBall);
            AutoBind("BetLose", DropBall);
            AutoBind<Vector3>("OutL_UI", pos => LeftOutPool.Get().Play(pos));
            AutoBind<Vector3>("OutR_UI", pos => RightOutPool.Get().Play(pos));
        }

        private PathItem Side(PathItem.Dirs dir, Dictionary<Vector2Int, Nail> grid, Vector2Int pos)
        {
            return new PathItem { Dir = dir, Type = PathItem.Types.Nail, Nail = grid.GetValueOrDefault(pos), GridPos = pos };
        }

        private PathItem Below(PathItem.Dirs dir, Dictionary<Vector2Int, Nail> grid, Vector2Int pos, bool bottomRow)
        {
            var item = new PathItem { Dir = dir, Type = PathItem.Types.Out, GridPos = pos };
            // On the bottom row x indexes Gates: with 5 gates, nail 0's lower-left and nail 5's
            // lower-right stay Out.
            if (bottomRow && pos.x >= 0 && pos.x < Gates.Length)
            {
                item.Type = PathItem.Types.Win;
                item.Gate = Gates[pos.x];
                item.Nail = item.Gate.RelatedNail;
            }
            else if (!bottomRow && grid.TryGetValue(pos, out item.Nail))
            {
                item.Type = PathItem.Types.Nail;
            }
            return item;
        }

        private void DropBall()
        {
            var data = Model.Get<DropData>("PlinkoBallDropData");
            var ball = BallPool.Get();
            ball.StoredKF = data.TargetKF;
            ball.StoredWinAmount = data.WinAmount;
            ball.path = BuildPath(data);
            ball.BeginDrop(DropPoint.position, Quaternion.identity, 0);
        }

        private PathItem[] BuildPath(DropData data)
        {
            // A win picks among gate entries whose TrueKF equals the target, a loss among all Out
            // entries; at least one entry must match.
            var ends = Nails.SelectMany(n => n.Near).Where(i => data.IsWin ? i.Type == PathItem.Types.Win && i.Gate.TrueKF == data.TargetKF : i.Type == PathItem.Types.Out).ToList();
            var item = ends[Random.Range(0, ends.Count)];
            var path = new List<PathItem>();
            // Only a win keeps its end item, so a loss path stops at the nail whose Out entry was
            // drawn.
            if (data.IsWin) path.Add(item);

            var nail = Nails.First(n => n.Near.Contains(item));
            while (true)
            {
                // Downward entries into this nail come from the row above, so each pass climbs one
                // row until the top row stops it.
                var ups = Nails.SelectMany(n => n.Near).Where(i => i.Nail == nail && (i.Dir == PathItem.Dirs.BottomLeft || i.Dir == PathItem.Dirs.BottomRight)).ToList();
                if (ups.Count == 0)
                {
                    path.Add(new PathItem { Type = PathItem.Types.Nail, Nail = nail, GridPos = nail.GridPos });
                    break;
                }
                item = ups[Random.Range(0, ups.Count)];
                path.Add(item);
                nail = Nails.First(n => n.Near.Contains(item));
            }
            path.Reverse();
            return path.ToArray();
        }

        public void SetNewKFs(IList<int> kfs)
        {
            for (int i = 0; i < Gates.Length; i++)
            {
                // kfs needs a value for each gate; extra values are ignored.
                Gates[i].TrueKF = (ulong)kfs[i];
            }
        }

        public void AddWinAmount(ulong win)
        {
            // The win goes to the win total and the shown balance, each starting from 0 if unset,
            // and not to BalanceValue.
            Model.Set("WinAmount", Model.Get<ulong>("WinAmount", 0) + win);
            Model.Set("ViewBalance", Model.Get<ulong>("ViewBalance", 0) + win);
        }
    }
}
