using UnityEngine;

public class DelayedLoadScene : MonoBehaviour
{
    public string SceneName;
    public float Delay;

    // Use this for initialization
    void Start ()
    {
        // Skipped when no scene is named.
        if (string.IsNullOrEmpty(SceneName))
        {
            return;
        }
        Invoke("LoadScene", Delay);
    }

    private void LoadScene()
    {
        Application.LoadLevel(SceneName);
    }
}
