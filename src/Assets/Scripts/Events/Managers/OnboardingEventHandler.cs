using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace DraroZo.Avatar.Events
{
    public class OnboardingEventHandler : BaseAvatarEventHandler
    {
        /// <summary> The event that is set/updated when an onboarding event type is set when the Player Data Service is updated. </summary>
        public OnboardingEventData CurrentEvent { get; private set; }

        protected override AvatarEventType EventType { get { return AvatarEventType.NONE; } }

        /// <summary> Each onboarding event that is allowed to happen. Each of these responds to an event type from the Player Data Service. </summary>
        private readonly Dictionary<AvatarEventType, Type> _onboardingEventLookup = new Dictionary<AvatarEventType, Type>()
        {   // We actually don't want to set this, this data is checked against what data comes from the PDS
            { AvatarEventType.ONBOARDING_SAVE_NPC, typeof(OnboardingSaveNpcEvent) },
            { AvatarEventType.ONBOARDING_ASK_NAME, typeof(OnboardingAskNameEvent) },
            { AvatarEventType.ONBOARDING_INTERACT, typeof(OnboardingInteractableEvent) },
            { AvatarEventType.ONBOARDING_SPAWN_NPC, typeof(OnboardingSpawnNpcEvent) },
            { AvatarEventType.ONBOARDING_TRIGGER_QUEST, typeof(OnboardingTriggerQuestEvent) },
            { AvatarEventType.ONBOARDING_ROCK_HARVEST, typeof(OnboardingRockHarvestEvent) },
            { AvatarEventType.ONBOARDING_SHOW_POPUP, typeof(OnboardingShowPopupEvent) },
            { AvatarEventType.ONBOARDING_TILE_PAINTING, typeof(OnboardingTilePaintingEvent) },
            { AvatarEventType.ONBOARDING_SHOW_CUTSCENE, typeof(OnboardingShowCutsceneEvent) }
        };


        protected override void OnInitialize() { }


        public void RegisterEvent(AvatarEventType eventType, int targetId, int targetAction, Action eventEndCallback)
        {
            // Get a type that matches the onboarding event
            Type onboardingType;
            if (!_onboardingEventLookup.TryGetValue(eventType, out onboardingType))
            {
                // Log an error if we can't
                Debug.LogErrorFormat("Could not find a suitable type for onboarding event {0}", eventType);

                // Skip this event
                if (eventEndCallback != null)
                    eventEndCallback();

                return;
            }

            // if we have an event type, reset the onboarding data and set the state accordingly
            OnboardingEventData eventData = _eventManager.AddEventData<OnboardingEventData>(eventType, AvatarEventState.ACTIVE);

            // Create the onboarding event instance and include a reference to this event handler
            BaseOnboardingEvent evt = Activator.CreateInstance(onboardingType, targetId, targetAction, _eventManager, this, eventData) as BaseOnboardingEvent;

            // Did we create a valid instance?
            if (evt != null)
            {
                // Begin that event
                evt.BeginEvent();

                // Start processing it
                _eventManager.StartEventProcessing(UpdateEventRoutine(evt, eventData, eventEndCallback));

                // Store the current event data
                CurrentEvent = eventData;
            }
            else
            {
                // Log an error
                Debug.LogErrorFormat("Could not create an onboarding event of type {0}. Skipping.", eventType);

                    // Skip this event
                    if (eventEndCallback != null)
                    eventEndCallback();
            }
        }


        public override bool IsEventActive()
        {
            return CurrentEvent != null;
        }


        private IEnumerator UpdateEventRoutine(BaseOnboardingEvent onboardingEvent, OnboardingEventData data, Action callback)
        {
            // Wait for the event to complete
            yield return onboardingEvent.ActiveYieldInstruction;

            // End the event
            onboardingEvent.EndEvent();

            // Cleanup onboarding event
            onboardingEvent.Cleanup();

            // Clear the current event
            if (CurrentEvent == data)
                CurrentEvent = null;

            // Remove the event
            _eventManager.RemoveEventData(data.EventType, data.UniqueId);

            // Remove the onboarding object in the world
            if (callback != null)
                callback();
        }
    }
}
