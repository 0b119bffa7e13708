using System;

namespace App
{
    /// <summary>
    /// How an activation ended: at most one of the flags is set, or <see cref="Error"/>.
    /// </summary>
    public sealed class ActivationResult
    {
        public string ActivationKey { get; set; }
        public bool IsActivated { get; set; }
        public bool IsAlreadyActivated { get; set; }
        public bool IsKeyInvalid { get; set; }
        public bool IsKeyExpired { get; set; }
        public bool IsKeyBlocked { get; set; }
        public bool IsLimitReached { get; set; }
        public bool IsWrongProduct { get; set; }
        public bool IsServerUnavailable { get; set; }
        public bool IsCancelled { get; set; }
        public Exception Error { get; set; }

        public bool HasError
        {
            get { return Error != null; }
        }
    }
}
