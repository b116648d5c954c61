/*
 * Loads one market's localization strings from a JSON file embedded in the assembly that contains
 * App. The market code picks the resource name, and the text is read as UTF-8. It is then
 * deserialized into a key/value dictionary. A static helper lists every embedded localization JSON
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.IO;
using Newtonsoft.Json;

namespace LandeRel.Resources
{
	internal sealed class JsonResourceReader
	{

		readonly string mMarketCode;
		/// <summary>
		/// Deserialization target: the JSON is expected to hold a top-level Data object that maps
		/// keys to strings.
		/// </summary>
		private sealed class JsonLocalization
		{
			public IDictionary<string, string> Data { get; set; }
		}



		const string PrefixLocalizationManifestResourceName = "LandeRel.Resources.Localizations";

		internal static IEnumerable<string> GetLocalizationFiles()
		{
			// Matches names such as LandeRel.Resources.Localizations.<market>.json.
			return typeof(App).GetTypeInfo().Assembly.GetManifestResourceNames().Where(file => file.StartsWith(PrefixLocalizationManifestResourceName) && file.EndsWith(".json"));
		}


		internal JsonResourceReader(string marketCode)
		{
			mMarketCode = marketCode;
		}

		/// <summary>
		/// Returns an empty dictionary when deserialization yields null, as it does for empty file
		/// text. A missing or malformed file never gets here, because GetJsonLocalization throws.
		/// </summary>
		internal IDictionary<string, string> GetLocalizations()
		{
			var resources = new Dictionary<string, string>();
			var localization = this.GetJsonLocalization();
			if (localization != null)
				return localization.Data;
			return resources;
		}




		/// <summary>
		/// Throws when no embedded resource has exactly this name. The stream is disposed together
		/// with the StreamReader.
		/// </summary>
		public static string GetJsonText(string resourcePath)
		{
			var source = typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream(resourcePath);
			if (source == null)
				throw new Exception("File does not exist -> " + resourcePath);

			string text; 
			using (var reader = new StreamReader(source, Encoding.UTF8))
			{
				text = reader.ReadToEnd();
			}
			return text;
		}
		private JsonLocalization GetJsonLocalization()
		{
			// For the market code "master" this builds
			// LandeRel.Resources.Localizations.master.json.
			var resourceName = "LandeRel.Resources.Localizations." + mMarketCode + ".json";
			try
			{
				return JsonConvert.DeserializeObject<JsonLocalization>(GetJsonText(resourceName));
			}
			catch (Exception ex)
			{
				// A missing file and invalid JSON both surface as this wrapper, with the original
				// exception kept as the inner exception.
				throw new Exception("Error reading " + mMarketCode + ".json", ex);

			}
		}

	}
}
