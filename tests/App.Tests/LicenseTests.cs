using System;
using System.IO;
using App;
using Common.Core.Exceptions;
using Xunit;

namespace App.Tests
{
    [Collection("stub server")]
    public class LicenseTests
    {
        private static readonly LicenseManager Manager = LicenseManager.Instance;

        [Fact]
        public void NoStoredLicenceIsNotActivated()
        {
            File.Delete(UpdateFolders.GetFullPath("license.dat"));
            Assert.Equal(LicenseKind.None2, Manager.GetLicense(true).LicenseType);
        }

        [Fact]
        public void ActivationIsRefusedWithTheRefusalsText()
        {
            ActivationResult refused = Activate(ActivationKeyFormatter.Format("abcde12345fghij67890", false));
            Assert.Equal(7, Assert.IsType<ErrorCodeException>(refused.Error).ErrorCode);
            Assert.Equal("Registration server failed to process the request.\r\nWrong serial number",
                RegistrationMessages.GetErrorMessage(Manager.EncodeActivationResult(refused)));
            Assert.Equal(LicenseKind.None2, Manager.GetLicense(true).LicenseType);

            // an ill-formed key is not sent
            ActivationResult illFormed = Activate("ABCDE-12345");
            Assert.True(illFormed.IsKeyInvalid);
            Assert.StartsWith("Registration code is invalid.", RegistrationMessages.GetErrorMessage(Manager.EncodeActivationResult(illFormed)));
        }

        [Fact]
        public void TrialRequestIsRefused()
        {
            bool? failed = null;
            int code = 0;
            Common.Core.Action<bool, int> handler = (f, c) => { failed = f; code = c; };
            Manager.TrialRequestCompleted += handler;
            try
            {
                Manager.RequestTrial("someone@mail.example");
            }
            finally
            {
                Manager.TrialRequestCompleted -= handler;
            }
            Assert.True(failed);
            Assert.Equal(5, code);
        }

        [Fact]
        public void AlteredLicenceFileIsNotAccepted()
        {
            var forged = new StoredLicense { Key = "ABCDE-12345-FGHIJ-67890", ProductId = "WLTRWIN-SINGLE", Signature = Convert.ToBase64String(new byte[256]) };
            Assert.True(Manager.SettingsSaver.SaveSettings(forged, null));
            Assert.Equal(LicenseKind.None2, Manager.GetLicense(true).LicenseType);

            string path = UpdateFolders.GetFullPath("license.dat");
            byte[] data = File.ReadAllBytes(path);
            data[data.Length / 2] ^= 0xFF;
            File.WriteAllBytes(path, data);
            Assert.Equal(LicenseKind.None2, Manager.GetLicense(true).LicenseType);
        }

        [Fact]
        public void FormatGivesTheKeysOneForm()
        {
            Assert.Equal("ABCDE-12345-FGHIJ-67890", ActivationKeyFormatter.Format(" abcde 12345-fghij_67890\r\n", false));
            Assert.Equal(string.Empty, ActivationKeyFormatter.Format("ABCDE-12345-FGHIJ", false));
            Assert.Equal(string.Empty, ActivationKeyFormatter.Format("ABCDE-12345-FGHIJ-67890-K", false));
            Assert.Equal("ABCDE-12345-FG", ActivationKeyFormatter.Format("abcde12345fg", true));
        }

        private static ActivationResult Activate(string key)
        {
            ActivationResult result = null;
            Common.Core.Action<ActivationKeyFormatter, ActivationResult> handler = (m, r) => result = r;
            Manager.ActivationCompleted += handler;
            try
            {
                Manager.Activate(key, null);
            }
            finally
            {
                Manager.ActivationCompleted -= handler;
            }
            return result;
        }
    }
}
