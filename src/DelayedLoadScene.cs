using UnityEngine;

public class DelayedLoadScene : MonoBehaviour
{
    public string SceneName;
    public float Delay;

    // Use this for initialization
    void Start ()
    {
        // Skipped only when both are unset. Either one alone still schedules the load.
        if (string.IsNullOrEmpty(SceneName) && Delay <= 0f)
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
