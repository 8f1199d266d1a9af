/*
 * Shows a one-time help keyed by Name. On enable, an already completed Name only invokes OnPassed;
 * otherwise it plays the sound and the Show animation, marks Name complete and lets Update decide
 * when to hide.
 */
using UnityEngine;
using UnityEngine.Events;

public class Helper : MonoBehaviour 
{
    public string Name;
    public Animator arcady;
    public Animator AnimatedHelp;

	public UnityEvent OnPassed = new UnityEvent();
	
	// Use this for initialization
	void OnEnable () 
	{
		if(AchievementManager.IsComplete(Name ))
		{
			OnPassed.Invoke();
			return;
		}
		
		var audioSource = GetComponent<AudioSource>();
		if(audioSource != null)
			audioSource.Play();
		
		if(arcady != null)
			arcady.Play("Show");
        
        AchievementManager.Complete(Name);
        
        if(AnimatedHelp != null)
        {
            AnimatedHelp.gameObject.SetActive(true);
        }
        
        Operate = true;
	}
	
	bool Operate;
	
    // Update is called once per frame
    void Update()
    {
        if(!Operate)
            return;
        
		var audioSource = GetComponent<AudioSource>();
		
		// Without an AudioSource, Update returns before Hide and Operate stays set.
		if(audioSource == null)
			return;
		
		// A playing sound holds back Hide only when there is no active AnimatedHelp; when one is
		// active, its first layer reaching normalized time 1 decides instead.
		if(audioSource.isPlaying)
			if(AnimatedHelp == null || !AnimatedHelp.gameObject.activeInHierarchy)
				return;
		
        if(AnimatedHelp != null)
        {
            if(AnimatedHelp.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 && AnimatedHelp.gameObject.activeInHierarchy)
                return;
        }
        
        if(arcady != null)
            arcady.Play("Hide");
            
		Operate = false;
    }
}
