/*
 * Builds a headless Plinko board for player 1 from stub game objects and steps it frame by frame.
 * The constructor resets the global object list and the shared singletons, logs each UI event
 * name, then lays out nails, gates, hidden ball and hint templates and a drop point. These all sit
 * under a Board object that carries GameLogic, TowerGameFSM and GatesData. Press and Wait run the
 * stub player loop at 60 frames per second, and Status reads the model back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using SolreTec.Common.Device;
using SolreTec.MiniAppsCommon.Client;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolreTec.Plinko.Example
{
    public class Scene
    {
        public const int Rows = 7, Width = 6;
        public const float Spacing = 20;
        /// <summary>
        /// Each name gets a handler that records it in Events and prints it.
        /// </summary>
        public static readonly string[] UiEvents = { "LoadScreenIn", "InitGame", "LoadScreenOut", "AwaitingBet", "UI_ShowStartTooltip", "UI_HideAllTooltips",
            "UI_InsufficientBalance", "UI_CantLeaveToLobby", "BetWin", "BetLose", "OutL_UI", "OutR_UI", "ToLobby", "OnError" };
        public readonly List<string> Events = new List<string>();
        public readonly Model Model;
        public readonly GameLogic Logic;

        public Scene()
        {
            // The stub player loop walks this global list, so clearing it keeps an earlier Scene's
            // objects from running.
            GameObject.All.Clear();
            MainThreadContext.Instance = new MainThreadContext();
            MiniAppsGameClient.Instance = new MiniAppsGameClient();
            var scope = new GameObject("Player 1").AddComponent<BinderScopeExt>();
            scope.PlayerIndex = 1;
            Model = scope.Model;
            foreach (var name in UiEvents)
            {
                Model.EventManager.Add(name, args =>
                {
                    Events.Add(name);
                    Console.WriteLine("> " + name);
                });
            }

            var board = Child("Board", scope.transform, 0, 0);
            Logic = board.AddComponent<GameLogic>();
            board.AddComponent<TowerGameFSM>().LogicInstance = Logic;
            board.AddComponent<GatesData>().DataArray = new[] { new GatesData.Data { GateSprite = new Sprite(), LabelSprite = new Sprite(), LabelMaterial = new Material(), WinEffect1 = new Sprite(), WinEffect2 = new Sprite() } };

            var nails = new List<Nail>();
            for (int y = 0; y < Rows; y++)
            {
                // Even rows hold 6 nails and odd rows 5, so 7 rows give 24 + 15 = 39 nails.
                for (int x = 0; x < Width - y % 2; x++)
                {
                    // Rows are centred on x = 0: even rows span -50..50 and odd rows -40..40 in
                    // steps of 20, so odd rows sit half a spacing across, and row y is at -20y.
                    var nail = Child($"Nail {x},{y}", board.transform, (x - (Width - 1 - y % 2) / 2f) * Spacing, -y * Spacing).AddComponent<Nail>();
                    nail.GridPos = new Vector2Int(x, y);
                    nail.gameObject.AddComponent<Animator>();
                    nails.Add(nail);
                }
            }
            Logic.Nails = nails.ToArray();
            Logic.Gates = Enumerable.Range(0, Width - 1).Select(i => Gate(i, board.transform)).ToArray();

            var ball = Child("Ball", board.transform, 0, Spacing).AddComponent<PlinkoBall>();
            // The inactive ball is only a pool template: Get clones it and activates the copy.
            ball.gameObject.SetActive(false);
            ball.BallRotation = ball.transform;
            var part = new PlinkoBall.AnimationPart { Duration = 0.35f, MidpointYMin = 4, MidpointYMax = 8, MidpointX_NormalizedMin = 0.3f, MidpointX_NormalizedMax = 0.7f };
            ball.DownParts = ball.SideParts = new[] { part };
            ball.BouncePart = ball.StartPart = part;
            Logic.BallPool = new ObjectPool<PlinkoBall> { Template = ball };
            Logic.LeftOutPool = new OutUIPool { Template = Hint("Hint L", board.transform, -1) };
            Logic.RightOutPool = new OutUIPool { Template = Hint("Hint R", board.transform, 1) };
            Logic.DropPoint = Child("Drop point", board.transform, 0, Spacing).transform;
        }

        private static GameObject Child(string name, Transform parent, float x, float y)
        {
            var child = new GameObject(name);
            child.transform.parent = parent;
            child.transform.position = new Vector3(x, y);
            return child;
        }

        private static PlinkoGate Gate(int i, Transform board)
        {
            // Gate i sits at x = (i - 2) × 20, under the gaps of the bottom row, at y = -140.
            var gate = Child($"Gate {i}", board, (i - (Width - 2) / 2f) * Spacing, -Rows * Spacing).AddComponent<PlinkoGate>();
            gate.Anima = gate.gameObject.AddComponent<Animator>();
            // One Image fills all four image fields, and the gate's own Nail, which is not in
            // Logic.Nails, serves as its RelatedNail.
            gate.GateImage = gate.WinLabel = gate.WinEffect1 = gate.WinEffect2 = gate.gameObject.AddComponent<Image>();
            gate.WinText = gate.gameObject.AddComponent<TextMeshProUGUI>();
            gate.RelatedNail = gate.gameObject.AddComponent<Nail>();
            return gate;
        }

        private static OutUIHint Hint(string name, Transform board, int side)
        {
            // Hints sit at x = ±(3 + 1) × 20 = ±80 and start inactive as pool templates.
            var hint = Child(name, board, side * (Width / 2f + 1) * Spacing, 0);
            hint.AddComponent<Animator>();
            hint.SetActive(false);
            return hint.AddComponent<OutUIHint>();
        }

        public void Press(ECustomInputCode input)
        {
            Model.EventManager.Invoke("OnPlayerInputEvent", input, EButtonMode.Down);
            // Inputs ordered before ScrollMoveUp also get Up, as a full press, while ScrollMoveUp
            // and later values get Down only; one 1/60 s frame then runs.
            if (input < ECustomInputCode.ScrollMoveUp) Model.EventManager.Invoke("OnPlayerInputEvent", input, EButtonMode.Up);
            PlayerLoop.RunFrame(1 / 60f);
        }

        public void Wait(float seconds)
        {
            // Runs ceil(seconds × 60) frames: 0.5 gives 30, 0.01 gives 1, and zero or less gives
            // none.
            for (int i = 0; i < seconds * 60; i++)
            {
                PlayerLoop.RunFrame(1 / 60f);
            }
        }

        public string Status()
        {
            return $"balance {Model.Get<ulong>("BalanceValue", 0)} | shown {Model.Get<ulong>("ViewBalance", 0)} | bet {Model.Get<ulong>("BetValue", 0)} | win {Model.Get<ulong>("WinAmount", 0)}"
                + $" | balls {Model.GetInt("ActiveBallsCount", 0)} | gates {string.Join(" ", Logic.Gates.Select(g => g.WinText.text))}";
        }
    }
}
