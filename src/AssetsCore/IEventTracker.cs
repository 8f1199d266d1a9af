/*
 * Declares a contract for logging named events, either immediately or as timed events with start
 * and end calls.
 */
namespace AssetsCore
{
	public interface IEventTracker
	{
		void Log(string eventName);
		void Log(string eventName, string[] keyVals, bool timed);
		void LogTimed(string eventName);
		void EndTimed(string eventName);
	}
}
