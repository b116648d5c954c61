/*
 * Holds one market's localization strings in memory. The table is filled once in the constructor
 * from JsonResourceReader and then answers lookups until the set is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LandeRel.Resources
{
	internal sealed class JsonResourceSet:IDisposable
	{
		IDictionary<string, string> mDataTable;
		JsonResourceReader mJsonResourceReader;

		internal JsonResourceSet(string marketCode)
		{
			mJsonResourceReader = new JsonResourceReader(marketCode);
			// Keys compare case-insensitively under the current culture, so "Title" and "TITLE"
			// reach the same entry. If the JSON holds two keys that differ only by case, Add in
			// ReadResources throws.
			mDataTable = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
			ReadResources();
		}

		internal bool HasData
		{
			get { return mDataTable.Count > 0; }
		}

		internal IEnumerable<string> GetKeys()
		{
			return mDataTable.Select(data => data.Key);
		}

		private void ReadResources()
		{
			var data = mJsonResourceReader.GetLocalizations();
			foreach (var item in data)
			{
				mDataTable.Add(item.Key, item.Value);
			}
		}

		internal string GetString(string key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}

			if (mDataTable == null)
			{
				throw new ObjectDisposedException("JsonResourceSet");
			}

			string value;
			// A key that is not present yields null instead of an exception.
			if (!mDataTable.TryGetValue(key, out value))
			{
				// The method should return null if the key is not found here.
				return null;
			}
			return value;
		}

		/// <summary>
		/// After disposal the table is null, so any later GetString call throws
		/// ObjectDisposedException.
		/// </summary>
		public void Dispose()
		{
			this.mJsonResourceReader = null;
			mDataTable.Clear();
			mDataTable = null;
		}
	}

}
