namespace App;

using System;
using System.Collections.Generic;

public sealed class ViewModelTypeMapper : ILogSink
{
    private IDictionary<Type, Type> _viewModelTypes;

    public ViewModelTypeMapper()
    {
        _viewModelTypes = new Dictionary<Type, Type>
        {
            { typeof(MainViewModel), typeof(string) }
        };
    }

    public Type ResolveType(Type viewType)
    {
        return _viewModelTypes[viewType];
    }
}
