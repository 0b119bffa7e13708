using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Common.Core.Serialization;
using Common.WinInterop.Cryptography;

namespace Common.WinInterop.Serialization
{
    /// <summary>
    /// Keeps a settings object in a file as XML (<see cref="XmlSerializer"/>), in .NET's binary XML form when
    /// <see cref="UseBinarySerialization"/> is set, and encrypted with <see cref="CurrentCryptor"/> when
    /// <see cref="SecureSave"/> is set.
    /// </summary>
    public class XmlFileSettingsSaver : SettingsSaverBase
    {
        public string PathToSettingsFile { get; set; }
        public bool UseBinarySerialization { get; set; }
        public bool SecureSave { get; set; }
        public EnhancedRijndaelCryptor CurrentCryptor { get; set; }

        public override object LoadSettings(Type type, object context)
        {
            try
            {
                if (!File.Exists(PathToSettingsFile))
                    return null;
                byte[] data = File.ReadAllBytes(PathToSettingsFile);
                if (SecureSave)
                    data = CurrentCryptor.Decrypt(data);
                using (var stream = new MemoryStream(data))
                using (XmlReader reader = UseBinarySerialization
                    ? XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max)
                    : XmlReader.Create(stream))
                {
                    return new XmlSerializer(type).Deserialize(reader);
                }
            }
            catch (Exception)
            {
                // a file that cannot be read or decrypted counts as none
                return null;
            }
        }

        public override bool SaveSettings(object settings, object context)
        {
            try
            {
                byte[] data;
                using (var stream = new MemoryStream())
                {
                    using (XmlWriter writer = UseBinarySerialization
                        ? XmlDictionaryWriter.CreateBinaryWriter(stream)
                        : XmlWriter.Create(stream))
                    {
                        new XmlSerializer(settings.GetType()).Serialize(writer, settings);
                    }
                    data = stream.ToArray();
                }
                if (SecureSave)
                    data = CurrentCryptor.Encrypt(data);
                File.WriteAllBytes(PathToSettingsFile, data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
