// Stand-in for uGUIPanelManager (the uGUI panel manager plug-in): uGUIManager, uGUIManagedPanel and
// PanelStateSettings. Built into the game's assembly for the game's PanelState. Panels are found by their
// GameObject's name. Show activates a panel (a scene may hold it inactive); Hide leaves it active, as the
// plug-in only moves a hidden panel to its Hide state's place. With a transition the panel is ToggleIn (or
// ToggleOut) for TransitionSeconds first, then enters the state and raises that state's callAfterEnterState.
// Nothing moves on screen.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace uGUIPanelManager
{
    /// <summary>One state of a panel as the inspector sets it (stateTransform[0] is Show, [1] is Hide).</summary>
    [Serializable]
    public class PanelStateSettings
    {
        /// <summary>Raised when the panel has entered this state.</summary>
        public UnityEvent callAfterEnterState = new UnityEvent();
    }

    public class uGUIManagedPanel : MonoBehaviour
    {
        /// <summary>The panel's state; the inspector's value is its start state, applied when the manager finds the panel.</summary>
        public PanelState panelState = PanelState.Show;
        /// <summary>The settings of each state: [0] Show, [1] Hide.</summary>
        public PanelStateSettings[] stateTransform = { new PanelStateSettings(), new PanelStateSettings() };

        float transitionLeft;

        internal bool IsMoving
        {
            get { return panelState == PanelState.ToggleIn || panelState == PanelState.ToggleOut; }
        }

        /// <summary>Shows (activates) or hides the panel, at once or through ToggleIn/ToggleOut; a panel already there or going there is left alone.</summary>
        internal void GoTo(bool show, bool animate)
        {
            var target = show ? PanelState.Show : PanelState.Hide;
            var moving = show ? PanelState.ToggleIn : PanelState.ToggleOut;
            if (panelState == target || panelState == moving) return;
            if (show) gameObject.SetActive(true);
            panelState = moving;
            transitionLeft = animate ? uGUIManager.TransitionSeconds : 0f;
            if (!animate) Step(0f);
        }

        /// <summary>Advances a transition; at its end the panel enters its state and the state's callback runs.</summary>
        internal void Step(float dt)
        {
            if (!IsMoving) return;
            transitionLeft -= dt;
            if (transitionLeft > 0f) return;
            bool show = panelState == PanelState.ToggleIn;
            panelState = show ? PanelState.Show : PanelState.Hide;
            int index = show ? 0 : 1;
            if (stateTransform != null && index < stateTransform.Length && stateTransform[index] != null)
            {
                stateTransform[index].callAfterEnterState.Invoke();
            }
        }
    }

    public class uGUIManager : MonoBehaviour
    {
        /// <summary>How long a panel's transition (ToggleIn, ToggleOut) lasts in the stand-in.</summary>
        public const float TransitionSeconds = 0.25f;

        public static uGUIManager instance;

        /// <summary>The panels the manager knows (the inspector's list and those SearchPaneles found).</summary>
        public List<uGUIManagedPanel> managedPanels = new List<uGUIManagedPanel>();

        /// <summary>True while any panel is in a transition.</summary>
        public bool atleastonepanelismoving
        {
            get { return managedPanels.Any(p => p != null && p.IsMoving); }
        }

        void Awake()
        {
            instance = this;
            SearchPaneles();
        }

        void Update()
        {
            foreach (var panel in managedPanels.ToArray())
            {
                if (panel != null) panel.Step(Time.unscaledDeltaTime);
            }
        }

        /// <summary>
        /// Adds every uGUIManagedPanel of this scene and the active one, inactive ones too, to managedPanels;
        /// a panel new to the list is put in its start state (Show or ToggleIn: Show; Hide or ToggleOut: Hide).
        /// </summary>
        public void SearchPaneles()
        {
            managedPanels.RemoveAll(p => p == null);
            var roots = gameObject.scene.GetRootGameObjects().Concat(SceneManager.GetActiveScene().GetRootGameObjects()).Distinct();
            foreach (var panel in roots.SelectMany(r => r.GetComponentsInChildren<uGUIManagedPanel>(true)))
            {
                if (managedPanels.Contains(panel)) continue;
                managedPanels.Add(panel);
                bool show = panel.panelState == PanelState.Show || panel.panelState == PanelState.ToggleIn;
                panel.panelState = show ? PanelState.Show : PanelState.Hide;
            }
        }

        /// <summary>The known panel whose GameObject has that name, or null.</summary>
        public uGUIManagedPanel FindPanelInst(string panelName)
        {
            return managedPanels.FirstOrDefault(p => p != null && p.gameObject.name == panelName);
        }

        public static void SetPanelState(string panelName, PanelState state)
        {
            instance.SetPanelStateInst(panelName, state);
        }

        /// <summary>
        /// Show (or ToggleIn) shows the named panel, Hide (or ToggleOut) hides it; animate runs the transition.
        /// The two flags after it are the plug-in's display options; nothing is drawn, so they change nothing.
        /// </summary>
        public void SetPanelStateInst(string panelName, PanelState state, bool animate = true, bool option1 = false, bool option2 = false)
        {
            var panel = FindPanelInst(panelName);
            if (panel == null)
            {
                Debug.LogWarning("uGUIManager: no panel named " + panelName);
                return;
            }
            panel.GoTo(state == PanelState.Show || state == PanelState.ToggleIn, animate);
        }

        public void ShowPanelInst(string panelName, bool animate, bool option1, bool option2 = false)
        {
            SetPanelStateInst(panelName, PanelState.Show, animate, option1, option2);
        }

        public void HidePanelInst(string panelName, bool animate, bool option1)
        {
            SetPanelStateInst(panelName, PanelState.Hide, animate, option1);
        }

        /// <summary>Hides every known panel but the one named exceptPanelName ("" for none); the int is a further filter the callers leave off (-1).</summary>
        public void HideAllPanels(string exceptPanelName, int option)
        {
            foreach (var panel in managedPanels.ToArray())
            {
                if (panel != null && panel.gameObject.name != exceptPanelName) panel.GoTo(false, true);
            }
        }
    }
}
