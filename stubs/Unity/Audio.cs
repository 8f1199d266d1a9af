// Stands in for audio (Unity engine): clips with a length, sources that play for that length of simulated time, mixer snapshots.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		internal AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}

		/// <summary>In seconds.</summary>
		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip(name, frequency > 0 ? (float)lengthSamples / frequency : 0);
		}
	}

	/// <summary>isPlaying stays true until the clip's length has passed in simulated time since Play.</summary>
	public class AudioSource : Behaviour
	{
		float _start;
		bool _playing, _on;

		public AudioClip clip { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool isPlaying => _playing && clip != null && Time.time - _start < clip.length;

		public void Play()
		{
			_playing = true;
			_start = Time.time;
		}

		/// <summary>Plays on becoming active and enabled when playOnAwake is set, as Unity does.</summary>
		internal void HostSync()
		{
			var on = enabled && gameObject.activeInHierarchy;
			if (on && !_on && playOnAwake && clip != null)
			{
				Play();
			}
			_on = on;
		}

		protected internal override string HostDescribe() => "AudioSource" + (clip != null ? " '" + clip.name + "'" : "") + (isPlaying ? " playing" : "") + MediaText.Enabled(enabled);
	}
}

namespace UnityEngine.Audio
{
	/// <summary>Snapshots are made on first request by name; the last one transitioned to is the mixer's current one.</summary>
	public class AudioMixer : Object
	{
		Dictionary<string, AudioMixerSnapshot> _snapshots = new Dictionary<string, AudioMixerSnapshot>();

		public AudioMixerSnapshot HostCurrent { get; internal set; }

		public AudioMixerSnapshot FindSnapshot(string name)
		{
			if (!_snapshots.TryGetValue(name, out var s))
			{
				_snapshots[name] = s = new AudioMixerSnapshot { name = name, audioMixer = this };
			}
			return s;
		}
	}

	public class AudioMixerSnapshot : Object
	{
		internal AudioMixerSnapshot()
		{
		}

		public AudioMixer audioMixer { get; internal set; }

		public void TransitionTo(float timeToReach)
		{
			audioMixer.HostCurrent = this;
		}
	}
}
