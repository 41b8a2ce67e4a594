/*
 * Drives a step-by-step onboarding guide that points a finger at clickable objects and shows an
 * NPC comment until the player's UI state meets each step's requirements. BeginClickGuideSet picks
 * a configured set, resolves placeholder object ids for a target building and item, and starts
 * step 0. From then on LateUpdate places the comment, animates the finger and re-evaluates which
 * step should be current. Clickable objects register themselves by id, and lookups go through
 * GetClickableObject, which applies the placeholder substitution and ignores inactive objects. A
 * set ends when a step past the last is begun, either by progress or by a public Guide_ method,
 * and EndCurrentSet then hands control back through the stored end callback.
 */
using System;
using System.Collections.Generic;
using DraroZo.Avatar.Analytics;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    /// <summary>
    /// Controls the usage of the onboarding click guide system.
    /// </summary>
    public class OnboardingClickGuideController : AvatarMonoBehaviour
    {
        #region Inspector Serialized Fields
        
        /// <summary>
        /// Configured guide sets; Awake indexes them by Id, keeping the first of any duplicates.
        /// </summary>
        [SerializeField, Header("Click Guide Params")]
        private ClickGuideSet[] _clickGuideSets;
        
        /// <summary>
        /// Set currently running, or null when idle; LateUpdate does nothing while it is null.
        /// </summary>
        private ClickGuideSet _currentGuideSet;
        
        /// <summary>
        /// Index into the current set's ClickGuides, kept at -1 while no set runs.
        /// </summary>
        private int _currentGuideSetStep;
        
        /// <summary>
        /// Refreshed on each evaluation with the object that the current step's requirement points
        /// at.
        /// </summary>
        private OnboardingClickableObject _currentStepClickableObject;

        /// <summary>
        /// Per-building placeholder mappings, indexed by BuildingId in Awake.
        /// </summary>
        [Header("Click Guide Objects")]
        [SerializeField] 
        private ClickableBuildingObjects[] _clickableBuildings;
        
        /// <summary>
        /// Per-item placeholder mappings, indexed by ItemId in Awake.
        /// </summary>
        [SerializeField] 
        private ClickableProductionItemObjects[] _clickableItems;
        
        private Dictionary<BuildingIdentifier, ClickableBuildingObjects> _clickableBuildingLookup;
        
        private Dictionary<ItemIdentifier, ClickableProductionItemObjects> _clickableItemLookup;
        
        /// <summary>
        /// Canvas whose sorting order is switched so the finger draws at the world or the UI layer
        /// of its target.
        /// </summary>
        [SerializeField, Header("Finger Params")]
        private Canvas _fingerSortingCanvas;
        
        /// <summary>
        /// Sort order used for targets without a RectTransformReference and for WORLD targets.
        /// </summary>
        [SerializeField]
        private int _worldObjectCanvasSortOrder;
        
        /// <summary>
        /// Sort order used for targets with a RectTransformReference and for UI targets.
        /// </summary>
        [SerializeField]
        private int _uiObjectCanvasSortOrder = 10;
        
        [SerializeField] 
        private RectTransform _fingerObject;
        
        [SerializeField] 
        private Animator _fingerAnimator;
        
        /// <summary>
        /// Index of the finger target being animated; -1 marks the finger as disabled and makes
        /// HandleFingerState keep it hidden.
        /// </summary>
        private int _currentFingerTarget;
        
        /// <summary>
        /// Seconds spent on the current finger target, compared against the last key time of that
        /// target's PositionCurve.
        /// </summary>
        private float _fingerStateTimer;
        
        [SerializeField, Header("NPC Comment Params")]
        private NPCCommentDialog _npcCommentDialog;
        
        #endregion
        
        #region Non-Inspector Serialized Fields

        /// <summary>
        /// Screen position returned for targets that cannot be resolved, so the finger lands off
        /// screen.
        /// </summary>
        private Vector2 _defaultOffscreenPosition = new Vector2(-5000.0f, -5000.0f);
        
        /// <summary>
        /// Built in Awake from _clickGuideSets; BeginClickGuideSet looks ids up here.
        /// </summary>
        private Dictionary<int, ClickGuideSet> _clickGuideSetLookup;

        /// <summary>
        /// Registered objects by id; created lazily because registration can happen before Awake
        /// runs.
        /// </summary>
        private Dictionary<OnboardingClickableObjectIdentifier, OnboardingClickableObject> _clickableObjects;

        /// <summary>
        /// Building chosen for the running set; stands in for BuildingIdentifier.PLACEHOLDER and
        /// for an id of -1 in the building Guide_ methods.
        /// </summary>
        private BuildingIdentifier _targetClickGuideBuilding = BuildingIdentifier.NONE;

        /// <summary>
        /// Item chosen for the running set; its mapping fills the item placeholders.
        /// </summary>
        private ItemIdentifier _targetClickGuideItem = ItemIdentifier.NONE;
        
        /// <summary>
        /// Used for conditional replacement of enum type OnboardingClickableObjectIdentifier.
        /// </summary>
        private Dictionary<OnboardingClickableObjectIdentifier, OnboardingClickableObjectIdentifier> _clickableObjectSubstitutionLookup;
        
        /// <summary>
        /// Optional callback Action to invoke when this click guide event finishes.
        /// </summary>
        private Action _clickGuideEventEndCallback;
        
        /// <summary>
        /// Player kept current through PlayerChanged; read by the PLAYER_HARVESTING special
        /// requirement.
        /// </summary>
        private IPlayer _player;

        /// <summary>
        /// Set when a tile painting is confirmed; satisfies APPLIED_PAINTING until
        /// ResetStoredSpecialRequirements clears it.
        /// </summary>
        private bool _appliedPainting;
        
        #endregion
        
        #region Properties

        /// <summary>
        /// Index of the running step, or -1 when no set runs.
        /// </summary>
        public int CurrentGuideSetStep
        {
            get
            {
                return _currentGuideSetStep;
            }
        }
        
        #endregion

        #region Mono Behaviour Methods

        /// <summary>
        /// Builds the three lookups, then puts the controller into its idle state. Duplicate ids in
        /// any configured array are logged and skipped, so the first entry wins. The clickable
        /// object table is only created if absent, which keeps objects that registered before Awake
        /// ran. Listeners are attached last, after the finger and the comment dialog are hidden.
        /// </summary>
        private void Awake()
        {
            // Capacity is the array length, so no resizing happens while filling.
            _clickGuideSetLookup = new Dictionary<int, ClickGuideSet>(_clickGuideSets.Length);
            for (int i = 0; i < _clickGuideSets.Length; ++i)
            {
                if (_clickGuideSetLookup.ContainsKey(_clickGuideSets[i].Id))
                {
                    Debug.LogErrorFormat("Duplicate click guide set with id {0} found at index {1}. Skipping.", _clickGuideSets[i].Id, i);
                }
                else
                {
                    _clickGuideSetLookup[_clickGuideSets[i].Id] = _clickGuideSets[i];
                }
            }
            
            _clickableBuildingLookup = new Dictionary<BuildingIdentifier, ClickableBuildingObjects>(_clickableBuildings.Length);
            for (int i = 0; i < _clickableBuildings.Length; ++i)
            {
                if (_clickableBuildingLookup.ContainsKey(_clickableBuildings[i].BuildingId))
                {
                    Debug.LogErrorFormat("Duplicate clickable building with id {0} found at index {1}. Skipping.", _clickableBuildings[i].BuildingId, i);
                }
                else
                {
                    _clickableBuildingLookup.Add(_clickableBuildings[i].BuildingId, _clickableBuildings[i]);
                }
            }

            _clickableItemLookup = new Dictionary<ItemIdentifier, ClickableProductionItemObjects>(_clickableItems.Length);
            for (int i = 0; i < _clickableItems.Length; ++i)
            {
                if (_clickableItemLookup.ContainsKey(_clickableItems[i].ItemId))
                {
                    Debug.LogErrorFormat("Duplicate clickable Item with id {0} found at index {1}. Skipping.", _clickableItems[i].ItemId, i);
                }
                else
                {
                    _clickableItemLookup.Add(_clickableItems[i].ItemId, _clickableItems[i]);
                }
            }

            if (_clickableObjects == null)
            {
                _clickableObjects = new Dictionary<OnboardingClickableObjectIdentifier, OnboardingClickableObject>();
            }

            _clickableObjectSubstitutionLookup = new Dictionary<OnboardingClickableObjectIdentifier, OnboardingClickableObjectIdentifier>();
            
            // Idle state: no set, step -1, finger and dialog hidden.
            _currentGuideSet = null;
            _currentGuideSetStep = -1;
            DisableFinger();
            DisableCommentDialog();
            SetupEventListeners();
        }

        /// <summary>
        /// Runs after Update, so requirements see the UI state produced this frame.
        /// EvaluateSetState comes last because it can change the step or end the set, which the two
        /// calls before it would otherwise read mid-change.
        /// </summary>
        private void LateUpdate()
        {
            if (_currentGuideSet != null)
            {
                HandleNPCCommentPosition();
                HandleFingerState();
                EvaluateSetState();
            }
        }

        /// <summary>
        /// Detaches the static event handlers so they stop calling into a destroyed controller.
        /// </summary>
        private void OnDestroy()
        {
            CleanupEventListeners();
        }
        #endregion

        #region Public Interface Methods

        /// <summary>
        /// Registers an onboarding clickable object with this click guide controller.
        /// </summary>
        /// <param name="obj">The OnboardingClickableObject to register.</param>
        public void RegisterClickableObject(OnboardingClickableObject obj)
        {
            // NONE and SCREEN_CENTER are never registered: NONE means no target and SCREEN_CENTER
            // is resolved from the screen size in GetFingerTargetScreenRect.
            if (obj.Id == OnboardingClickableObjectIdentifier.NONE || obj.Id == OnboardingClickableObjectIdentifier.SCREEN_CENTER)
            {
                return;
            }

            if (_clickableObjects == null)
            {
                _clickableObjects = new Dictionary<OnboardingClickableObjectIdentifier, OnboardingClickableObject>();
            }
            
            if (obj != null)
            {
                // A later object with the same id replaces the earlier one.
                _clickableObjects[obj.Id] = obj;
            }
            else
            {
                Debug.LogError("Attempting to register null Onboarding clickable object.");
            }
        }
        
        /// <summary>
        /// Unregisters an onboarding clickable object with this click guide controller.
        /// </summary>
        /// <param name="obj">The OnboardingClickableObject to unregister.</param>
        public void UnregisterClickableObject(OnboardingClickableObject obj)
        {
            // Same excluded ids as RegisterClickableObject.
            if (obj.Id == OnboardingClickableObjectIdentifier.NONE || obj.Id == OnboardingClickableObjectIdentifier.SCREEN_CENTER)
            {
                return;
            }

            if (_clickableObjects == null)
            {
                _clickableObjects = new Dictionary<OnboardingClickableObjectIdentifier, OnboardingClickableObject>();
                return;
            }
            
            // Removes by reference, not by id, so if a newer object has taken the id since, that
            // newer entry stays in place. Returning right after Remove keeps the enumeration from
            // continuing over the modified dictionary.
            foreach (KeyValuePair<OnboardingClickableObjectIdentifier, OnboardingClickableObject> entry in _clickableObjects)
            {
                if (entry.Value == obj)
                {
                    _clickableObjects.Remove(entry.Key);
                    return;
                }
            }
        }

        /// <summary>
        /// Resolves an id to a registered object. A placeholder id is first swapped for its mapped
        /// id; NONE, an unregistered id, or an object that is inactive or disabled all give null,
        /// so callers treat hidden objects as absent.
        /// </summary>
        private OnboardingClickableObject GetClickableObject(OnboardingClickableObjectIdentifier id)
        {
            OnboardingClickableObject retVal = null;
            
            // Example: once the target building's mapping is loaded, PLACEHOLDER_WORLD_BUILDING
            // becomes that mapping's WorldObject id before the lookup. A placeholder without a
            // mapping is looked up under its own id.
            if (_clickableObjectSubstitutionLookup.TryGetValue(id, out OnboardingClickableObjectIdentifier sub))
            {
                id = sub;
            }
            
            // An unregistered id leaves retVal null from TryGetValue; a registered but inactive
            // object is also turned into null here.
            if (id == OnboardingClickableObjectIdentifier.NONE 
                || (_clickableObjects.TryGetValue(id, out retVal) && !retVal.isActiveAndEnabled))
            {
                return null;
            }

            return retVal;
        }
        
        /// <summary>
        /// Sets up the substitution lookup table with a playerdata friendly id.
        /// Sets the placehole target building identifier for BuildingIdentifier.Placeholder cases.
        /// </summary>
        /// <param name="targetBuildingId">Corresponds to BuildingIdentifier</param>
        /// <param name="targetItemId">Corresponds to ItemIdentifier</param>
        private void HandleClickableObjectSubstitution(int targetBuildingId, int targetItemId)
        {
            // The ints are cast straight to the enums; values without an entry in the building or
            // item lookups leave their placeholders unsubstituted.
            _targetClickGuideBuilding = (BuildingIdentifier)targetBuildingId;
            _targetClickGuideItem = (ItemIdentifier)targetItemId;
            
            // Cleared so mappings from a previous set never carry over into this one.
            _clickableObjectSubstitutionLookup.Clear();
            
            // Handle buildings.
            if (_clickableBuildingLookup.TryGetValue(_targetClickGuideBuilding, out ClickableBuildingObjects buildingObjectIds))
            {
                // Both building placeholders are filled together from the same entry.
                _clickableObjectSubstitutionLookup[OnboardingClickableObjectIdentifier.PLACEHOLDER_UI_BUILDING_CONSTRUCT] = buildingObjectIds.ConstructionUI;
                _clickableObjectSubstitutionLookup[OnboardingClickableObjectIdentifier.PLACEHOLDER_WORLD_BUILDING] = buildingObjectIds.WorldObject;
            }
            
            // Handle items.
            if (_clickableItemLookup.TryGetValue(_targetClickGuideItem, out ClickableProductionItemObjects itemObjectIds))
            {
                // All three item placeholders are filled together from the same entry.
                _clickableObjectSubstitutionLookup[OnboardingClickableObjectIdentifier.PLACEHOLDER_UI_ITEM_PRODUCE] = itemObjectIds.ProductionUI;
                _clickableObjectSubstitutionLookup[OnboardingClickableObjectIdentifier.PLACEHOLDER_UI_ITEM_SPEEDUP] = itemObjectIds.SpeedupUI;
                _clickableObjectSubstitutionLookup[OnboardingClickableObjectIdentifier.PLACEHOLDER_UI_ITEM_INVENTORY] = itemObjectIds.InventoryUI;
            }
        }
        
        /// <summary>
        /// Only BuildingIdentifier.PLACEHOLDER is replaced, by the building given to
        /// BeginClickGuideSet; other ids pass through.
        /// </summary>
        private BuildingIdentifier EvaluateBuildingIdSubstitution(BuildingIdentifier id)
        {
            return id != BuildingIdentifier.PLACEHOLDER ? id : _targetClickGuideBuilding;
        }
        
        /// <summary>
        /// Begins the guide event associated with the relevant guide id.
        /// This will begin the process of spawning in guide fingers and chat messages.
        /// </summary>
        /// <param name="id">Id of the ClickGuideSet to set up.</param>
        /// <param name="clickGuideEventEndCallback">The Action to invoke when the event ends.</param>
        /// <param name="targetBuildingId">Substitute for OnboardingClickableObjectIdentifier.Placeholder cases </param>
        /// <param name="targetItemId">Substitute for OnboardingClickableObjectIdentifier.Placeholder cases </param>
        public void BeginClickGuideSet(int id, Action clickGuideEventEndCallback = null, int targetBuildingId = 0, int targetItemId = 0)
        {
            // Unknown ids are logged, and the end callback still runs at once, so the caller's
            // follow-up code still runs.
            if (!_clickGuideSetLookup.TryGetValue(id, out ClickGuideSet guideSet))
            {
                Debug.LogErrorFormat("Attempting to setup invalid click guide event ({0}). Skipping.", id);
                if (clickGuideEventEndCallback != null)
                {
                    clickGuideEventEndCallback();
                }

                return;
            }

            // Substitution and the painting reset happen before step 0 begins, so step 0's
            // comment, finger and requirements already see the resolved placeholders.
            HandleClickableObjectSubstitution(targetBuildingId, targetItemId);
            
            _currentGuideSet = guideSet;
            _clickGuideEventEndCallback = clickGuideEventEndCallback;
            ResetStoredSpecialRequirements();
            BeginCurrentSetStep(0);
        }

        /// <summary>
        /// Makes the given step current, shows its NPC comment and starts its finger from the first
        /// target. Any index outside the steps ends the set, which is how the Guide_ methods skip a
        /// set by passing ClickGuides.Length.
        /// </summary>
        private void BeginCurrentSetStep(int step)
        {
            if (_currentGuideSet == null)
            {
                return;
            }
            
            if (step >= _currentGuideSet.ClickGuides.Length || step < 0)
            {
                EndCurrentSet();
                return;
            }

            // Going back, e.g. from step 3 to step 1, clears the painting flag so an
            // APPLIED_PAINTING requirement must be met again.
            if (_currentGuideSetStep > step)
            {
                ResetStoredSpecialRequirements();
            }

            _currentGuideSetStep = step;
            SetupChat(_currentGuideSet.ClickGuides[step].NpcComment);
            // EnableFinger resets the finger index and timer, and HandleFingerState places the
            // finger right away instead of waiting for the next LateUpdate.
            EnableFinger();
            HandleFingerState();
        }

        /// <summary>
        /// Decides each frame whether to move forward, stay or fall back. Forward: a met
        /// requirement on the current step begins the next step, and an unmet step may be passed
        /// over when the following step is Skippable and its own requirement holds. Otherwise the
        /// current step's callbacks run. Backward: if the previous step's requirement no longer
        /// holds, it walks back to the latest step that blocks backward steps or whose
        /// predecessor's requirement still holds, and failing all, restarts at 0 when
        /// InitialConditions hold.
        /// </summary>
        private void EvaluateSetState()
        {
            // Example: at step 2 with step 2 unmet and step 3 Skippable and met, step 4 begins; if
            // step 3 is not Skippable the loop stops after step 2. Meeting the last step's
            // requirement begins step Length and ends the set.
            for (int i = _currentGuideSetStep; i < _currentGuideSet.ClickGuides.Length; ++i)
            {
                OnboardingClickGuideTuple currentGuide = _currentGuideSet.ClickGuides[i];
                if (IsStepRequirementValid(currentGuide.RequirementsToProgress))
                {
                    BeginCurrentSetStep(i + 1);
                    return;
                }

                // If the next guide step is not skippable, don't allow the onboarding to progress forward out of sequence.
                if (i < _currentGuideSet.ClickGuides.Length - 1 && !_currentGuideSet.ClickGuides[i + 1].Skippable)
                {
                    break;
                }
            }

            // Callbacks run on every frame that the step stays current. A callback may end the set
            // or change the step, so the loop stops as soon as either happens and leaves the rest
            // of the evaluation to the next frame.
            int stepBeforeCallback = _currentGuideSetStep;
            _currentStepClickableObject = GetClickableObject(_currentGuideSet.ClickGuides[_currentGuideSetStep].RequirementsToProgress.ObjectId);

            for (int i = 0; i < _currentGuideSet.ClickGuides[_currentGuideSetStep].Callbacks.Length; ++i)
            {
                if (_currentGuideSet.ClickGuides[_currentGuideSetStep].Callbacks[i] != null)
                {
                    _currentGuideSet.ClickGuides[_currentGuideSetStep].Callbacks[i].Invoke();
                }

                if (_currentGuideSet == null || _currentGuideSetStep != stepBeforeCallback)
                {
                    return;
                }
            }
            
            // Step 0 has no predecessor to fall back on.
            if (_currentGuideSetStep == 0)
            {
                return;
            }
            
            // The step holds while it blocks backward steps or while the previous step's
            // requirement, the one that led here, still holds.
            if (_currentGuideSet.ClickGuides[_currentGuideSetStep].BlockBackwardStep 
                || IsStepRequirementValid(_currentGuideSet.ClickGuides[_currentGuideSetStep-1].RequirementsToProgress))
            {
                return;
            }

            // Example: at step 4 with step 3's requirement failing and step 4 not blocking, i = 2
            // checks step 3's block flag and step 2's requirement; if either holds step 3 begins,
            // otherwise i = 1 tries step 2, and so on down to step 1.
            for (int i = _currentGuideSetStep - 2; i >= 0; --i)
            {
                if (_currentGuideSet.ClickGuides[i+1].BlockBackwardStep 
                    || IsStepRequirementValid(_currentGuideSet.ClickGuides[i].RequirementsToProgress))
                {
                    BeginCurrentSetStep(i + 1);
                    return;
                }
            }

            // Nothing earlier held: the set restarts at step 0 only if its InitialConditions hold;
            // otherwise the current step stays.
            if (_panelManager != null && IsStepRequirementValid(_currentGuideSet.InitialConditions))
            {
                BeginCurrentSetStep(0);
                return;
            }
        }

        /// <summary>
        /// Checks a requirement against the live UI and input state, failing on the first mismatch.
        /// Each check is skipped when its field is NONE, UNINITIALIZED_GHOST or a negative OpenTab.
        /// Without the panel, input or building UI manager no requirement passes, so the guide
        /// cannot advance or fall back.
        /// </summary>
        private bool IsStepRequirementValid(ClickGuideRequirementTuple requirement)
        {
            if (_panelManager == null || _inputController == null || _buildingUIManager == null)
            {
                return false;
            }
            OnboardingClickableObject clickableObject = GetClickableObject(requirement.ObjectId);
            
            // A named object must resolve to an active registered object; NONE requires no object.
            if (requirement.ObjectId != OnboardingClickableObjectIdentifier.NONE && clickableObject == null)
            {
                return false;
            }
            
            // The bottom panel must match exactly when one is required.
            if (requirement.RequiredBottomPanel != PanelViewIdentifier.NONE
                && _panelManager.CurrentPanelId != requirement.RequiredBottomPanel)
            {
                return false;
            }

            // The floating building UI check goes through placeholder substitution, so PLACEHOLDER
            // means the set's target building.
            BuildingIdentifier id = EvaluateBuildingIdSubstitution(requirement.RequiredFloatingUIBuilding);
            if (id != BuildingIdentifier.NONE
                && _buildingUIManager.CurrentBuildingId != id)
            {
                return false;
            }

            // The building popup must match exactly when one is required.
            if (requirement.RequiredFloatingUIPopup != BuildingPopupIdentifier.NONE
                && _buildingUIManager.CurrentPopupId != requirement.RequiredFloatingUIPopup)
            {
                return false;
            }
            
            // DRAG_AND_DROP_INPUT needs the object named by ObjectId to be the one being dragged.
            // Any other value only requires that no drag-and-drop is in progress, so other input
            // states are not compared.
            switch (requirement.RequiredInputState)
            {
                case InputControllerStateIdentifier.DRAG_AND_DROP_INPUT:
                    if (_inputController.InputControllerState != InputControllerStateIdentifier.DRAG_AND_DROP_INPUT
                        || clickableObject == null
                        || clickableObject.DragAndDroppable == null
                        || _inputController.CurrentDragAndDroppable != clickableObject.DragAndDroppable)
                    {
                        return false;
                    }
                    break;
                default:
                    if (_inputController.InputControllerState == InputControllerStateIdentifier.DRAG_AND_DROP_INPUT)
                    {
                        return false;
                    }
                    break;
            }
            
            // A required ghost state is only checked when the current panel is the required bottom
            // panel. That panel must be a GhostDragAndDropPanel. On any other panel, the
            // requirement fails.
            if (requirement.CurrentPanelGhostState != DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST &&
                _panelManager != null)
            {
                if (requirement.RequiredBottomPanel == _panelManager.CurrentPanelId)
                {
                    // A panel of another type fails the requirement.
                    GhostDragAndDropPanel ghostDragAndDropPanel = _panelManager.CurrentPanel as GhostDragAndDropPanel;
                    if (ghostDragAndDropPanel == null)
                    {
                        return false;
                    }

                    switch (requirement.CurrentPanelGhostState)
                    {
                        // DRAGGING_GHOST also accepts REPOSITIONING_GHOST; other states must match
                        // exactly.
                        case DragAndDropGhostStateIdentifier.DRAGGING_GHOST:
                            if (ghostDragAndDropPanel.CurrentGhostState != DragAndDropGhostStateIdentifier.DRAGGING_GHOST
                                && ghostDragAndDropPanel.CurrentGhostState != DragAndDropGhostStateIdentifier.REPOSITIONING_GHOST)
                            {
                                return false;
                            }
                            break;
                        default:
                            if (ghostDragAndDropPanel.CurrentGhostState != requirement.CurrentPanelGhostState)
                            {
                                return false;
                            }
                            break;
                    }
                }
                else if (requirement.CurrentPanelGhostState != DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST
                    || _inputController.DragAndDropInputState.State == DragAndDropInputStateIdentifier.DRAGGING)
                {
                    return false;
                }
            }

            // Every special requirement must hold; an empty array adds no condition.
            for (int i = 0; i < requirement.SpecialRequirements.Length; ++i)
            {
                if (!EvaluateSpecialRequirement(requirement.SpecialRequirements[i]))
                {
                    return false;
                }
            }

            // The tab is only checked when the current panel is an ITabPanel with a tab container;
            // other panels pass this check.
            if (requirement.OpenTab >= 0 && _panelManager.CurrentPanel is ITabPanel panelWithTabContainer
                                         && panelWithTabContainer.TabContainer != null
                                         && panelWithTabContainer.TabContainer.CurrentTabIndex != requirement.OpenTab)
            {
                return false;
            }
            
            // A required bottom panel building needs the current panel to be an IBuildingPanel
            // that targets that building, after placeholder substitution.
            if (requirement.RequiredBottomPanelBuilding != BuildingIdentifier.NONE
                && (!(_panelManager.CurrentPanel is IBuildingPanel buildingPanel)
                    || buildingPanel.TargetBuildingId != EvaluateBuildingIdSubstitution(requirement.RequiredBottomPanelBuilding)))
            {
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Maps one special requirement to a condition. Where a manager or the player is missing,
        /// the OPEN, ACTIVE and HARVESTING checks fail and their opposite values pass. BLOCK never
        /// passes, so a requirement containing it never passes either.
        /// </summary>
        private bool EvaluateSpecialRequirement(OnboardingClickGuideSpecialRequirementIdentifier requirement)
        {
            switch (requirement)
            {
                case OnboardingClickGuideSpecialRequirementIdentifier.NONE:
                    return true;
                case OnboardingClickGuideSpecialRequirementIdentifier.BLOCK:
                    return false;
                case OnboardingClickGuideSpecialRequirementIdentifier.APPLIED_PAINTING:
                    return _appliedPainting;
                case OnboardingClickGuideSpecialRequirementIdentifier.HINTS_POPUP_OPEN:
                    return _panelManager != null && _panelManager.IsPopupOpen(PopupIdentifier.HINT_ITEM);
                case OnboardingClickGuideSpecialRequirementIdentifier.HINTS_POPUP_CLOSED:
                    return _panelManager == null || !_panelManager.IsPopupOpen(PopupIdentifier.HINT_ITEM);
                case OnboardingClickGuideSpecialRequirementIdentifier.PLAYER_HARVESTING:
                    return _player != null && _player.TargetHarvestable != null;
                case OnboardingClickGuideSpecialRequirementIdentifier.CURRENT_PANEL_ACTIVE:
                    return _panelManager != null && !_panelManager.PanelFullscreenHandler.IsFullscreen;
                case OnboardingClickGuideSpecialRequirementIdentifier.CURRENT_PANEL_INACTIVE:
                    return _panelManager == null || _panelManager.PanelFullscreenHandler.IsFullscreen;
                // Pending when either the current bottom panel or the active building UI object
                // reports a pending state sync.
                case OnboardingClickGuideSpecialRequirementIdentifier.UI_STATE_SYNC_PENDING:
                    if (_panelManager != null && _panelManager.CurrentPanel is IRequireStateSyncUI uiToSync && uiToSync.StateSyncPending)
                    {
                        return true;
                    }
                    if (_buildingUIManager != null && _buildingUIManager.ActiveBuildingUIObject is IRequireStateSyncUI buildingUIToSync && buildingUIToSync.StateSyncPending)
                    {
                        return true;
                    }
                    return false;
                case OnboardingClickGuideSpecialRequirementIdentifier.UI_STATE_SYNC_NOT_PENDING:
                    // Defined as the exact negation of UI_STATE_SYNC_PENDING.
                    return !EvaluateSpecialRequirement(OnboardingClickGuideSpecialRequirementIdentifier.UI_STATE_SYNC_PENDING);
                case OnboardingClickGuideSpecialRequirementIdentifier.NPC_CHAT_ACTIVE:
                    return _npcChatController != null && _npcChatController.NPCChatActive;
                case OnboardingClickGuideSpecialRequirementIdentifier.NPC_CHAT_INACTIVE:
                    return _npcChatController == null || !_npcChatController.NPCChatActive;
            }

            // Unlisted values are logged and treated as met, so they do not hold up progress.
            Debug.LogErrorFormat("Unhandled onboarding click guide special requirement {0}. Returning true", requirement);
            return true;
        }
        
        /// <summary>
        /// The painting flag is the only value stored here between frames.
        /// </summary>
        private void ResetStoredSpecialRequirements()
        {
            _appliedPainting = false;
        }

        /// <summary>
        /// Ends the current click guide event.
        /// </summary>
        public void EndCurrentSet()
        {
            // Does nothing when no set runs, so a second call has no effect.
            if (_currentGuideSet == null)
            {
                return;
            }
           
            ResetStoredSpecialRequirements();
            DisableFinger();
            _npcCommentDialog.SetGameObjectActive(false);
            // Step and set are cleared before the callback, so a callback sees the controller as
            // idle.
            _currentGuideSetStep = -1;
            _currentGuideSet = null;
            
            if (_clickGuideEventEndCallback != null)
            {
                // The field is cleared before invoking, so a callback that starts a new set keeps
                // that set's own callback. A nested EndCurrentSet also cannot call it twice.
                Action callback = _clickGuideEventEndCallback;
                _clickGuideEventEndCallback = null;
                callback();
            }
        }
        #endregion

        #region Finger Methods

        /// <summary>
        /// Places and animates the finger for the current step. With one target, the finger sits on
        /// it. With several, it moves from each target to the next along the current target's
        /// PositionCurve and wraps from the last back to the first. Afterwards the finger canvas's
        /// sorting order follows the target's layer.
        /// </summary>
        private void HandleFingerState()
        {
            // A negative finger index means DisableFinger ran, so the finger stays hidden until
            // EnableFinger.
            if (_currentGuideSet == null || _currentGuideSet.ClickGuides == null
                || _currentGuideSetStep >= _currentGuideSet.ClickGuides.Length 
                || _currentFingerTarget < 0)
            {
                DisableFinger();
                return;
            }
            
            ClickGuideFingerTargetTuple target;
            switch (_currentGuideSet.ClickGuides[_currentGuideSetStep].FingerTargets.Length)
            {
                case 0:
                    DisableFinger();
                    return;
                case 1:
                    target = _currentGuideSet.ClickGuides[_currentGuideSetStep].FingerTargets[0];
                    Rect targetScreenRect = GetFingerTargetScreenRect(target);
                    Vector2 targetScreenPosition = new Vector2(targetScreenRect.x, targetScreenRect.y);
                    Vector2 targetScreenSize = new Vector2(targetScreenRect.width, targetScreenRect.height);
                    // The rect position is the finger anchor, and its size becomes the finger's
                    // sizeDelta.
                    _fingerObject.position = targetScreenPosition;
                    _fingerObject.sizeDelta = targetScreenSize;
                    // The animation enum is passed as an int under the "FingerState" parameter.
                    _fingerAnimator.SetInt("FingerState", (int)target.FingerAnimation);
                    break;
                default:
                    target = _currentGuideSet.ClickGuides[_currentGuideSetStep].FingerTargets[_currentFingerTarget];
                    _fingerAnimator.SetInt("FingerState", (int)target.FingerAnimation);

                    // When the timer passes the curve's last key time, or the curve has no keys,
                    // the finger moves on to the next target and the timer restarts. On that frame
                    // the position is not updated.
                    _fingerStateTimer += Time.deltaTime;
                    if (target.PositionCurve.length == 0 
                        || _fingerStateTimer > target.PositionCurve.keys[target.PositionCurve.length - 1].time)
                    {
                        _currentFingerTarget = _currentFingerTarget + 1;
                        if (_currentFingerTarget >= _currentGuideSet.ClickGuides[_currentGuideSetStep].FingerTargets.Length)
                        {
                            _currentFingerTarget = 0;
                        }
                        _fingerStateTimer = 0.0f;
                    }
                    else
                    {
                        // Determine current position.
                        float curveRatio = target.PositionCurve.Evaluate(_fingerStateTimer);

                        // Determine target rect positions relative to screen.
                        int endIndex = _currentFingerTarget + 1;
                        // Example: with three targets, index 2 lerps toward target 0.
                        if (endIndex >= _currentGuideSet.ClickGuides[_currentGuideSetStep].FingerTargets.Length)
                        {
                            endIndex = 0;
                        }

                        // Both rects are recomputed every frame, so moving targets are followed
                        // during the motion.
                        Rect startScreenRect = GetFingerTargetScreenRect(target);
                        Rect endScreenRect = GetFingerTargetScreenRect(_currentGuideSet.ClickGuides[_currentGuideSetStep].FingerTargets[endIndex]);
                        
                        // Lerp the targets.
                        Vector2 lerpPosition = new Vector2(Mathf.Lerp(startScreenRect.x, endScreenRect.x, curveRatio), Mathf.Lerp(startScreenRect.y, endScreenRect.y, curveRatio));
                        // The curve value is the lerp factor between the two rects, so a curve
                        // from 0 to 1 moves the finger the whole way; Mathf.Lerp clamps values
                        // outside 0 to 1.
                        Vector2 lerpSize = new Vector2(Mathf.Lerp(startScreenRect.width, endScreenRect.width, curveRatio), Mathf.Lerp(startScreenRect.height, endScreenRect.height, curveRatio));
                        
                        // Assign.
                        _fingerObject.position = lerpPosition;
                        _fingerObject.sizeDelta = lerpSize;
                    }
                    break;
            }
            
            // target is null only for a null entry in FingerTargets. The layer is left unchanged
            // when the target object does not resolve, e.g. for NONE or SCREEN_CENTER.
            if (_fingerSortingCanvas != null && target != null)
            {
                OnboardingClickableObject clickableObject = GetClickableObject(target.TargetId);
                
                if (clickableObject != null)
                {
                    switch(target.TargetLayer)
                    {
                        // AUTO picks the UI order for objects with a RectTransformReference and
                        // the world order otherwise.
                        case OnboardingFingerTargetLayerIdentifier.AUTO:
                            _fingerSortingCanvas.sortingOrder = clickableObject.RectTransformReference == null 
                                ? _worldObjectCanvasSortOrder
                                : _uiObjectCanvasSortOrder;
                            break;
                        case OnboardingFingerTargetLayerIdentifier.WORLD:
                            _fingerSortingCanvas.sortingOrder = _worldObjectCanvasSortOrder;
                            break;
                        case OnboardingFingerTargetLayerIdentifier.UI:
                            _fingerSortingCanvas.sortingOrder = _uiObjectCanvasSortOrder;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the finger and starts from target 0 with a fresh timer; with no valid step it
        /// hides the finger instead.
        /// </summary>
        private void EnableFinger()
        {
            if (_currentGuideSet == null || _currentGuideSetStep >= _currentGuideSet.ClickGuides.Length)
            {
                DisableFinger();
                return;
            }
            _fingerObject.SetGameObjectActive(true);
            _fingerStateTimer = 0.0f;
            _currentFingerTarget = 0;
        }
        
        private void DisableFinger()
        {
            // Setting the index to -1 makes HandleFingerState keep the finger hidden.
            _currentFingerTarget = -1;
            _fingerObject.SetGameObjectActive(false);
        }
        #endregion
        
        #region Npc Comment Methods

        /// <summary>
        /// A comment with NpcId NONE hides the dialog; otherwise the dialog is shown and filled
        /// with the NPC and comment id.
        /// </summary>
        private void SetupChat(NPCCommentTuple comment)
        {
            if (comment.NpcId == CharacterIdentifier.NONE)
            {
                _npcCommentDialog.SetGameObjectActive(false);
                return;
            }

            _npcCommentDialog.SetGameObjectActive(true);
            if (_npcCommentDialog != null)
            {
                _npcCommentDialog.Setup(comment.NpcId, comment.commentId);
            }
        }

        /// <summary>
        /// Keeps the dialog at the origin of the camera's screen-space view rect each frame, so it
        /// follows changes to that rect.
        /// </summary>
        private void HandleNPCCommentPosition()
        {
            if (_cameraManager != null && _cameraManager.RectSizeHandler != null 
                && _npcCommentDialog != null)
            {
                Rect viewRect = _cameraManager.RectSizeHandler.ScreenSpaceViewRect;
                _npcCommentDialog.transform.position = new Vector2(viewRect.x, viewRect.y);
            }
        }

        private void DisableCommentDialog()
        {
            _npcCommentDialog.SetGameObjectActive(false);
        }
        #endregion
        
        #region Util Methods

        /// <summary>
        /// Converts a finger target into a screen rect whose position is the finger anchor.
        /// Unresolvable targets, including NONE and inactive objects, return a zero-size rect at
        /// the offscreen position.
        /// </summary>
        public Rect GetFingerTargetScreenRect(ClickGuideFingerTargetTuple target)
        {
            if (target == null || _cameraManager == null)
            {
                return new Rect(_defaultOffscreenPosition.x, _defaultOffscreenPosition.y, 0, 0);
            }

            switch (target.TargetId)
            {
                case OnboardingClickableObjectIdentifier.NONE:
                    return new Rect(_defaultOffscreenPosition.x, _defaultOffscreenPosition.y, 0, 0);
                case OnboardingClickableObjectIdentifier.SCREEN_CENTER:
                    // The offset is given in canvas units and converted to screen space before it
                    // is added to the screen center.
                    Vector2 canvasOffset = CoordUtils.CanvasToScreenSpace(_inputController.MainCanvasScaler, (Vector2)target.TargetOffset);
                    return new Rect(Screen.width * 0.5f + canvasOffset.x, Screen.height * 0.5f + canvasOffset.y, 0, 0);
            }
            
            // Goes through substitution, so placeholder targets use the set's building or item
            // mapping.
            OnboardingClickableObject obj = GetClickableObject(target.TargetId);
            if (obj == null)
            {
                return new Rect(_defaultOffscreenPosition.x, _defaultOffscreenPosition.y, 0, 0);
            }

            // For UI objects, the offset is converted from canvas units, and the position moves by
            // pivot times the rect size scaled by Screen.height over the reference height.
            // Example: a 200x100 rect with pivot (0.5, 0.5), Screen.height 2160 and reference
            // height 1080 gives a scale of 2 and a shift of (-200, -100). The returned width and
            // height are the rect's own values.
            if (obj.RectTransformReference != null)
            {
                Vector2 screenPos = obj.Position;
                screenPos += CoordUtils.CanvasToScreenSpace(_inputController.MainCanvasScaler, new Vector2(target.TargetOffset.x, target.TargetOffset.y));
                Vector2 screenSize = new Vector2(obj.RectTransformReference.rect.width, obj.RectTransformReference.rect.height);
                screenSize *= Screen.height / _inputController.MainCanvasScaler.referenceResolution.y;
                return new Rect(screenPos.x - obj.RectTransformReference.pivot.x * screenSize.x, screenPos.y - obj.RectTransformReference.pivot.y * screenSize.y, obj.RectTransformReference.rect.width, obj.RectTransformReference.rect.height);
            }
            else
            {
                // World objects are projected through the camera with the offset in world units,
                // and get no size.
                Vector2 screenPos = _cameraManager.Camera.WorldToScreenPoint(obj.Position + target.TargetOffset);
                return new Rect(screenPos.x, screenPos.y, 0.0f, 0.0f);
            }
        }

        /// <summary>
        /// Ends the set when the first building of that type is IDLE without PRODUCTION_COMPLETED.
        /// An id of -1 means the set's target building here and in the other building Guide_
        /// methods.
        /// </summary>
        public void Guide_SkipSetIfBuildingComplete(int id)
        {
            if (_levelInstanceService == null || _currentGuideSet == null)
            {
                return;
            }

            if (id == -1)
            {
                id = (int)_targetClickGuideBuilding;
            }

            // No building of the type, or no state data, leaves the set running.
            BaseBuilding building = BaseBuilding.GetFirstBuildingOfType<BaseBuilding>((BuildingIdentifier)id);
            if (building != null && building.StateData != null && building.StateData.IsStateActive(BuildingStateIdentifier.IDLE) 
                && !building.StateData.IsStateActive(BuildingStateIdentifier.PRODUCTION_COMPLETED))
            {
                BeginCurrentSetStep(_currentGuideSet.ClickGuides.Length);
            }
        }

        /// <summary>
        /// Ends the set when the level instance service reports at least one building with that id.
        /// </summary>
        public void Guide_SkipSetIfBuildingExists(int id)
        {
            if (_levelInstanceService == null || _currentGuideSet == null)
            {
                return;
            }
            
            if (id == -1)
            {
                id = (int) _targetClickGuideBuilding;
            }
            
            if (_levelInstanceService.GetBuildingCount(id, true) > 0)
            {
                BeginCurrentSetStep(_currentGuideSet.ClickGuides.Length);
            }
        }

        /// <summary>
        /// Ends the set when IsStateActive for COLLECTABLES_AVAILABLE with PRODUCTION_COMPLETED
        /// returns false. No building of the type leaves the set running.
        /// </summary>
        public void Guide_SkipSetIfBuildingDoesntHaveCollectables(int id)
        {
            if (_levelInstanceService == null || _currentGuideSet == null)
            {
                return;
            }

            if (id == -1)
            {
                id = (int)_targetClickGuideBuilding;
            }

            ProductionBuilding building = BaseBuilding.GetFirstBuildingOfType<ProductionBuilding>((BuildingIdentifier)id);
            
            if (building == null)
            {
                return;
            }
            
            if (!building.StateData.IsStateActive(BuildingStateIdentifier.COLLECTABLES_AVAILABLE, BuildingStateIdentifier.PRODUCTION_COMPLETED))
            {
                BeginCurrentSetStep(_currentGuideSet.ClickGuides.Length);
            }
        }

        /// <summary>
        /// Ends the whole set when the first building of that type is OPERATING.
        /// </summary>
        public void Guide_SkipToNextQuestEventIfBuildingOperating(int id)
        {
            if (_levelInstanceService == null || _currentGuideSet == null)
            {
                return;
            }
            
            if (id == -1)
            {
                id = (int) _targetClickGuideBuilding;
            }
            
            BaseBuilding building = BaseBuilding.GetFirstBuildingOfType<BaseBuilding>((BuildingIdentifier)id);
            if (building != null && building.StateData != null && building.StateData.IsStateActive(BuildingStateIdentifier.OPERATING))
            {
                BeginCurrentSetStep(_currentGuideSet.ClickGuides.Length);
            }
        }
        
        /// <summary>
        /// Same OPERATING check as Guide_SkipToNextQuestEventIfBuildingOperating, but advances one
        /// step; from the last step that ends the set.
        /// </summary>
        public void Guide_SkipToNextGuideStepIfBuildingOperating(int id)
        {
            if (_levelInstanceService == null || _currentGuideSet == null)
            {
                return;
            }
            
            if (id == -1)
            {
                id = (int) _targetClickGuideBuilding;
            }
            
            BaseBuilding building = BaseBuilding.GetFirstBuildingOfType<BaseBuilding>((BuildingIdentifier)id);
            if (building != null && building.StateData != null && building.StateData.IsStateActive(BuildingStateIdentifier.OPERATING))
            {
                BeginCurrentSetStep(_currentGuideSetStep + 1);
            }
        }

        /// <summary>
        /// Ends the set when the level instance service counts a building with that id in
        /// PRODUCTION_COMPLETED.
        /// </summary>
        public void Guide_SkipSetIfProductionComplete(int id)
        {
            if (_levelInstanceService == null || _currentGuideSet == null)
            {
                return;
            }
            
            if (id == -1)
            {
                id = (int) _targetClickGuideBuilding;
            }
            
            if (_levelInstanceService.GetBuildingCountWithBuildingInState(id, BuildingStateIdentifier.PRODUCTION_COMPLETED, true) > 0)
            {
                BeginCurrentSetStep(_currentGuideSet.ClickGuides.Length);
            }
        }

        /// <summary>
        /// Ends the set when the area with that id is unlocked.
        /// </summary>
        public void Guide_SkipSetIfAreaUnlocked(int id)
        {
            if (_levelInstanceService == null || _currentGuideSet == null)
            {
                return;
            }
            
            if (_levelInstanceService.IsAreaUnlocked(id, true))
            {
                BeginCurrentSetStep(_currentGuideSet.ClickGuides.Length);
            }
        }

        /// <summary>
        /// Advances one step when the panel manager is absent or the current panel is not the given
        /// PanelViewIdentifier; with no set running, BeginCurrentSetStep returns at once.
        /// </summary>
        public void Guide_SkipSetIfPanelNotOpen(int id)
        {
            if (_panelManager == null || _panelManager.CurrentPanelId != (PanelViewIdentifier)id)
            {
                BeginCurrentSetStep(_currentGuideSetStep + 1);
            }
        }

        /// <summary>
        /// Advances only when the onboarding event stage has moved past the given one, e.g. at
        /// stage 3 for an argument of 2.
        /// </summary>
        public void Guide_SkipStepIfCurrentEventStageComplete(int stage)
        {
            if (_onboardingManager.CurrentEventStage > stage)
            {
                BeginCurrentSetStep(_currentGuideSetStep + 1);
            }
        }

        /// <summary>
        /// Advances when the NPC with that id shows a chat bubble; a missing NPC manager or NPC
        /// leaves the step unchanged.
        /// </summary>
        public void Guide_SkipStepIfNPCChatting(int npcId)
        {
            if (_npcManager != null)
            {
                NPC npc = _npcManager.GetNPC(npcId);
                if (npc != null && npc.ChatBubbleVisible)
                {
                    BeginCurrentSetStep(_currentGuideSetStep + 1);
                }
            }
        }

        /// <summary>
        /// Ends the set when the player data service reports the quest as complete.
        /// </summary>
        public void Guide_SkipSetIfQuestComplete(int questId)
        {
            if (_playerDataService != null && _playerDataService.IsQuestComplete(questId))
            {
                BeginCurrentSetStep(_currentGuideSet.ClickGuides.Length);
            }
        }

        /// <summary>
        /// Ends the set when a painting was confirmed since the flag was last reset.
        /// </summary>
        public void Guide_SkipSetIfPaintingApplied()
        {
            if (_appliedPainting)
            {
                BeginCurrentSetStep(_currentGuideSet.ClickGuides.Length);
            }
        }

        #endregion

        #region Event Handler Methods
        
        /// <summary>
        /// Both events are static, so CleanupEventListeners removes them again. The current player
        /// is read directly because a player spawned before the subscription was never reported to
        /// this handler.
        /// </summary>
        private void SetupEventListeners()
        {
            TilePaintingController.TilePaintingConfirmed += OnTilePaintingConfirmed;
            PlayerSpawner.PlayerChanged += OnPlayerChanged;
            
            if (_playerSpawner != null)
            {
                OnPlayerChanged(_playerSpawner.Player);
            }
        }
        
        private void CleanupEventListeners()
        {
            TilePaintingController.TilePaintingConfirmed -= OnTilePaintingConfirmed;
            PlayerSpawner.PlayerChanged -= OnPlayerChanged;
        }
        
        private void OnPlayerChanged(IPlayer player)
        {
            // May be null; PLAYER_HARVESTING then fails.
            _player = player;
        }
        
        private void OnTilePaintingConfirmed()
        {
            // Cleared by ResetStoredSpecialRequirements at set start, on backward steps and at set
            // end.
            _appliedPainting = true;
        }
        #endregion
        
        #region Intermediate Classes

        /// <summary>
        /// One guide sequence: ClickGuides holds the steps in order, and InitialConditions decides
        /// when EvaluateSetState may restart it at step 0.
        /// </summary>
        [Serializable]
        private class ClickGuideSet
        {
            [SerializeField] 
            private string _name;
            /// <summary>
            /// Key in _clickGuideSetLookup and the id that BeginClickGuideSet takes.
            /// </summary>
            public int Id;
            public OnboardingClickGuideTuple[] ClickGuides;
            public ClickGuideRequirementTuple InitialConditions;
        }

        /// <summary>
        /// Maps one building to the clickable ids that replace the building placeholders; the
        /// defaults apply to entries left unedited.
        /// </summary>
        [Serializable]
        private class ClickableBuildingObjects
        {
            [Header("Building")] 
            public BuildingIdentifier BuildingId;
            
            [Header("Clickable Objects")] 
            [Tooltip("Replaces PLACEHOLDER_UI_BUILDING_CONSTRUCT.")]
            public OnboardingClickableObjectIdentifier ConstructionUI = OnboardingClickableObjectIdentifier.UI_CONSTRUCTION_HOME;
            
            [Tooltip("Replaces PLACEHOLDER_WORLD_BUILDING.")]
            public OnboardingClickableObjectIdentifier WorldObject = OnboardingClickableObjectIdentifier.WORLD_BUILDING_HOME;
            
        }

        /// <summary>
        /// Maps one item to the clickable ids that replace the item placeholders; the defaults
        /// apply to entries left unedited.
        /// </summary>
        [Serializable]
        private class ClickableProductionItemObjects
        {
            [Header("Item")] 
            public ItemIdentifier ItemId;
            
            [Header("Clickable Objects")] 
            [Tooltip("Replaces PLACEHOLDER_UI_ITEM_INVENTORY")]
            public OnboardingClickableObjectIdentifier InventoryUI = OnboardingClickableObjectIdentifier.UI_INVENTORY_TILE_GRASS;
            
            [Tooltip("Replaces PLACEHOLDER_UI_ITEM_PRODUCE")]
            public OnboardingClickableObjectIdentifier ProductionUI = OnboardingClickableObjectIdentifier.UI_SUPPLIER_PRODUCE_HERBS;
            
            [Tooltip("Replaces PLACEHOLDER_UI_ITEM_SPEEDUP")]
            public OnboardingClickableObjectIdentifier SpeedupUI = OnboardingClickableObjectIdentifier.UI_SUPPLIER_SPEEDUP_HERBS;
        }

        #endregion
    }
}
