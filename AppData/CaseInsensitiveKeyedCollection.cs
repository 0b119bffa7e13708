/*
 * Holds folder nodes keyed by their SafeName, with keys compared through the supplied string
 * equality comparer, and finds the first node whose name is flagged as generated.
 */
using Common.Core.Collections;
using Common.Core.Comparison.EqualityComparers;

namespace App.Data
{
    public sealed class CaseInsensitiveKeyedCollection<FolderNodeType> : KeyedCollectionExtended<string, FolderNodeType> where FolderNodeType : FolderNode
    {
        public CaseInsensitiveKeyedCollection() : base(new CaseInsensitiveStringEqualityComparer(), 10)
        {
        }

        protected override string GetKeyForItem(FolderNodeType item)
        {
            return item.SafeName;
        }

        /// <summary>
        /// Scans in index order and returns the first node with IsNameGenerated set, or null when
        /// the collection is empty or no node matches.
        /// </summary>
        public FolderNode FindFirstGeneratedName()
        {
            FolderNode Node = null;

            for (int Index = 0; Index < Count; Index++)
            {
                if (this[Index].IsNameGenerated)
                {
                    Node = this[Index];

                    // Breaking here keeps the earliest match instead of letting later matches
                    // overwrite it.
                    break;
                }
            }

            return Node;
        }
    }
}
