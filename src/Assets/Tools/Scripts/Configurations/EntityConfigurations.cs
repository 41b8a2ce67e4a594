using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using DraroZo.Utils;
using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Contains all sorts of configuration tuples. These tuples are used by almost all entities in someway, with the name determining its
    /// usage(i.e. ClickGuideFingerTargetTuple is used mostly by Click Guides in onboarding) and are accessed primarily from the manager.
    /// These configuration tuples are loaded into xml via art tools and deserialized into the corresponding tuple when the used asks for it.
    /// Each tuple type has its own xml file that contains all the configuration set by the artists when using the AvatarArtTool.
    /// </summary>
    [Serializable]
    public class CameraPropertiesTuple
    {
        [SerializeField]
        public float MinDistance = 8f;
        [SerializeField]
        public float MaxDistance = 48f;
        [SerializeField]
        public float MinTilt = 30f;
        [SerializeField]
        public float MaxTilt = 60f;
        [SerializeField]
        public float MaxTiltDistance = 32f;
        [SerializeField]
        public float Rotation = 58f;
    }

    public class HintDataTuple
    {
        public string HintHeader;
        public string HintDescription;
        public string HintIconPath;
        public List<int> HintItemIds;
    }

    [Serializable]
    public class ItemConversionCategoryTuple
    {
        public int Category;
        public int ToId;
        public float ConversionRate;
    }

    [Serializable]
    public class ItemConversionTuple
    {
        public int FromId;
        public List<ItemConversionCategoryTuple> ConversionCategories;
    }

    [Serializable]
    public struct MinMaxTuple<T>
    {
        public T Min;
        public T Max;

        private MinMaxTuple(T min, T max)
        {
            Min = min;
            Max = max;
        }
    }

    /// <summary>
    /// Contains data used by ClickGuides, so we can have an arbitrary amount of finger positions for each Click Guide, including position and animation configs.
    /// </summary>
    [Serializable]
	public class ClickGuideFingerTargetTuple
	{
		public OnboardingClickableObjectIdentifier TargetId;
        [Tooltip("Controls whether the finger should be above or below UI elements. Auto means it will automatically determine the layer based on the Target.")]
		public OnboardingFingerTargetLayerIdentifier TargetLayer;
		public OnboardingFingerAnimationIdentifier FingerAnimation;
		public Vector3 TargetOffset;
		public AnimationCurve PositionCurve;
	}

    /// <summary>
    /// Holds the configs for the click guides at the manager level, so we use it to deserialize the configuration
    /// for said click guide. In this case we have a class containing all the configurations (OnboardingManager) that then
    /// contains this tuple for the first level of the hierarchy (i.e. each step), each containing sub classes that loads
    /// more and more specific configurations (i.e. call backs).
    /// </summary>
	[Serializable]
	public class OnboardingClickGuideTuple
    {
        [SerializeField]
        private string _name;

        //The following properties are just a 1:1 copy of the actual properties the Click Guide script
        //(ClickGuide.cs) that this tuple will be deserialized into. When parsing, each entry in the config
        //is parsed manually and loaded into the click guide. We will always have the same amount of properties here
        //as we have in the click guide.

        [Tooltip("The Finger will cycle through these targets in order.")]
        public ClickGuideFingerTargetTuple[] FingerTargets;
		public NPCCommentTuple NpcComment;
        [Tooltip("All of these requirements must be true to move to the next step:\n" +
                    "  *The game will check these every frame and move to the next step if they are valid.\n" +
                    "  *The game will also check the requirements on the previous steps to see if it should move back.")]
		public ClickGuideRequirementTuple RequirementsToProgress;
        [Tooltip("Special case callbacks to handle situations that would be too cumbersome to describe in data.\nUse only with functions whose name starts with Guide_")]
		public UnityEngine.Events.UnityEvent[] Callbacks;
        [Tooltip("The game normally checks previous step requirements to see if we should move back. Set BlockBackwardStep to prevent that.")]
        public bool BlockBackwardStep;
        [Tooltip("If a step is skippable, the click guide can skip over it if its Requirements are valid.\n" +
            "If we have three steps: A->B(skippable)->C\n" +
            "The click guide can jump from A to C if the conditions in B are true.\n" +
            "Any number of skippable steps can be chained, and the click guide will jump to the last one whose requirements are not met.")]
        public bool Skippable;
    }
}
