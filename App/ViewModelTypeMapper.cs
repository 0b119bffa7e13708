/*
 * Maps view types to view model types through a fixed table that holds only MainWindow to
 * MainViewModel; any other view type makes ResolveType throw KeyNotFoundException.
 */
namespace App;

using System;
using System.Collections.Generic;
using WALTR.Windows;

public sealed class ViewModelTypeMapper : IViewModelTypeMapper
{
    private IDictionary<Type, Type> _viewModelTypes;

    public ViewModelTypeMapper()
    {
        _viewModelTypes = new Dictionary<Type, Type>
        {
            { typeof(MainWindow), typeof(MainViewModel) }
        };
    }

    public Type ResolveType(Type viewType)
    {
        return _viewModelTypes[viewType];
    }
}
