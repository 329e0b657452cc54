/*
 * Builds and runs the per-player state machine. The nearest BinderScopeExt above this object
 * supplies the player index and the model. Start replaces any old FSM, registers the four game
 * states plus the lobby and error states, publishes GameLogicInstance and starts in Init. Update
 * then advances the FSM every frame.
 */
using System;
using SolreTec.Plinko.States;
using UnityEngine;
using UnityEngine.UI;
using SolreTec.MiniAppsCommon.Client;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using SolreTec.Common.Device;

namespace SolreTec.Plinko
{
    public class TowerGameFSM : MonoBehaviour
    {
        #region ComponentLogic

        [NonSerialized] private BinderScopeExt m_scope;
        /// <summary>
        /// Looked up once and cached; it stays null if no ancestor has one, and Start rejects that
        /// case.
        /// </summary>
        private BinderScopeExt scope
        {
            get
            {
                if (m_scope == null)
                {
                    m_scope = GetComponentInParent<BinderScopeExt>();
                }
                return m_scope;
            }
        }
        public GameLogic LogicInstance;

        #endregion

        private void Start()
        {
            if (scope == null)
                throw new ArgumentNullException("Scope for FSM of " + gameObject.name + " is not found!");

            if (TryGetComponent<Canvas>(out var c))
            {
                c.renderMode = RenderMode.ScreenSpaceCamera;
                // Uses the first Camera under the parent, including inactive ones.
                c.worldCamera = transform.parent.GetComponentInChildren<Camera>(true);
            }

            #region FSM

            // Disposes a previous FSM so it does not stay alive beside the new one.
            scope.Fsm?.Dispose();
            scope.Fsm = new FSM();

            scope.Fsm.Add(new InitState(scope.PlayerIndex, scope));
            scope.Fsm.Add(new ReadyState(scope.PlayerIndex, scope));
            scope.Fsm.Add(new BetAwaitState(scope.PlayerIndex, scope));
            scope.Fsm.Add(new DropState(scope.PlayerIndex, scope));

            scope.Fsm.Add(new CommonStates.ToLobbyState(scope.PlayerIndex, scope));
            scope.Fsm.Add(new CommonStates.OnErrorState(scope.PlayerIndex, scope));

            // Set before Start("Init") because InitState and DropState read it.
            scope.Model.Set("GameLogicInstance", LogicInstance);

            scope.Fsm.Start("Init");
            Log.Info($"Start {GetType().Name} on player {scope.PlayerIndex}");
            #endregion
        }

        private void Update()
        {
            scope.Fsm.DoUpdate(Time.deltaTime);
        }
    }
}
