using System;
using System.Security.Principal;

namespace Common.WinInterop.Helpers
{
    public static class WindowsUsersHelper
    {
        /// <summary>
        /// False when the role cannot be checked (not Windows, or no identity).
        /// </summary>
        public static bool IsCurrentUserInRole(WindowsBuiltInRole role)
        {
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(role);
                }
            }
            catch (PlatformNotSupportedException)
            {
                return false;
            }
        }
    }
}
