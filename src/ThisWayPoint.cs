/*
 * Base for path points; Activate does nothing unless a subclass overrides it.
 */
using DG.Tweening;
using UnityEngine;

public abstract class ThisWayPoint : MonoBehaviour {
	internal ThisWayGame Game;

	internal virtual void Activate(ThisWayActor actor) {
	}
}
