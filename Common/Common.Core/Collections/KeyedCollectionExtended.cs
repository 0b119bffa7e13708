using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Common.Core.Collections
{
    /// <summary>
    /// A keyed collection whose comparer and dictionary threshold are given by the subclass.
    /// </summary>
    public abstract class KeyedCollectionExtended<TKey, TItem> : KeyedCollection<TKey, TItem>
    {
        protected KeyedCollectionExtended(IEqualityComparer<TKey> comparer, int dictionaryCreationThreshold)
            : base(comparer, dictionaryCreationThreshold)
        {
        }
    }
}
