/*
 * Base component for a game screen. Load keeps the manager and the JSON model and starts the
 * subclass's DoLoad coroutine. Restart stops pending work and reloads the same pair. Complete
 * raises the inspector event, then reports the model to the manager.
 */
using System.Collections;
using LitJson;
using UnityEngine;
using UnityEngine.Events;

public abstract class AbstractGame : MonoBehaviour
{
    protected abstract IEnumerator DoLoad();

    protected JsonData _model;
    protected GameManager _manager;

    [SerializeField]
    private UnityEvent _onComplete = new UnityEvent();

    internal virtual void Back()
    {
        Resources.UnloadUnusedAssets();
    }

    public virtual void Restart()
    {
        CancelInvoke();
        StopAllCoroutines();
        Load(_manager, _model);
    }

    internal void Load(GameManager manager, JsonData model)
    {
        _model = model;
        _manager = manager;
        MemoryCleaner.Clean();
        StartCoroutine(DoLoad());
    }

    protected virtual void OnDestroy()
    {
        CancelInvoke();
        StopAllCoroutines();
        MemoryCleaner.Clean();
    }

    public virtual void Complete()
    {
        _onComplete.Invoke();
        // _manager is only set in Load, so calling Complete before Load throws here.
        _manager.Complete(_model);
    }

    public string Id
    {
        get { return (string) _model["id"]; }
    }
}
