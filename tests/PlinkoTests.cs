/*
 * Drives the Plinko game end to end. Each test builds a Scene, moves its clock forward with Wait,
 * and sends cabinet buttons with Press or raw model events. It then checks the scene's ordered
 * event log, model values such as BetValue and ViewBalance, the active balls and the gate texts.
 * The server is the static MiniAppsGameClient.Instance, so Start seeds its Random together with
 * Unity's and lets a test edit its balances, bets or kfs before the game asks for info. Outcomes
 * therefore repeat for a given seed: seed 1 gives a win at kf 1000, and seed 0 gives a loss.
 */
using System;
using System.Linq;
using SolreTec.Common.Device;
using SolreTec.MiniAppsCommon.Client;
using SolreTec.Plinko.Example;
using UnityEngine;
using Xunit;

namespace SolreTec.Plinko.Tests
{
    public class PlinkoTests
    {
        /// <summary>
        /// Both random sources get the same seed so server outcomes and ball paths repeat. The
        /// one-second wait covers the info request made after half a second, so the game is
        /// awaiting a bet when Start returns.
        /// </summary>
        private static Scene Start(int seed = 1, Action<MiniAppsGameClient> server = null)
        {
            UnityEngine.Random.InitState(seed);
            var scene = new Scene();
            MiniAppsGameClient.Instance.Random = new System.Random(seed);
            server?.Invoke(MiniAppsGameClient.Instance);
            scene.Wait(1);
            return scene;
        }

        /// <summary>
        /// Only active objects that carry a PlinkoBall are counted, so balls that are no longer
        /// active drop out of the result.
        /// </summary>
        private static PlinkoBall[] Balls() => GameObject.All.Where(g => g.activeSelf).Select(g => g.transform.GetComponent<PlinkoBall>()).Where(b => b != null).ToArray();

        /// <summary>
        /// One text per gate, in gate order, for example "10.00x" for kf 1000.
        /// </summary>
        private static string[] Texts(Scene scene) => scene.Logic.Gates.Select(g => g.WinText.text).ToArray();

        [Fact]
        public void StartRequestsInfoAfterHalfASecondAndAwaitsABet()
        {
            // A plain Scene is used instead of Start so the half-second delay before the info
            // request can be seen: at 0.4 s only the load screen has come in.
            var scene = new Scene();
            scene.Wait(0.4f);
            Assert.Equal(new[] { "LoadScreenIn" }, scene.Events);
            scene.Wait(0.6f);
            Assert.Equal(new[] { "LoadScreenIn", "InitGame", "LoadScreenOut", "AwaitingBet", "UI_ShowStartTooltip" }, scene.Events);
            // The server starts place 1 at 1000 and offers bets 10, 20, 50 and 100, of which the
            // first is chosen. Each kf is shown as kf / 100 with two decimals, so 300 gives
            // "3.00x".
            Assert.Equal(1000UL, scene.Model.Get<ulong>("ViewBalance"));
            Assert.Equal(10UL, scene.Model.Get<ulong>("BetValue"));
            Assert.Equal(new[] { "10.00x", "3.00x", "0.50x", "1.50x", "10.00x" }, Texts(scene));
        }

        [Theory]
        [InlineData("off", "ToLobby")]
        [InlineData("bets", "OnError")]
        [InlineData("kfs", "OnError")]
        public void InitLeavesWhenTheGameIsOffOrInfoLacksBetsOrKfs(string fault, string state)
        {
            // Settings.Model.GetBool reads PlinkoOff from the environment with bool.TryParse, so
            // "true" switches the game off and null leaves the default. The variable is cleared
            // again right after Start so later tests run with the game on.
            Environment.SetEnvironmentVariable("PlinkoOff", fault == "off" ? "true" : null);
            var scene = Start(1, s =>
            {
                // Emptying either list leaves the info response without bets or kfs, which must
                // send the game to OnError instead of awaiting a bet.
                if (fault == "bets") s.Bets.Clear();
                if (fault == "kfs") s.Kfs.Clear();
            });
            Environment.SetEnvironmentVariable("PlinkoOff", null);
            Assert.Equal(state, scene.Events.Last());
            Assert.DoesNotContain("AwaitingBet", scene.Events);
        }

        [Fact]
        public void BetChoiceStaysInsideTheList()
        {
            var scene = Start();
            // SecondButton steps one place along bets 10, 20, 50, 100, from index 0 to index 1,
            // which holds 20.
            scene.Press(ECustomInputCode.SecondButton);
            Assert.Equal(20UL, scene.Model.Get<ulong>("BetValue"));
            // Four steps up from index 1 would reach 5, but the index stays at the last place, 3,
            // giving 100. Likewise four steps down from 50 stop at index 0, giving 10.
            for (int i = 0; i < 4; i++) scene.Press(ECustomInputCode.ScrollMoveUp);
            Assert.Equal(100UL, scene.Model.Get<ulong>("BetValue"));
            scene.Press(ECustomInputCode.ScrollMoveDown);
            Assert.Equal(50UL, scene.Model.Get<ulong>("BetValue"));
            for (int i = 0; i < 4; i++) scene.Press(ECustomInputCode.ScrollMoveDown);
            Assert.Equal(10UL, scene.Model.Get<ulong>("BetValue"));
        }

        [Fact]
        public void DropPullsTheBetAndAwaitsTheNextWhileTheBallFalls()
        {
            var scene = Start();
            scene.Press(ECustomInputCode.SecondButton);
            scene.Press(ECustomInputCode.PrimaryButton);
            // The bet of 20 takes the shown balance to 1000 - 20 = 980 at once; any win is added
            // only when the ball lands.
            Assert.Equal(980UL, scene.Model.Get<ulong>("ViewBalance"));
            Assert.Contains(scene.Events, e => e == "BetWin" || e == "BetLose");
            // The outcome event comes before AwaitingBet, so a second bet can be placed while the
            // first ball is still falling, giving two balls and 980 - 20 = 960.
            Assert.Equal("AwaitingBet", scene.Events[^2]);
            scene.Press(ECustomInputCode.PrimaryButton);
            Assert.Equal(2, Balls().Length);
            Assert.Equal(960UL, scene.Model.Get<ulong>("ViewBalance"));
        }

        [Fact]
        public void PrimaryButtonSendsNothingOverTheBalanceOrWhileAPullIsUnderWay()
        {
            // With 15 on the server, a bet of 20 must be refused on the client: the
            // insufficient-balance event fires and the server balance stays at 15.
            var scene = Start(1, s => s.Balances[1] = 15);
            scene.Press(ECustomInputCode.SecondButton);
            scene.Press(ECustomInputCode.PrimaryButton);
            Assert.Contains("UI_InsufficientBalance", scene.Events);
            Assert.Equal(15UL, MiniAppsGameClient.Instance.Balances[1]);

            // Scrolling down returns the bet to 10. Two Up events in a row with no time between
            // them must start only one pull, so one ball falls and 15 - 10 = 5 stays shown.
            scene.Press(ECustomInputCode.ScrollMoveDown);
            scene.Model.EventManager.Invoke("OnPlayerInputEvent", ECustomInputCode.PrimaryButton, EButtonMode.Up);
            scene.Model.EventManager.Invoke("OnPlayerInputEvent", ECustomInputCode.PrimaryButton, EButtonMode.Up);
            scene.Wait(0.1f);
            Assert.Single(Balls());
            Assert.Equal(5UL, scene.Model.Get<ulong>("ViewBalance"));
        }

        [Fact]
        public void WinHitsThePathAndLandsInTheGateOfItsKf()
        {
            var scene = Start(1);
            scene.Press(ECustomInputCode.PrimaryButton);
            var ball = Balls().Single();
            // The last path item is the gate. Gates 0 and 4 both carry kf 1000, so either one may
            // be the target.
            var gate = ball.path[^1].Gate;
            Assert.Equal(1000UL, ball.StoredKF);
            Assert.Contains(Array.IndexOf(scene.Logic.Gates, gate), new[] { 0, 4 });
            // Nothing is credited before the ball lands.
            Assert.Equal(0UL, scene.Model.Get<ulong>("WinAmount"));
            // Eighty samples 0.05 s apart cover 4 s. The ball must pass through every path place
            // from 0 up to length - 2; the last index, the gate, never appears as a place.
            var places = new int[80];
            for (int i = 0; i < 80; i++)
            {
                scene.Wait(0.05f);
                places[i] = ball.CurrentPathPlace;
            }
            Assert.Equal(Enumerable.Range(0, ball.path.Length - 1), places.Distinct());
            Assert.Equal("10.00x", gate.WinText.text);
            Assert.Contains("Win", gate.Anima.Triggers);
            Assert.All(ball.path.SkipLast(1), p => Assert.Contains("Hit", p.Nail.GetComponent<Animator>().Triggers));
            // The win is 10 * 1000 / 100 = 100, and the balance becomes 1000 - 10 + 100 = 1090.
            Assert.Equal(100UL, scene.Model.Get<ulong>("WinAmount"));
            Assert.Equal(1090UL, scene.Model.Get<ulong>("ViewBalance"));
        }

        [Fact]
        public void LossFallsOffItsSideAtTheHeightWhereItsPathLeaves()
        {
            var scene = Start(0);
            scene.Press(ECustomInputCode.PrimaryButton);
            var last = Balls().Single().path[^1].Nail;
            // The last nail of a losing path must have an Out link on its own edge: BottomLeft for
            // column 0 and BottomRight otherwise.
            Assert.Contains(last.Near, i => i.Type == PathItem.Types.Out && i.Dir == (last.GridPos.x == 0 ? PathItem.Dirs.BottomLeft : PathItem.Dirs.BottomRight));
            scene.Wait(4);
            // The side follows the sign of the last nail's world x. That side's hint must appear
            // within half a nail spacing of the nail's height.
            var side = last.transform.position.x < 0 ? "L" : "R";
            Assert.Contains("Out" + side + "_UI", scene.Events);
            var hint = GameObject.All.Single(g => g.activeSelf && g.name == "Hint " + side).transform;
            Assert.InRange(hint.position.y, last.transform.position.y - Scene.Spacing / 2, last.transform.position.y + Scene.Spacing / 2);
            Assert.Contains("Play", hint.GetComponent<Animator>().Triggers);
            Assert.Empty(Balls());
        }

        [Fact]
        public void GatesShowNewKfsButTheKfOfABallOnItsWay()
        {
            var scene = Start(3);
            scene.Press(ECustomInputCode.PrimaryButton);
            // The pull also makes the server shuffle its kfs. The target gate must keep showing
            // 1.50x, the kf of the ball on its way to it, while every other gate shows its new kf.
            // The target's own new kf must differ from 150.
            var target = Balls().Single().path[^1].Gate;
            scene.Wait(0.5f);
            Assert.Equal(scene.Logic.Gates.Select(g => g == target ? "1.50x" : $"{g.TrueKF * 0.01:F2}x"), Texts(scene));
            Assert.NotEqual(150UL, target.TrueKF);
        }

        [Fact]
        public void GateShowsTheKfOfTheFirstArrivingBall()
        {
            // Seed 518 sends both balls to one gate, with the second ball arriving first. At 0.5 s
            // the gate shows 0.50x. Once both balls have landed it shows 10.00x, with one trigger
            // per ball.
            var scene = Start(518);
            scene.Press(ECustomInputCode.PrimaryButton);
            scene.Press(ECustomInputCode.PrimaryButton);
            var balls = Balls();
            var gate = balls[0].path[^1].Gate;
            Assert.Same(gate, balls[1].path[^1].Gate);
            Assert.True(balls[1].ETA < balls[0].ETA);
            scene.Wait(0.5f);
            Assert.Equal("0.50x", gate.WinText.text);
            scene.Wait(4);
            Assert.Equal("10.00x", gate.WinText.text);
            Assert.Equal(2, gate.Anima.Triggers.Count);
        }

        [Fact]
        public void DoubleButtonLeavesToLobbyOnlyWithNoBallFalling()
        {
            var scene = Start();
            scene.Press(ECustomInputCode.PrimaryButton);
            // While a ball is falling, DoubleButton only raises the can't-leave notice. Once the
            // ball has landed after 4 s, the same press moves the game to ToLobby.
            scene.Press(ECustomInputCode.DoubleButton);
            Assert.Contains("UI_CantLeaveToLobby", scene.Events);
            Assert.DoesNotContain("ToLobby", scene.Events);
            scene.Wait(4);
            scene.Press(ECustomInputCode.DoubleButton);
            Assert.Equal("ToLobby", scene.Events.Last());
        }

        [Fact]
        public void PullRefusedByTheServerGoesToOnError()
        {
            var scene = Start();
            // The server balance is cut after the client has seen 1000. The bet of 10 therefore
            // passes the client check, but the server answers with an error, which must lead to
            // OnError with no ball.
            MiniAppsGameClient.Instance.Balances[1] = 5;
            scene.Press(ECustomInputCode.PrimaryButton);
            Assert.Equal("OnError", scene.Events.Last());
            Assert.Empty(Balls());
        }

        [Fact]
        public void BoardLinksRowEndsOpenSidesAndGatesUnderTheBottomRow()
        {
            var logic = Start().Logic;
            // GridPos holds the column x and the row y, where row 0 is the row every path starts
            // on. Out links lead off the board and Win links lead into a gate.
            Nail At(int x, int y) => logic.Nails.Single(n => n.GridPos.x == x && n.GridPos.y == y);
            PathItem Item(int x, int y, PathItem.Dirs dir) => At(x, y).Near.Single(i => i.Dir == dir);
            // The ends of row 0, columns 0 and 5, have no nail beside them.
            Assert.Null(Item(0, 0, PathItem.Dirs.Left).Nail);
            Assert.Null(Item(5, 0, PathItem.Dirs.Right).Nail);
            // Some row ends open to the side, such as (0,4) down-left and (5,2) down-right. Others
            // link down instead: (0,1) and (4,1) reach the end nails of row 2. The whole board has
            // eight Out links.
            Assert.Equal(PathItem.Types.Out, Item(0, 4, PathItem.Dirs.BottomLeft).Type);
            Assert.Equal(PathItem.Types.Out, Item(5, 2, PathItem.Dirs.BottomRight).Type);
            Assert.Same(At(0, 2), Item(0, 1, PathItem.Dirs.BottomLeft).Nail);
            Assert.Same(At(5, 2), Item(4, 1, PathItem.Dirs.BottomRight).Nail);
            // A bottom-row link into a gate is a Win item that names both the gate and the gate's
            // related nail, for example (2,6) down-left into gate 1.
            var win = Item(2, 6, PathItem.Dirs.BottomLeft);
            Assert.Equal(PathItem.Types.Win, win.Type);
            Assert.Same(logic.Gates[1], win.Gate);
            Assert.Same(logic.Gates[1].RelatedNail, win.Nail);
            Assert.Equal(PathItem.Types.Out, Item(5, 6, PathItem.Dirs.BottomRight).Type);
            Assert.Equal(8, logic.Nails.Sum(n => n.Near.Count(i => i.Type == PathItem.Types.Out)));
        }

        [Fact]
        public void PathsRunDownLinkedNailsToTheAskedGateOrOverASide()
        {
            var scene = Start();
            for (int i = 0; i < 20; i++)
            {
                var win = i % 2 == 0;
                // Setting the drop data and firing the outcome event directly bypasses the server.
                // Wins ask for kf 300, which sits on gate 1 because no pull has shuffled the kfs.
                scene.Model.Set("PlinkoBallDropData", new DropData { IsWin = win, TargetKF = 300 });
                scene.Model.EventManager.Invoke(win ? "BetWin" : "BetLose");
                var path = Balls().Last().path;
                Assert.Equal(0, path[0].Nail.GridPos.y);
                // Each step must be one of the previous nail's links, and a loss must end on a
                // nail that has an Out link.
                for (int p = 1; p < path.Length; p++) Assert.Contains(path[p], path[p - 1].Nail.Near);
                if (win) Assert.Same(scene.Logic.Gates[1], path[^1].Gate);
                else Assert.Contains(path[^1].Nail.Near, n => n.Type == PathItem.Types.Out);
            }
        }
    }
}
