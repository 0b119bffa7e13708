using Common.Core.Collections;
using Common.Core.Comparison.EqualityComparers;


namespace App.Data
{
	public sealed class KeyedItemCollection<TItem> : KeyedCollectionExtended<string, TItem> where TItem : IKeyedItem
	{
		/// <summary>
		/// Keys differing only in case count as the same key.
		/// </summary>
		public KeyedItemCollection() : base(new CaseInsensitiveStringEqualityComparer(), 10)
		{
		}
		
		protected override string GetKeyForItem(TItem item)
		{
			return item.Key;
		}
		
		/// <summary>
		/// Scans in index order. Returns null when the collection is empty or no item is active.
		/// </summary>
		public IKeyedItem FindFirstActive()
		{
			IKeyedItem found = null;
			for (int i = 0; i < this.Count; i++)
			{
				TItem item = this[i];
				if (item.IsActive)
				{
					found = item;
					break;
				}
			}
			return found;
		}
	}
}
