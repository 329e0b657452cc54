/*
 * Animates one plinko ball along a precomputed list of path items, each naming a nail and the
 * direction taken to reach it. BeginDrop queues every segment onto one CPath in order: a curved
 * start segment, one action-plus-tween per nail step (a plain arc or, sometimes, a two-stage
 * bounce off a neighbouring nail), and then either a win hand-off to a gate or a fall out of the
 * board. Each queued action caches startPos, midPoint and endPos from the ball's position at that
 * moment. The tween after it moves the ball along a quadratic Bézier through those fields, so
 * actions and tweens must stay paired in that order. Update spins the ball sprite at the last
 * chosen rotationSpeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using UnityEngine;

namespace SolreTec.Plinko
{
    /// <summary>
    /// Path is not declared here, so it belongs to the Binder base; path must be filled before
    /// BeginDrop is called.
    /// </summary>
    public class PlinkoBall : Binder
    {
        /// <summary>
        /// Amount added to GameLogic when the ball reaches a win gate; this class only reads it.
        /// </summary>
        public ulong StoredWinAmount;
        /// <summary>
        /// Multiplier in hundredths, as PlinkoGate formats it: 150 renders as "1.50x".
        /// </summary>
        public ulong StoredKF;

        /// <summary>
        /// Index of the path item the ball is leaving, set when each segment's action runs; ETA
        /// uses it to skip finished segments.
        /// </summary>
        public int CurrentPathPlace;
        public Transform BallRotation;

        /// <summary>
        /// One entry is picked at random per segment: SideParts for Left and Right moves, DownParts
        /// for all other moves and for the out fall.
        /// </summary>
        public AnimationPart[] DownParts, SideParts;
        public AnimationPart BouncePart;
        public AnimationPart StartPart;

        /// <summary>
        /// Serializable so the ranges can be set in the Inspector.
        /// </summary>
        [Serializable]
        public struct AnimationPart
        {
            public float Duration;
            [Space(5)]
            public float MidpointYMin, MidpointYMax;
            [Space(5)]
            public float MidpointX_NormalizedMin, MidpointX_NormalizedMax;

            /// <summary>
            /// Each read draws a fresh random value. MidpointY is added to the start y, and
            /// MidpointX_Normalized is the Lerp fraction from the start x to the end x.
            /// </summary>
            public readonly float MidpointY => UnityEngine.Random.Range(MidpointYMin, MidpointYMax);
            public readonly float MidpointX_Normalized => UnityEngine.Random.Range(MidpointX_NormalizedMin, MidpointX_NormalizedMax);
        }

        /// <summary>
        /// Item 0 is the first nail hit. The last item is either a Win item holding a Gate or a
        /// nail whose Near list has an Out exit.
        /// </summary>
        public PathItem[] path;
        /// <summary>
        /// One jittered duration per nail-to-nail segment, indexed by the path item the segment
        /// starts from.
        /// </summary>
        private List<float> durationList = new List<float>();

        //Cached data for parts
        private Vector3 startPos, midPoint, endPos;
        /// <summary>
        /// Spin rate read by Update; negative values spin toward the right.
        /// </summary>
        private float rotationSpeed;
        public float MinRotation = 5, MaxRotation = 35;

        /// <summary>
        /// Sum of the unfinished durations, counting the current one. With [0.5, 0.6, 0.4] and
        /// CurrentPathPlace 1, TakeLast(2) gives 0.6 + 0.4 = 1.0 s. The start and out segments are
        /// not in the list.
        /// </summary>
        public float ETA => durationList.TakeLast(durationList.Count - CurrentPathPlace).Sum();

        /// <summary>
        /// Stops any previous Path so a reused ball does not keep running old segments, then queues
        /// the whole journey from the given spawn position.
        /// </summary>
        public void BeginDrop(Vector3 startPos, Quaternion startRot, float startRotationSpeed)
        {
            // Decremented again either when the win action runs or when the out fall begins.
            Model.Inc("ActiveBallsCount", 1);
            CurrentPathPlace = 0;
            transform.SetPositionAndRotation(startPos, startRot);
            rotationSpeed = startRotationSpeed;
            Path?.StopPath();
            // Cleared so that durationList indices line up with path indices again.
            durationList.Clear();

            Path = CPath.Create();

            Nail nailAtEnd = path[0].Nail;

            // The parameter startPos and this local endPos shadow the cached fields, so the start
            // tween reads these values; midPoint, however, is the field.
            Vector3 endPos = nailAtEnd.GetTopHitPos();

            if (path.Length > 1)
            {
                var nextDir = path[1].Dir;
                // Aims at the side the ball will leave by: the right-hand hit point for Right or
                // BottomRight, the left-hand one for BottomLeft or Left, and the top otherwise.
                endPos = (nextDir == PathItem.Dirs.Right) ? nailAtEnd.GetRandomRightHitPos() : (nextDir == PathItem.Dirs.BottomRight) ? nailAtEnd.GetRandomRightHitPos()
                    : (nextDir == PathItem.Dirs.BottomLeft) ? nailAtEnd.GetRandomLeftHitPos() : (nextDir == PathItem.Dirs.Left) ? nailAtEnd.GetRandomLeftHitPos() : nailAtEnd.GetTopHitPos();
            }
            // Example: start x 0, end x 10 and fraction 0.3 give midpoint x 3. The y is the start
            // y plus the sampled rise, and z is left at 0.
            midPoint = new Vector3(Mathf.Lerp(startPos.x, endPos.x, StartPart.MidpointX_Normalized), startPos.y + StartPart.MidpointY);
            // The first segment takes 0.16 s when the first nail's GridPos.y is below 1, and 0.24
            // s otherwise.
            float sDelay = path[0].GridPos.y < 1? 0.16f : 0.24f;

            EasingPath.EasingLinear(Path, sDelay, 0, 1, t =>
            {
                transform.position = QuadraticBezierLerp(startPos, midPoint, endPos, t);
            });

            // Calling in ascending i from 0 to Length-2 is what makes durationList[i] the entry
            // each call has just added.
            for (int i = 0; i < path.Length - 1; i++)
            {
                QueueNextPart(i);
            }

            var last = path[^1];
            if (last.Type == PathItem.Types.Win)
            {
                // Registers with the gate at queue time, so the gate label can already show the
                // ball due first.
                last.Gate.NewIncoming(this);
                // Runs after the last nail segment finishes.
                Path.Action(() =>
                {
                    last.Gate.SendWin(this);
                    Model.Get<GameLogic>("GameLogicInstance").AddWinAmount(StoredWinAmount);
                    gameObject.SetActive(false);
                    Model.Dec("ActiveBallsCount", 1);
                });
            }
            else
            {
                // The last nail needs an Out neighbour going BottomLeft or BottomRight, since
                // First throws when none matches.
                var outDir = last.Nail.Near.First(x => x.Type == PathItem.Types.Out && (x.Dir == PathItem.Dirs.BottomLeft || x.Dir == PathItem.Dirs.BottomRight)).Dir;
                SendOut(last.Nail, outDir);
            }
        }

        /// <summary>
        /// Queues the move from path[currentPathID] to path[currentPathID + 1]. If the ball goes
        /// down-right, the nail to its right exists, and the following step turns back left (or the
        /// mirror case), a bounce is used 2 times in 3, because Random.Range(0, 3) returns 0, 1 or
        /// 2. Otherwise a plain arc is queued.
        /// </summary>
        public void QueueNextPart(int currentPathID)
        {
            // First throws if Near has no entry in the requested direction; the null check covers
            // an entry without a nail.
            if (path.Length > currentPathID + 2 && path[currentPathID + 1].Dir == PathItem.Dirs.BottomRight &&
                path[currentPathID].Nail.Near.First(x => x.Dir == PathItem.Dirs.Right).Nail != null &&
                (path[currentPathID + 2].Dir == PathItem.Dirs.BottomLeft || path[currentPathID + 2].Dir == PathItem.Dirs.Left))
            {
                if (UnityEngine.Random.Range(0, 3) > 0)
                {
                    AddBouncePart(currentPathID);
                    return;
                }
            }
            else if (path.Length > currentPathID + 2 && path[currentPathID + 1].Dir == PathItem.Dirs.BottomLeft &&
                path[currentPathID].Nail.Near.First(x => x.Dir == PathItem.Dirs.Left).Nail != null &&
                (path[currentPathID + 2].Dir == PathItem.Dirs.BottomRight || path[currentPathID + 2].Dir == PathItem.Dirs.Right))
            {
                if (UnityEngine.Random.Range(0, 3) > 0)
                {
                    AddBouncePart(currentPathID);
                    return;
                }
            }

            Nail from = path[currentPathID].Nail;
            Nail to = path[currentPathID + 1].Nail;
            var dir = path[currentPathID + 1].Dir;

            AnimationPart srcPart = (dir == PathItem.Dirs.Right) ? SideParts[UnityEngine.Random.Range(0, SideParts.Length)] :
                (dir == PathItem.Dirs.Left) ? SideParts[UnityEngine.Random.Range(0, SideParts.Length)] : DownParts[UnityEngine.Random.Range(0, DownParts.Length)];

            float dur = srcPart.Duration;

            // Jitter of ±10 %: a 0.4 s part becomes 0.36 to 0.44 s.
            durationList.Add(dur * UnityEngine.Random.Range(0.9f, 1.1f));

            // The action runs when the previous segment ends, so startPos is wherever the ball
            // actually stopped. The tween then runs t from 0 to 1 over the stored duration.
            EasingPath.EasingLinear(Path.Action(() =>
            {
                CurrentPathPlace = currentPathID;
                // Hit is called on the nail being left, at the moment the segment starts.
                from.Hit();
                startPos = transform.position;
                endPos = to.GetTopHitPos();

                if (path.Length > currentPathID + 2)
                {
                    var nextDir = path[currentPathID + 2].Dir;
                    endPos = (nextDir == PathItem.Dirs.Right) ? to.GetRandomRightHitPos() : (nextDir == PathItem.Dirs.BottomRight) ? to.GetRandomRightHitPos()
                        : (nextDir == PathItem.Dirs.BottomLeft) ? to.GetRandomLeftHitPos() : (nextDir == PathItem.Dirs.Left) ? to.GetRandomLeftHitPos() : to.GetTopHitPos();
                }
                
                midPoint = new Vector3(Mathf.Lerp(startPos.x, endPos.x, srcPart.MidpointX_Normalized), startPos.y + srcPart.MidpointY);

                // Rightward moves get a negative speed, so a draw of 20 becomes -20 for
                // BottomRight.
                rotationSpeed = UnityEngine.Random.Range(MinRotation, MaxRotation);
                if (dir == PathItem.Dirs.Right || dir == PathItem.Dirs.BottomRight || dir == PathItem.Dirs.TopRight) rotationSpeed *= -1f;
            }), durationList[currentPathID], 0, 1, t =>
            {
                transform.position = QuadraticBezierLerp(startPos, midPoint, endPos, t);
            });
        }

        /// <summary>
        /// Splits one segment into two tweens. The first 55 % of the duration arcs into the side of
        /// the neighbour nail, then 45 % arcs from there onto the target nail. For example, 0.5 s
        /// gives 0.275 s and then 0.225 s. Like QueueNextPart, it adds exactly one durationList
        /// entry so indices stay aligned.
        /// </summary>
        public void AddBouncePart(int currentPathID)
        {
            Nail from = path[currentPathID].Nail;
            Nail to = path[currentPathID + 1].Nail;
            var dir = path[currentPathID + 1].Dir;
            // From QueueNextPart only BottomRight and BottomLeft arrive here; any direction other
            // than BottomRight picks the Left neighbour.
            Nail bounceTarget = (dir == PathItem.Dirs.BottomRight) ? path[currentPathID].Nail.Near.First(x => x.Dir == PathItem.Dirs.Right).Nail :
                path[currentPathID].Nail.Near.First(x => x.Dir == PathItem.Dirs.Left).Nail;
            AnimationPart srcPart = BouncePart;
            float dur = srcPart.Duration;
            
            durationList.Add(dur * UnityEngine.Random.Range(0.9f, 1.1f));

            EasingPath.EasingLinear(EasingPath.EasingLinear(Path.Action(() =>
            {
                CurrentPathPlace = currentPathID;
                from.Hit();
                startPos = transform.position;
                
                if(dir == PathItem.Dirs.BottomRight)
                    endPos = bounceTarget.GetLeftSideBouncePos();
                else
                    endPos = bounceTarget.GetRightSideBouncePos();

                midPoint = new Vector3(Mathf.Lerp(startPos.x, endPos.x, srcPart.MidpointX_Normalized), startPos.y + srcPart.MidpointY);
                
                rotationSpeed = UnityEngine.Random.Range(MinRotation, MaxRotation);
                if (dir == PathItem.Dirs.Right || dir == PathItem.Dirs.BottomRight || dir == PathItem.Dirs.TopRight) rotationSpeed *= -1f;
            }), durationList[currentPathID]*0.55f, 0, 1, t =>
            {
                transform.position = QuadraticBezierLerp(startPos, midPoint, endPos, t);
            }).Action(() =>
            {
                rotationSpeed *= -1f;
                bounceTarget.Hit();
                // The second half starts from wherever the first half left the ball.
                startPos = transform.position;
                endPos = to.GetTopHitPos();

                if (path.Length > currentPathID + 2)
                {
                    var nextDir = path[currentPathID + 2].Dir;
                    endPos = (nextDir == PathItem.Dirs.Right) ? to.GetRandomRightHitPos() : (nextDir == PathItem.Dirs.BottomRight) ? to.GetRandomRightHitPos()
                        : (nextDir == PathItem.Dirs.BottomLeft) ? to.GetRandomLeftHitPos() : (nextDir == PathItem.Dirs.Left) ? to.GetRandomLeftHitPos() : to.GetTopHitPos();
                }

                // Reads the same srcPart, so its midpoint ranges are sampled afresh for this arc.
                midPoint = new Vector3(Mathf.Lerp(startPos.x, endPos.x, srcPart.MidpointX_Normalized), startPos.y + srcPart.MidpointY);

                rotationSpeed = UnityEngine.Random.Range(MinRotation, MaxRotation);
                if (dir == PathItem.Dirs.Right || dir == PathItem.Dirs.BottomRight || dir == PathItem.Dirs.TopRight) rotationSpeed *= -1f;
            }), durationList[currentPathID] * 0.45f, 0, 1, t =>
            {
                transform.position = QuadraticBezierLerp(startPos, midPoint, endPos, t);
            });
        }

        /// <summary>
        /// Queues the final fall past the board: 3 units sideways and 50 units down over 1.5 to 1.8
        /// s, then deactivates the ball. Only BottomLeft, Left and TopLeft move left; every other
        /// value moves right.
        /// </summary>
        public void SendOut(Nail from, PathItem.Dirs outDir)
        {
            var srcPart = DownParts[UnityEngine.Random.Range(0, DownParts.Length)];
            bool outSent = false;

            EasingPath.EasingLinear(Path.Action(() =>
            {
                // The ball stops counting as active when the fall begins, not when it ends.
                Model.Dec("ActiveBallsCount", 1);
                from.Hit();
                startPos = transform.position;

                var xOff = 3f;
                var targetY = 50f;
                endPos = outDir == PathItem.Dirs.BottomLeft ? new Vector3(startPos.x - xOff, startPos.y - targetY)
                : outDir == PathItem.Dirs.Left ? new Vector3(startPos.x - xOff, startPos.y - targetY)
                    : outDir == PathItem.Dirs.TopLeft ? new Vector3(startPos.x - xOff, startPos.y - targetY) : new Vector3(startPos.x + xOff, startPos.y - targetY);

                midPoint = new Vector3(Mathf.Lerp(startPos.x, endPos.x, srcPart.MidpointX_Normalized), startPos.y + srcPart.MidpointY);

                rotationSpeed = UnityEngine.Random.Range(MinRotation, MaxRotation);
                if (outDir == PathItem.Dirs.Right || outDir == PathItem.Dirs.BottomRight || outDir == PathItem.Dirs.TopRight) rotationSpeed *= -1f;
            }), UnityEngine.Random.Range(1.5f, 1.8f), 0, 1, t =>
            {
                // Raises the out hint once, just after 10 % of the fall; outSent is captured per
                // call. The side comes from the sign of the anchored x, so the ball needs a
                // RectTransform.
                if (!outSent && t > 0.1f)
                {
                    outSent = true;

                    if (GetComponent<RectTransform>().anchoredPosition.x > 0) Model.EventManager.Invoke("OutR_UI", transform.position);
                    else Model.EventManager.Invoke("OutL_UI", transform.position);
                }
                transform.position = QuadraticBezierLerp(startPos, midPoint, endPos, t);
            }).Action(() =>
            {
                gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// At 60 fps a rotationSpeed of 20 adds 20 × 100 / 60 ≈ 33.3 degrees per frame.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (rotationSpeed != 0f)
            {
                BallRotation.rotation = Quaternion.Euler(0, 0, BallRotation.eulerAngles.z + rotationSpeed * 100 * Time.deltaTime);
            }
        }

        /// <summary>
        /// Nested Lerps evaluate a quadratic Bézier. With start (0,0), mid (2,4), end (4,0) and t
        /// 0.5, the inner Lerps give (1,2) and (3,2), and the outer Lerp gives (2,2).
        /// </summary>
        public Vector3 QuadraticBezierLerp(Vector3 start, Vector3 mid, Vector3 end, float t)
        {
            return Vector3.Lerp(Vector3.Lerp(start, mid, t), Vector3.Lerp(mid, end, t), t);
        }
    }


    /// <summary>
    /// Result of one bet, filled by BetAwaitState from the server reply and read by DropState.
    /// TargetKF and WinAmount are set only on a win, and ReceivedKfs only when the reply has a
    /// non-empty list.
    /// </summary>
    public class DropData
    {
        public ulong WinAmount;
        public ulong TargetKF;
        public bool IsWin;
        public IList<int> ReceivedKfs;
    }
}
