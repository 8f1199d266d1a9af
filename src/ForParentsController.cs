/*
 * Handles the parents' screen buttons: fixed links, rating, restoring purchases and a newsletter
 * form. Start gathers five star images by tag and orders them by the digit in each name. Star
 * recolours them, and Rate sends high ratings to the store rating page and low ones to a
 * problem-report mail. The form needs the age checkbox ticked and a valid email before
 * ForParentsHelper is asked to subscribe.
 */
using System;
using AssetsCore;
using UnityEngine;
using UnityEngine.UI;

public class ForParentsController : MonoBehaviour
{
    [SerializeField] private Sprite grayStar;
    [SerializeField] private Sprite goldStar;
    [SerializeField] private GameObject _subscribeFormPanel;
    [SerializeField] private GameObject checkbox;
    [SerializeField] private Sprite checkboxOn;
    [SerializeField] private Sprite checkboxOff;
    string _reviewURL = "http://examplestudio.uservoice.com/clients/widgets/WIDGET_ID.html";
    string _contactURL = "mailto:support@examplestudio.example";
    string _privacyURL = "http://examplestudio.example/privacy/";
    string _negativeReviewURL = "mailto:support@examplestudio.example?subject=Report%20a%20problem&body=If%20you%20have%20any%20problems%20or%20dislikes%20with%20our%20app%20don't%20hesitate%20to%20contact%20us.";
    string _vkURL = "http://vk.com/examplestudio";
    string _fbURL = "https://www.facebook.com/examplestudio";
    string _instURL = "https://instagram.com/examplestudiokids";
    [SerializeField] private GameObject emailText;
    private ForParentsData _forParentsData;
    private bool _drawed;
    private bool chkdAge;
    private GameObject[] stars;
    
    private void Start()
    {
        // Index i gets the tagged object whose name contains i+1, so stars[0] is the one named
        // with "1". The inner loop reads five tagged objects, so fewer than five throws.
        stars = new GameObject[5];
        var tempStars = GameObject.FindGameObjectsWithTag("Stars");
        for (var i = 0; i < 5; i++)
        {
            string si = (i + 1).ToString();
            for (var j = 0; j < 5; j++)
            {
                if (tempStars[j].name.Contains(si))
                    stars[i] = tempStars[j];
            }
        }
    }

    public void Like()
    {
        Rate(5);
    }
    
    public void Dislike()
    {
        Rate(1);
    }

    public void Star(int n)
    {
        // Index 0 is not changed here. For n = 3, stars[1] and stars[2] turn gold and stars[3] and
        // stars[4] gray.
        for (int i = 1; i < 5; i++)
        {
            stars[i].GetComponent<Image>().sprite = i < n ? goldStar : grayStar;
        }
        Rate(n);
    }

    public void ProblemReport()
    {
        Application.OpenURL(_contactURL);
        EventTracker.Log("Redirect To Contact Page");
    }

    public void PrivacyPolicy()
    {
        Application.OpenURL(_privacyURL);
        EventTracker.Log("Redirect To Privacy Page");
    }

    public void RestorePurchases()
    {
        PurchaseController.Restore();
    }

    public void VK()
    {
        Application.OpenURL(_vkURL);
    }

    public void INSTA()
    {
        Application.OpenURL(_instURL);
    }

    public void FB()
    {
       Application.OpenURL(_fbURL);
    }

    public void Subscribe()
    {
        _subscribeFormPanel.SetActive(true);
        EventTracker.LogTimed("View Subscribe Window");
    }

    private void Rate(int rating)
    {
        // Ratings of 4 or 5 open the store rating link when one is set. Anything lower, or no
        // link, opens the problem-report mail.
        if (rating > 3 && !string.IsNullOrEmpty(Marketplace.RatingUrl))
        {
            Application.OpenURL(Marketplace.RatingUrl);
        }
        else
        {
            Application.OpenURL(_negativeReviewURL);
        }
    }

    public void CloseSubscribe()
    {
        _subscribeFormPanel.SetActive(false);
    }

    public void DoSubscribe()
    {
        var email = emailText.GetComponent<Text>().text;
        // Nothing happens until the age box is ticked and some email is entered.
        if (!chkdAge || string.IsNullOrEmpty(email))
        {
            return;
        }
        if (ForParentsHelper.IsValidEmail(email))
        {
            // Subscribes again when the saved flag is 0 or the email differs from the saved one;
            // the flag is written as 0 before Subscribe is called.
            if (PlayerPrefs.GetInt(ForParentsHelper.Instance.PrefKeySubscribed, 0) == 0 || PlayerPrefs.GetString(ForParentsHelper.Instance.PrefKeySubscribeEmail, string.Empty) != email)
            {
                PlayerPrefs.SetString(ForParentsHelper.Instance.PrefKeySubscribeEmail, email);
                PlayerPrefs.SetInt(ForParentsHelper.Instance.PrefKeySubscribed, 0);
                ForParentsHelper.Instance.Subscribe();
                EventTracker.Log("Subscribed");
                EventTracker.EndTimed("View Subscribe Window");
                CloseSubscribe();
            }
            else
            {
                EventTracker.Log("Subscriber Already Subscribed");
                EventTracker.EndTimed("View Subscribe Window");
            }

        }
        else
        {
            EventTracker.Log("Subscriber Email Not Valid");
        }

    }

    public void CheckAge()
    {
        // The sprite is chosen from the old state before chkdAge flips, so ticking an unticked box
        // shows checkboxOn.
        checkbox.GetComponent<Image>().sprite = !chkdAge ? checkboxOn : checkboxOff ;
        chkdAge = !chkdAge;
    }

}
