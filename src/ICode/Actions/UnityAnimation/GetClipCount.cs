/*
 * Writes the animation's clip count into store on entering. Without everyFrame the action finishes
 * at once; otherwise it does not finish there, and OnUpdate writes the count again each time it
 * runs.
 */
using System;
namespace ICode.Actions.UnityAnimation {
	[HelpUrl("http://docs.unity3d.com/ScriptReference/Animation.GetClipCount.html"), Tooltip("Get the number of clips currently assigned to this animation."), Category(Category.Animation), System.Serializable]
	public class GetClipCount : AnimationAction
	{
		[Tooltip("Store the result."), Shared]
		public FsmInt store;

		[Tooltip("Execute the action every frame.")]
		public bool everyFrame;

		public override void OnEnter()
		{
			base.OnEnter();
			store.Value = animation.GetClipCount();
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			store.Value = animation.GetClipCount();
		}
	}
}
