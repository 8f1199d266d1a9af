/*
 * A game mode that fills a progress bar toward a target score read from the model. DoLoad reads
 * the reward and the target and calls Create, which resets the score, the character, the counter,
 * the bar sprite and the audio snapshot. Each IncrementScore call advances the bar and the number
 * display, and on reaching the target plays the win state, turns off the character's collider and
 * the button, and calls Complete.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Audio;

public class FlappyGame : AbstractGame
{
	bool _win;
    public Material mat;
    public FlappyProgressBarController Bar;
    public TrainmanController Arcady;
    private int _score;
    public int ScoreToWin;
    public UnityEvent Win = new UnityEvent();
    public Sprite sprite;
    public UnityEvent OnScore = new UnityEvent();
    public GameObject Button;
    private Texture2D Texture;
    public AudioMixer Mixer;
    public EventCaller Numbers;

    override protected IEnumerator DoLoad()
    {
		// The model must hold a string "reward" and an int "scoretowin"; the reward type's texture
		// becomes the bar's sprite.
		var rewardType = AchievementManager.FindTypeById((string)_model["reward"]);
        ScoreToWin = (int)_model["scoretowin"];
        _win = false;
        Texture = rewardType.Texture;
        Create();
        yield break;
    }

    private void Create()
    {
        if (Arcady)
        {
            Arcady.Activated = false;
        }

        var anim = Arcady.GetComponent<Animator>();
        if (anim != null)
        {
            anim.Play("Empty");
        }
        
        _score = 0;
        Arcady.GetComponent<BoxCollider>().enabled = true;
        Numbers.LastCalled = 0;
        Bar.SetValue(0.00f);

        // Uses 128 pixels per unit. The previous round's sprite was made here too.
        Destroy(sprite);
        sprite = Sprite.Create(Texture, new Rect(0, 0, Texture.width, Texture.height), new Vector2(0.5f, 0.5f), 128);
        Bar.SetSprite(sprite);
        if (Button)
        {
            Button.SetActive(true);
        }
        Mixer.FindSnapshot("FLAPTIME").TransitionTo(2.0f);

    }

    public void IncrementScore()
    {
        // A target of zero or less would divide by zero below, so scoring is ignored.
        if (ScoreToWin <= 0)
        {
            return;
        }

        _score++;
        // Fraction of the target reached: with ScoreToWin 10, the third point sets 0.3;
        // multiplying by 1f avoids integer division.
        Bar.SetValue(_score * 1f / ScoreToWin);
        Numbers.GetComponent<TextMesh>().text = _score.ToString();
        Numbers.GetComponent<Animator>().Play("Numbers");
        OnScore.Invoke();
        // Reaching or passing the target ends the round: win animation, audio snapshot change, Win
        // event, collider off, button hidden, then Complete.
        if (_score >= ScoreToWin)
        {
            var anim = Arcady.gameObject.GetComponent<Animator>();
            if (anim != null)
            {
                anim.Play("iwin");
            }
            Mixer.FindSnapshot("NOTFLAPTIME").TransitionTo(2.0f);
            Win.Invoke();
            Debug.Log("FlappyGame Win");
            Arcady.GetComponent<BoxCollider>().enabled = false;
            if (Arcady)
            {
                Arcady.Activated = false;
            }
            if (Button)
            {
                Button.SetActive(false);
            }
            Complete();
        }
    }
}
