/*
 * When this object is enabled, it moves itself to z = -10 and puts each listed scene at z = 0. It
 * then deactivates every listed scene except the one stored in the static Previous, and records
 * itself as Previous for the next instance.
 */
using UnityEngine;

public class AnimateControll : MonoBehaviour
{
    [SerializeField]
    private GameObject[] _scenes;
    [SerializeField]
    private AnimationClip _usedClip;

    public static GameObject Previous;

    void OnEnable()
    {
        transform.position = new Vector3(0, 0, -10);

        foreach (var scene in _scenes)
        {
            scene.transform.position = new Vector3(scene.transform.position.x, scene.transform.position.y, 0f);
            // Previous still points at the object enabled before this one, so that scene stays
            // active during the transition while all the others are turned off.
            if (scene != Previous)
                scene.SetActive(false);
        }

        Previous = gameObject;
    }

    /// <summary>
    /// Called after OnEnable, Previous is this object, so this also turns off the scene that
    /// OnEnable left active.
    /// </summary>
    public void DisablePrevious()
    {
        foreach (var scene in _scenes)
        {
            if (scene != Previous)
                scene.SetActive(false);
        }
    }
}
