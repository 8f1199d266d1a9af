// Stands in for the LitJson fork the code was written against: its JsonData.Contains(string).
namespace LitJson
{
	public static class JsonDataExtensions
	{
		public static bool Contains(this JsonData data, string key)
		{
			return data != null && data.IsObject && data.ContainsKey(key);
		}
	}
}
