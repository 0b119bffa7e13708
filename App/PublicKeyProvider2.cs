/*
 * Supplies the base-64 public key text that the key provider base exposes, returned as the same
 * constant string on every read.
 */
namespace App
{
    internal sealed class PublicKeyProvider2 : KeyProviderBase
    {
        /// <summary>
        /// Public key
        /// </summary>
        public override string PublicKey
        {
            get
            {
                // The verbatim literal keeps its line breaks, so the returned text begins and ends
                // with a newline around the base-64 lines, with no header lines.
                return
@"
MIIBtzCCASwGByqGSM44BAEwggEfAoGBAPjZigWSIcyW/ZaXUNA/YSxLoUN+uim5
4rzcJ4PeOkdKd2fuWK0BvCITKq6vnPJ7DBFf+FZW2M9hZ58wHp2KD3cWM3F1X/M5
hRc+LqmJ6B0otsHhE2UU/vAgjDAWRSieG3eXLqTj1RdjiXjPF2vaawbdArUFfQuk
pUGcgOi/CZmLAhUAwb1ltNer5BM/aiLN6NwbAJiYEG8CgYEA4EQ0npnyTyVW1IUj
SfXD3f4+Zghu8crzQ7q1CFrKMBCIeDxUtxVV9OdeFCznTgkePUG+GoYUolklnh9b
QRx/vuMKycYe8INWegnHOCFaOzFmAvxdpFcLBwn7fM8Osr/n0SSR9yh1wl65bCn2
f0MfcklOKlbofd3qN1omiaC69uYDgYQAAoGAHDYkbopJ+d3vVB6gIohob9uXZPcw
dotjyqGham5MA/yRmb99Hp7YX04N9SwT8Oahr67grFnzihDJwWSmlQSoreab8kX1
ykRdTT1XaCGKPHf4KoHNBGsRi5Hk0OlA3gPfamFbiX62tKYXcSdtYAnXMWKT6Iqa
xsPEmJ9yURUuPSQ=
";
            }
        }
    }
}
