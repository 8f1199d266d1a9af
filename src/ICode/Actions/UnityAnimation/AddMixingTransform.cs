/*
 * On entering, looks up the animation state named _name and adds the transform of mix's game
 * object as a mixing transform. That state then animates only that transform, plus its children
 * when recursive is set.
 */
using System;
using UnityEngine;
namespace ICode.Actions.UnityAnimation {
	[HelpUrl("http://docs.unity3d.com/ScriptReference/AnimationState.AddMixingTransform.html"), Tooltip("Adds a transform which should be animated. This allows you to reduce the number of animations you have to create."), Category(Category.Animation), System.Serializable]
	public class AddMixingTransform : AnimationAction
	{
		[InspectorLabel("Name")]
		[Tooltip("Animation name.")]
		public FsmString _name;

		[Tooltip("The mixing transform. E.g., root/upper_body/left_shoulder")]
		public FsmGameObject mix;

		[DefaultValue(true), Tooltip("If recursive is true all children of the mix transform will also be animated.")]
		public FsmBool recursive;

		public override void OnEnter()
		{
			base.OnEnter();
			animation[_name.Value].AddMixingTransform(mix.Value.transform, recursive.Value);
		}
	}
}
