using System;
using System.Collections.Generic;
using System.Data.Common;


namespace App.Data
{
	internal sealed class CacheLoader : ICacheProvider
	{
		private SqliteDatabase database;
		private Dictionary<long, PageRecord> pages = new Dictionary<long, PageRecord>();
		private Dictionary<long, ContentRecord> contents = new Dictionary<long, ContentRecord>();
		private Dictionary<long, ItemRecord> items = new Dictionary<long, ItemRecord>();
		private List<PriceBand> bands = new List<PriceBand>();
		private CacheLoader(SqliteDatabase database)
		{
			this.database = database;
		}
		
		internal static CacheLoader Open(string path)
		{
			if (path == null)
			{
				return null;
			}
			CacheLoader loader = new CacheLoader(new SqliteDatabase(path));
			if (!loader.Load())
			{
				loader = null;
			}
			return loader;
		}
		
		/// <summary>
		/// Returns false when no connection opens or any table fails to load. Open then discards
		/// the loader, so a half-filled loader is never returned.
		/// </summary>
		private bool Load()
		{
			bool loaded = false;
			DbConnection connection = this.database.OpenConnection();
			if (connection != null)
			{
				DbTransaction transaction = connection.BeginTransaction();
				try
				{
					this.pages = PageRecord.LoadAll(this.database, connection, transaction);
					this.contents = ContentRecord.LoadAll(this.database, connection, transaction);
					this.items = ItemRecord.LoadAll(this.database, connection, transaction);
					this.bands = PriceBand.LoadAll(this.database, connection, transaction);
					transaction.Commit();
					loaded = true;
				}
				catch
				{
					transaction.Rollback();
				}
				finally
				{
					if (transaction != null)
					{
						transaction.Dispose();
					}
				}
				connection.Close();
			}
			return loaded;
		}
		
		/// <summary>
		/// Pages whose Kind is 257 get no entry. Entries are keyed by page Id, so a later page with
		/// the same Id replaces an earlier one.
		/// </summary>
		Dictionary<long, ICacheEntry> ICacheProvider.GetEntries()
		{
			Dictionary<long, ICacheEntry> entries = new Dictionary<long, ICacheEntry>();
			List<PageRecord> pageList = new List<PageRecord>(this.pages.Values);
			for (int i = 0; i < pageList.Count; i++)
			{
				if (pageList[i].Kind != 257L)
				{
					entries[pageList[i].Id] = new LoadedEntry(this, pageList[i]);
				}
			}
			return entries;
		}
		
		private sealed class LoadedEntry : ICacheEntry
		{
			private CacheLoader loader;
			private PageRecord page;
			private ContentRecord content;
			private Dictionary<long, ItemRecord> items;
			/// <summary>
			/// Content and items are resolved once here, so the entry keeps whatever the loader
			/// held at construction.
			/// </summary>
			public LoadedEntry(CacheLoader loader, PageRecord page)
			{
				this.loader = loader;
				this.page = page;
				this.ResolveContent();
				this.ResolveItems();
			}
			
			private static List<long> ExcludedMediaKinds = new List<long>
			{
				1501,
				1503,
				1552,
				1600,
				1601,
				1602,
				3571L,
				3572L,
				3573L
			};
			
			private void ResolveContent()
			{
				long? contentId = this.page.ContentId;
				if (!contentId.HasValue || !this.loader.contents.TryGetValue(contentId.Value, out this.content))
				{
					this.content = null;
				}
			}
			
			private void ResolveItems()
			{
				// Bands link items to pages: BandEnd must equal this page's Id, and BandStart is
				// looked up as an item id. A band whose item is missing is dropped, and items
				// reached by several bands are kept once.
				List<PriceBand> matches = this.loader.bands.FindAll(new Predicate<PriceBand>(this.IsBandForPage));
				Dictionary<long, ItemRecord> found = new Dictionary<long, ItemRecord>();
				for (int i = 0; i < matches.Count; i++)
				{
					ItemRecord item;
					if (this.loader.items.TryGetValue(matches[i].BandStart, out item))
					{
						found[item.Id] = item;
					}
				}
				this.items = found;
			}
			
			public long GetId()
			{
				return this.page.Id;
			}
			
			public string GetStorageKey()
			{
				// Null unless both parts exist. An empty Directory still yields a leading "/".
				if (this.page.Directory != null && !string.IsNullOrEmpty(this.page.FileName))
				{
					return this.page.Directory + "/" + this.page.FileName;
				}
				return null;
			}
			
			public string GetKey()
			{
				// Example: Name "Notes" and Id 42 give "Notes-42". A null Name gives "-42".
				return this.page.Name + "-" + this.page.Id;
			}
			
			public long GetVersion()
			{
				// Zero when the page has no content or the content has no Revision.
				if (this.content != null && this.content.Revision.HasValue)
				{
					return this.content.Revision.Value;
				}
				return 0;
			}
			
			public DateTime GetTimestamp()
			{
				// Stored values count seconds from this base date, which has DateTimeKind
				// Unspecified. DateModified wins over DateCreated. With neither, the base date
				// itself is returned. Example: 86400 seconds gives the following day.
				DateTime timestamp = new DateTime(2001, 1, 1);
				if (this.page.DateModified.HasValue)
				{
					timestamp = timestamp.AddSeconds(this.page.DateModified.Value);
				}
				else if (this.page.DateCreated.HasValue)
				{
					timestamp = timestamp.AddSeconds(this.page.DateCreated.Value);
				}
				return timestamp;
			}
			
			public List<string> GetRelatedKeys()
			{
				List<string> keys = new List<string>();
				List<ItemRecord> itemList = new List<ItemRecord>(this.items.Values);
				for (int i = 0; i < itemList.Count; i++)
				{
					ItemRecord item = itemList[i];
					if (item == null)
					{
						continue;
					}
					// Items with a listed media kind contribute no key. Kinds 1000 and 1500 map to
					// fixed keys, so several such items repeat the same key. Any other item uses
					// its Name, which may be null.
					if (item.MediaKind.HasValue && ExcludedMediaKinds.Contains(item.MediaKind.Value))
					{
						continue;
					}
					string key = item.Name;
					if (item.MediaKind.HasValue)
					{
						if (item.MediaKind.Value == 1000)
						{
							key = "/Photos";
						}
						else if (item.MediaKind.Value == 1500)
						{
							key = "/Books";
						}
					}
					keys.Add(key);
				}
				return keys;
			}
			
			private bool IsBandForPage(PriceBand band)
			{
				return band.BandEnd == this.page.Id;
			}
		}
	}
}
