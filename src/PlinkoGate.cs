/*
 * Drives one gate's multiplier label and win animation. Balls heading for the gate register
 * through NewIncoming and are kept sorted by ETA, so RedrawNextKF can show the multiplier of the
 * ball due first, or TrueKF when none is coming. SendWin shows the arriving ball's multiplier,
 * plays the "Win" trigger and removes the ball from the list. Redraw, bound to "RedrawGates",
 * reloads the gate's sprites and material by GateType and then refreshes the label.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolreTec.Plinko
{
    public class PlinkoGate : Binder
    {
        public List<PlinkoBall> IncomingBalls;
        public ulong DisplayKF;
        public ulong TrueKF;

        [Space(5)]
        public Nail RelatedNail;
        public int GateType;

        public Animator Anima;

        [Space(5)]
        public Image GateImage;
        public Image WinLabel;
        public TextMeshProUGUI WinText;

        [Space(5)]
        public Image WinEffect1;
        public Image WinEffect2;

        public ParticleSystem WinParticles;
        public ParticleSystem CoinsPS;

        protected override void BindOnStart()
        {
            AutoBind("RedrawGates", Redraw);
            // The list is created at bind time, which must come before any NewIncoming call.
            IncomingBalls = new List<PlinkoBall>();
        }

        public void NewIncoming(PlinkoBall ball)
        {
            IncomingBalls.Add(ball);
            SortByArriveTime();
        }

        public void SendWin(PlinkoBall ball)
        {
            // Stops a running label tween so it cannot overwrite the winning value.
            Path?.StopPath();
            WinText.text = $"{ball.StoredKF*0.01:F2}x";
            Anima.SetTrigger("Win");

            IncomingBalls.Remove(ball);
            SortByArriveTime();
        }

        /// <summary>
        /// ETA shrinks as balls advance, so the order is only a snapshot taken at each add or
        /// remove.
        /// </summary>
        public void SortByArriveTime() => IncomingBalls.Sort((a, b) => a.ETA.CompareTo(b.ETA));

        public void Redraw()
        {
            // GateType is an index into the shared GatesDataArray.
            GatesData.Data gateData = Model.Get<GatesData.Data[]>("GatesDataArray")[GateType];
            GateImage.sprite = gateData.GateSprite;
            WinLabel.sprite = gateData.LabelSprite;
            WinText.fontMaterial = gateData.LabelMaterial;
            WinEffect1.sprite = gateData.WinEffect1;
            WinEffect2.sprite = gateData.WinEffect2;

            RedrawNextKF();
        }

        public void PlayPS()
        {
            WinParticles.Play();
            if (CoinsPS != null)
            {
                CoinsPS.transform.position = transform.position;
                CoinsPS.Play();
            }
        }

        public void RedrawNextKF()
        {
            if (IncomingBalls.Count == 0) { ChangeKF(TrueKF); return; }

            ChangeKF(IncomingBalls[0].StoredKF);
        }

        /// <summary>
        /// Values are hundredths: tweening 100 to 250 over 0.3 s shows 1.00x rising to 2.50x. The
        /// cast truncates the intermediate floats, and the final action sets the exact target.
        /// </summary>
        public void ChangeKF(ulong newVal)
        {
            if(newVal == DisplayKF) { WinText.text = $"{DisplayKF*0.01:F2}x"; return; }
            

            Path?.StopPath();
            Path = EasingPath.EasingLinear(CPath.Create(), 0.3f, DisplayKF, newVal, t =>
            {
                DisplayKF = (ulong)t;
                WinText.text = $"{DisplayKF*0.01:F2}x";
            }).Action(() =>
            {
                DisplayKF = newVal;
                WinText.text = $"{DisplayKF*0.01:F2}x";
            });
        }
    }
}
