using System.Text;
using UnityEngine;

namespace AssetsCore
{
	/// <summary>
	/// Sends analytics events to the tracking service. The service stand-in writes each event to the log.
	/// </summary>
	public static class EventTracker
	{
		private static readonly IEventTracker Service = new LogTracker();

		public static void Log(string eventName, string[] keyVals = null, bool timed = false)
		{
			if (keyVals == null && !timed)
			{
				Service.Log(eventName);
			}
			else
			{
				Service.Log(eventName, keyVals, timed);
			}
		}

		public static void LogTimed(string eventName)
		{
			Service.LogTimed(eventName);
		}

		public static void EndTimed(string eventName)
		{
			Service.EndTimed(eventName);
		}

		/// <summary>
		/// Writes "Event: name {key=value, ...}"; keyVals holds keys and values in turn.
		/// </summary>
		private class LogTracker : IEventTracker
		{
			public void Log(string eventName)
			{
				Log(eventName, null, false);
			}

			public void Log(string eventName, string[] keyVals, bool timed)
			{
				var line = new StringBuilder("Event: ").Append(eventName);
				if (keyVals != null && keyVals.Length > 0)
				{
					line.Append(" {");
					for (var i = 0; i < keyVals.Length; i += 2)
					{
						if (i > 0) line.Append(", ");
						line.Append(keyVals[i]).Append('=').Append(i + 1 < keyVals.Length ? keyVals[i + 1] : string.Empty);
					}
					line.Append('}');
				}
				if (timed) line.Append(" (timed)");
				Debug.Log(line.ToString());
			}

			public void LogTimed(string eventName)
			{
				Log(eventName, null, true);
			}

			public void EndTimed(string eventName)
			{
				Debug.Log("Event end: " + eventName);
			}
		}
	}
}
