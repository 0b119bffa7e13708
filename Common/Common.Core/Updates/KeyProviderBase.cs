namespace App
{
    /// <summary>
    /// A public key as base64 DER (SubjectPublicKeyInfo), line breaks allowed.
    /// </summary>
    public abstract class KeyProviderBase
    {
        public abstract string PublicKey { get; }
    }
}
