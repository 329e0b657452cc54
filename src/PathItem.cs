/*
 * One neighbour entry or path step: its direction, whether it leads to a nail, a winning gate or
 * out, and its target.
 */
using UnityEngine;

namespace SolreTec.Plinko
{
    public class PathItem
    {
        public enum Dirs { Left, Right, TopLeft, TopRight, BottomLeft, BottomRight }
        public enum Types { Nail, Win, Out }

        public Dirs Dir;
        public Types Type;
        public Nail Nail;
        public PlinkoGate Gate;
        public Vector2Int GridPos;
    }
}
