namespace App;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

/// <summary>
/// A simple IoC-Container, with two methods for registration and one to fetch an instance.
/// </summary>
internal static class TypeRegistry
{
    private static readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();

    /// <summary>
    /// Registers a new instance-type which will be freshly instanciated on a call to Resolve
    /// </summary>
    /// <typeparam name="TInterface">the interface type on which calls to Resolve will target</typeparam>
    /// <typeparam name="TImplementation">the implementation type which shall represent TInterface</typeparam>
    public static void Register<TInterface, TImplementation>() where TImplementation : TInterface
    {
        Register<TInterface, TImplementation>(false);
    }

    /// <summary>
    /// Registers a new instance-type which will be lazily instanciated on first call to Resolve, subsequent calls will always use that instance
    /// </summary>
    /// <typeparam name="TInterface">the interface type on which calls to Resolve will target</typeparam>
    /// <typeparam name="TImplementation">the implementation type which shall represent TInterface</typeparam>
    public static void RegisterSingleton<TInterface, TImplementation>() where TImplementation : TInterface
    {
        Register<TInterface, TImplementation>(true);
    }

    /// <summary>
    /// Returns an instance of the interface-type TInterface, also resolves any dependencies previously registered as constructor parameters.
    /// </summary>
    public static TInterface Resolve<TInterface>()
    {
        return (TInterface)_registrations[typeof(TInterface)].Instance;
    }

    private static void Register<TInterface, TImplementation>(bool delayLoad) where TImplementation : TInterface
    {
        _registrations.Add(typeof(TInterface), new Registration(typeof(TImplementation), delayLoad));
    }

    private sealed class Registration
    {
        private readonly Type _type;
        private        object _instanceCache;
        private readonly bool _delayLoad;

        public Registration(Type type, bool delayLoad)
        {
            _type = type;
            _delayLoad = delayLoad;
        }

        public object Instance
        {
            get
            {
                if (_delayLoad)
                {
                    return _instanceCache ??= CreateInstance(_type, this);
                }

                return CreateInstance(_type, this);
            }
        }

        private static object CreateInstance(Type type, Registration owner = null)
        {
            // a type registered under itself is built here, not resolved through its own registration again
            if (_registrations.ContainsKey(type) && _registrations[type] != owner)
                return _registrations[type].Instance;

            ConstructorInfo constructorInfo = type.GetConstructors().First();

            ParameterInfo[]  parameterInfo = constructorInfo.GetParameters();
            IEnumerable<object> arguments = parameterInfo.Select(parameter => CreateInstance(parameter.ParameterType));

            return Activator.CreateInstance(type, arguments.ToArray());
        }
    }
}
