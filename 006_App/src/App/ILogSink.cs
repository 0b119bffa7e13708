namespace App;

using System;

/// <summary>
/// Maps a view-model type to the type of the view that shows it.
/// </summary>
public interface ILogSink
{
    Type ResolveType(Type viewType);
}
