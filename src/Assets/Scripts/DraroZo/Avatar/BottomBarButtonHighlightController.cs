/*
 * Drives a Highlight bool on each configured bottom-bar Animator, so that a button lights up while
 * its panel is shown and goes dark in fullscreen. Panel changes and fullscreen changes both feed
 * one recompute, which reads the current panel id from the panel manager. Awake subscribes to both
 * events and OnDestroy removes the subscriptions. Each entry maps one Animator to a list of panel
 * ids: the first id switches the highlight on and the others only keep it on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Pairs one Animator with the panel ids it reacts to; the order of the list matters, as
    /// UpdateHighlightStatus reads the first id differently from the rest.
    /// </summary>
    [Serializable]
    public class HightlightTuple
    {
        public List<PanelViewIdentifier> HighlightTargets;
        public Animator Animator;
    }

    public class BottomBarButtonHighlightController : AvatarMonoBehaviour
    {
        [SerializeField]
        private HightlightTuple[] _highlightObjects;

        [SerializeField]
        private PanelViewIdentifier _defaultHighlightTarget;

        private void Awake()
        {
            OnPanelChanged(_defaultHighlightTarget);
            PanelManager.PanelChanged += OnPanelChanged;
            PanelFullscreenHandler.FullscreenStateChanged += OnFullscreenStateChanged;
        }

        private void OnDestroy()
        {
            PanelManager.PanelChanged -= OnPanelChanged;
            PanelFullscreenHandler.FullscreenStateChanged -= OnFullscreenStateChanged;
        }

        /// <summary>
        /// Recomputes every entry. The starting state is off in fullscreen and on otherwise, and
        /// the current panel id then narrows it. An entry that is already lit stays on while the
        /// current panel is any of its targets, but an unlit entry turns on only for its first
        /// target. With targets [A, B], going to A lights it and moving on to B keeps it lit, while
        /// going to B from elsewhere leaves it dark.
        /// </summary>
        private void UpdateHighlightStatus(bool fullscreenState = false)
        {
            if (_highlightObjects == null)
            {
                return;
            }

            for (int i = 0; i < _highlightObjects.Length; ++i)
            {
                if (_highlightObjects[i] == null || _highlightObjects[i].HighlightTargets == null || _highlightObjects[i].HighlightTargets.Count == 0 || _highlightObjects[i].Animator == null)
                {
                    continue;
                }

                var newHighlightState = !fullscreenState;
                
                // Without a panel manager the entry falls back to the plain fullscreen rule: lit
                // whenever the view is not fullscreen.
                if (_panelManager == null)
                {
                    if (GameConfig.DebugAllFlag)
                    {
                        Debug.LogError("BottomBarButtonHighlightController -- Unable to access Panel Manager. If this happens more than once on a single run we might have a problem");
                    }
                }
                else if (_highlightObjects[i].Animator.GetBool("Highlight"))
                {
                    newHighlightState &= _highlightObjects[i].HighlightTargets.Contains(_panelManager.CurrentPanelId);
                }
                else
                {
                    newHighlightState &= _highlightObjects[i].HighlightTargets[0] == _panelManager.CurrentPanelId;
                }

                _highlightObjects[i].Animator.SetBool("Highlight", newHighlightState);
            }
        }

        private void OnFullscreenStateChanged(bool isFullscreen)
        {
            UpdateHighlightStatus(isFullscreen);
        }

        /// <summary>
        /// The id passed in is not read. The state comes from _panelManager.CurrentPanelId and the
        /// handler's current fullscreen flag, and nothing happens while the panel manager is
        /// missing.
        /// </summary>
        private void OnPanelChanged(PanelViewIdentifier panelId)
        {
            if (_panelManager != null)
            {
                UpdateHighlightStatus(_panelManager.PanelFullscreenHandler.IsFullscreen);
            }
        }
    }
}
