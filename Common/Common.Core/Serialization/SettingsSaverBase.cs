using System;

namespace Common.Core.Serialization
{
    /// <summary>
    /// Keeps a settings object somewhere and gives it back.
    /// </summary>
    public abstract class SettingsSaverBase
    {
        /// <summary>The stored settings of the type, or null if there are none or they cannot be read.</summary>
        public abstract object LoadSettings(Type type, object context);

        /// <summary>True if the settings were stored.</summary>
        public abstract bool SaveSettings(object settings, object context);
    }
}
