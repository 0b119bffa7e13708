namespace App
{
    /// <summary>
    /// The licence server's public key (PEM), which the licences it signs must verify with.
    /// </summary>
    public abstract class PublicKeyProviderBase
    {
        public abstract string PublicKeyPem { get; }
    }
}
