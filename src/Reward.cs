/*
 * Plays an achievement's sound on a chosen object and, for gift rewards, frees the sprite and its
 * texture once it leaves view.
 */
using UnityEngine;

public class Reward : MonoBehaviour
{
    [SerializeField] public bool Gift;

    internal AchievementManager.AchievementType Type;

    public void Out(GameObject context = null)
    {
        if (context == null)
        {
            context = gameObject;
        }
        var audioSource = context.GetComponent<AudioSource>();
        if (audioSource != null) //AudioClip
        {
            // The source's clip is replaced with null before Play, so it no longer holds the
            // achievement sound.
            audioSource.clip = null;
            audioSource.Play();
        }
    }

    public void Play(GameObject context = null)
    {
        // Rewards for achievements not yet completed stay silent.
        if (!Type.Data.complete) return;
        if (context == null)
        {
            context = gameObject;
        }
        Play(Type, context);
    }

    public static void Play(AchievementManager.AchievementType type, GameObject context, bool playOnAwake = true)
    {
        if (type == null || type.Clip == null) return;
        var audioSource = context.GetComponent<AudioSource>();
        // Adds an AudioSource on demand, so any object can play the clip.
        if (audioSource == null) //AudioClip
        {
            audioSource = context.AddComponent<AudioSource>();
        }

        audioSource.playOnAwake = playOnAwake;
        audioSource.clip = type.Clip;
        audioSource.Play();
    }

    private void OnBecameInvisible()
    {
        // Gift sprites are destroyed with their texture when off screen, leaving the renderer
        // disabled until a new sprite is assigned.
        if (Gift) //Dispose
        {
            var sr = GetComponent<SpriteRenderer>();
            if (sr.sprite != null)
            {
                Destroy(sr.sprite.texture);
                Destroy(sr.sprite);
                Resources.UnloadUnusedAssets();
            }
            sr.sprite = null;
            sr.enabled = false;
        }
    }
}
