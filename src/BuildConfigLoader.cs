/*
 * Parses BuildConfig.json from the application's base directory into a BuildConfiguration and
 * caches it in a static field. LoadConfiguration fills the cache, Parse maps each known key by
 * hand, and Text turns absent or null entries into null.
 */
using System;
using System.IO;
using LitJson;

/// <summary>
/// Reads BuildConfig.json next to the assembly once (null when it is missing). Every caller shares
/// the same configuration: ChapterManager adds per-chapter purchases that PurchaseController sees.
/// </summary>
public static class BuildConfigLoader
{
	private static BuildConfigCollection.BuildConfiguration _config;

	public static BuildConfigCollection.BuildConfiguration LoadConfiguration()
	{
		var file = Path.Combine(AppContext.BaseDirectory, "BuildConfig.json");
		// The cache is filled only when the file exists, so while the file is missing, each call
		// checks the disk again and returns null.
		if (_config == null && File.Exists(file))
		{
			_config = Parse(File.ReadAllText(file));
		}
		return _config;
	}

	private static BuildConfigCollection.BuildConfiguration Parse(string json)
	{
		var data = JsonMapper.ToObject(json);
		// Absent keys fall back to defaults: VersionCode becomes 0, the flags become false, Store
		// uses the name Unknown, and the text fields become null.
		var config = new BuildConfigCollection.BuildConfiguration
		{
			Name = Text(data, "Name"),
			Version = Text(data, "Version"),
			VersionCode = data.ContainsKey("VersionCode") ? (int) data["VersionCode"] : 0,
			MainScene = Text(data, "MainScene"),
			Store = (StoreType) Enum.Parse(typeof(StoreType), Text(data, "Store") ?? "Unknown"),
			StorePublicKey = Text(data, "StorePublicKey"),
			SamsungGroupId = Text(data, "SamsungGroupId"),
			SamsungTestPurchase = data.ContainsKey("SamsungTestPurchase") && (bool) data["SamsungTestPurchase"],
			FreePurchases = data.ContainsKey("FreePurchases") && (bool) data["FreePurchases"]
		};
		if (data.ContainsKey("Purchases"))
		{
			foreach (JsonData p in data["Purchases"])
			{
				config.Purchases.Add(new BuildConfigCollection.PurchaseInfo(Text(p, "Name"))
				{
					Sku = Text(p, "Sku"),
					SamsungSku = Text(p, "SamsungSku"),
					Type = (BuildConfigCollection.PurchaseType) Enum.Parse(typeof(BuildConfigCollection.PurchaseType), Text(p, "Type")),
					Link = Text(p, "Link"),
					AdvertTime = p.ContainsKey("AdvertTime") ? (int) p["AdvertTime"] : 0
				});
			}
		}
		if (data.ContainsKey("Parameters"))
		{
			foreach (var key in data["Parameters"].Keys)
			{
				// Each parameter value is stored as its ToString text, so a number such as 5
				// becomes "5".
				config.Parameters[key] = data["Parameters"][key].ToString();
			}
		}
		return config;
	}

	private static string Text(JsonData data, string key)
	{
		// Returns null both when the key is missing and when its entry is null.
		return data.ContainsKey(key) && data[key] != null ? data[key].ToString() : null;
	}
}
