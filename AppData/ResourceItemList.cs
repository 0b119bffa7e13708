using System.Collections.Generic;

namespace App.Data
{
    /// <summary>
    /// Resource item collection.
    /// </summary>
    public sealed class ResourceItemList : List<ResourceItem>
    {
    }
}
