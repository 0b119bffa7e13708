/*
 * Builds a settings saver for the named file, inside the folder that UpdateFolders prepares, with
 * binary serialization and encrypted saving through the default cryptor. It returns null when that
 * folder can't be ensured or when any step throws, so callers must check for null before saving.
 */
using Common.Core.Serialization;
using Common.WinInterop.Cryptography;
using Common.WinInterop.Serialization;

namespace App
{
    /// <summary>
    /// Creates XmlFileSettingsSaver instances
    /// </summary>
    public static class PathResolver
    {
        public static XmlFileSettingsSaver CreateSettingsSaver(string fileName)
        {
            try
            {
                if (UpdateFolders.EnsureExists(true))
                {
                    return new XmlFileSettingsSaver
                    {
                        PathToSettingsFile = UpdateFolders.GetFullPath(fileName),
                        UseBinarySerialization = true,
                        SecureSave = true,
                        CurrentCryptor = EnhancedRijndaelCryptor.DefaultCryptor
                    };
                }
                return null;
            }
            catch
            {
                return null;
            }

        }
    }
}
