using System;
using System.Collections.Generic;
using System.Linq;
using AssetsCore;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class DailyQuest
{
    public string Text;
    public AudioClip Sound;

    /// <summary>
    /// Hashes the sound name, and this value is stored under KeyQuest so the next quest differs. A
    /// quest with no sound hashes to 0. The hash is computed here, so it is the same in every launch.
    /// </summary>
    public override int GetHashCode()
    {
        return Sound != null ? Sound.name.Aggregate(0, (hash, c) => hash * 31 + c) : 0;
    }
}
public class DailyQuestControl : AbstractWindow
{
    [SerializeField] private Text _text;
    [SerializeField] private AudioSource _audio;
    [SerializeField] private List<DailyQuest> _quests;
    static DailyQuest _current;

    private static readonly string KeyTime = "DailyQuestTime";
    private static readonly string KeyQuest = "DailyQuest";

    [SerializeField] private float _timeout = 7.5f;

    private void Start()
    {
        Activate();
    }

    private void Activate()
    {
        // _current is static and never cleared here, so only the first quest window in an app
        // session is shown and later ones destroy themselves.
        if (_current != null)
        {
            Destroy(gameObject);
            return;
        }

        if (PlayerPrefs.HasKey(KeyTime))
        {
            var last = DateTime.Parse(PlayerPrefs.GetString(KeyTime));
            // ToFileTime and TicksPerHour are both in 100-ns ticks. Finished at 23:00 and opened
            // at 02:00 the next day gives a different date but only 3 hours, so it is still
            // skipped.
            if (last.Date == DateTime.Now.Date 
                || DateTime.Now.ToFileTime() - last.ToFileTime() < TimeSpan.TicksPerHour * 6)
            {
                Destroy(gameObject);
                return;
            }
            PlayerPrefs.DeleteKey(KeyTime);
        }

        _current = Get();
        // Null when the list is empty or no quest differs from the last one. Clearing the keys
        // lets that quest be picked again next time.
        if (_current == null)
        {
            PlayerPrefs.DeleteKey(KeyQuest);
            PlayerPrefs.DeleteKey(KeyTime);
            Destroy(gameObject);
            return;
        }

        _audio.clip = _current.Sound;
        _text.text = _current.Text;

        Show();

    }

    private void Complete()
    {
        if (_current == null)
        {
            return;
        }

        // The time is stored only on Close, so a quest that is not closed shows again next launch.
        PlayerPrefs.SetString(KeyTime, DateTime.Now.ToString());
        PlayerPrefs.SetInt(KeyQuest, _current.GetHashCode());

        Destroy(gameObject, 1.0f);
    }

    public override void Close()
    {
        base.Close();
        Complete();
    }

    private DailyQuest Get()
    {
        var last = PlayerPrefs.HasKey(KeyQuest) ? PlayerPrefs.GetInt(KeyQuest) : (int?) null;
        // Shuffled, then the first quest whose hash differs from the last completed one.
        return ShuffleUtil.Sort(_quests).Find(it => it.GetHashCode() != last);
    }
}
