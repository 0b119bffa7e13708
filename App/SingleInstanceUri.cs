using Common.Core.WCFHelpers;
using Common.WinInterop.Cryptography;

namespace App
{
    /// <summary>
    /// WCF Uri with support of WALTR2
    /// </summary>
    public sealed class SingleInstanceUri : WCFUriBase
    {
        // ReSharper disable once InconsistentNaming
        private static string userNameHash = HashesEvaluator.GetMD5HashString(System.Environment.UserName);

        // ReSharper disable once InconsistentNaming
        private static string systemSuffix = "system";

        // ReSharper disable once InconsistentNaming
        public static string UserNameHash
        {
            // Hashing the Windows user name gives each user a separate single-instance address. A
            // new value applies to every Create call that follows.
            get { return userNameHash; }
            set { userNameHash = value; }
        }

        // ReSharper disable once InconsistentNaming
        public static string SystemSuffix
        {
            get { return systemSuffix; }
            set { systemSuffix = value; }
        }

        /// <summary>
        /// Domain name is hardcoded in WALTR2
        /// </summary>
        public override string Domain
        {
            // The setters throw, so these parts of the address are the same for every instance.
            get { return "Dratedex"; }
            set { throw new System.NotSupportedException(); }
        }

        /// <summary>
        /// Uri is hardcoded in WALTR2
        /// </summary>
        public override string BaseUriStaticPart
        {
            get { return "WALTR"; }
            set { throw new System.NotSupportedException(); }
        }

        /// <summary>
        /// Builds communication Uri for WALTR2 Single Instance server using provided suffix
        /// </summary>
        public static SingleInstanceUri Create(string suffix)
        {
            // UserNameHash is read on each call, so changing it affects only instances created
            // afterwards.
            return new SingleInstanceUri
            {
                UserName = UserNameHash,
                ServiceAddr = "WALTRSingleInstanceService",
                Suffix = suffix
            };
        }
    }
}
