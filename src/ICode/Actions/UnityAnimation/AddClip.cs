/*
 * A state-machine action that, on entering, casts the value of clip to AnimationClip and adds it
 * to the animation under the name in _name.
 */
using System;
namespace ICode.Actions.UnityAnimation {
	[HelpUrl("http://docs.unity3d.com/ScriptReference/Animation.AddClip.html")]
	[Category(Category.Animation), Tooltip("Adds a clip to the animation with name."), System.Serializable]
	public class AddClip : AnimationAction
	{
		[Tooltip("Clip to add.")]
		public FsmObject clip;

		[Tooltip("New name.")]
		[InspectorLabel("Name")]
		public FsmString _name;

		public override void OnEnter()
		{
			base.OnEnter();
			animation.AddClip((UnityEngine.AnimationClip)clip.Value, _name.Value);
		}
	}
}
