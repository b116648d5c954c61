using System;
using System.Collections.Generic;

namespace LandeRel.Resources
{
	/// <summary>
	/// Uses the Json file format for Resources.
	/// It is recommended that users use the base (neutral) resources to provide a 
	/// fallback and create localized resources that can override some of the values.
	/// </summary>
	public sealed class JsonResourceManager : IDisposable
	{

		private JsonResourceSet mJsonResourceSet;

		private string mCurrentMarketCode;
		/// <summary>
		/// The base resources that contain the fallback data to use when there is
		/// no resource for a specific cultureInfo, or a resource within that cultureInfo is missing.
		/// </summary>
		public const string MasterMarketCode = "master";


		private void SetCurrentMarketCode(string marketCode)
		{
			mCurrentMarketCode = marketCode;
			ReleaseAllResources();
		}

		private void ReleaseAllResources()
		{
			if (mJsonResourceSet != null)
				mJsonResourceSet.Dispose();
			mJsonResourceSet = null;
		}


		/// <summary>
		/// Keys come from the given market's file only.
		/// </summary>
		public IEnumerable<string> GetKeys(string marketCode)
		{
			return GetResourceSet(marketCode).GetKeys();
		}



		public IEnumerable<string> GetLocalizationFiles()
		{
			return JsonResourceReader.GetLocalizationFiles();
		}

		/// <summary>
		/// Returns null when the key is absent from this market's file.
		/// </summary>
		public string GetString(string key, string marketCode)
		{
			return GetResourceSet(marketCode).GetString(key);
		}

		/// <summary>
		/// Only one market is cached at a time, and switching the market code disposes the cached
		/// set. A set without data is returned but not cached, so it is read again on every call.
		/// </summary>
		private JsonResourceSet GetResourceSet(string marketCode)
		{
			// marketCode must not be null.
			if (!marketCode.Equals(mCurrentMarketCode))
			{
				SetCurrentMarketCode(marketCode);
			}

			if (mJsonResourceSet != null) return mJsonResourceSet;

			var resourceSet = new JsonResourceSet(marketCode);
			if (resourceSet.HasData)
			       mJsonResourceSet = resourceSet;
			return resourceSet;
		}


		public void Dispose()
		{
			ReleaseAllResources();
		}
	}
}
