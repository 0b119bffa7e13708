namespace App;

using System;

/// <summary>
/// Maps a view type to the type of the view model that it shows.
/// </summary>
public interface IViewModelTypeMapper
{
    Type ResolveType(Type viewType);
}
