using System.Security.Principal;

namespace Common.WinInterop.Helpers
{
    /// <summary>
    /// Facts about the Windows user the program runs as.
    /// </summary>
    public static class WindowsUsersHelper
    {
        /// <summary>True if the current user is in the role, for example Administrator.</summary>
        public static bool IsCurrentUserInRole(WindowsBuiltInRole role)
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(role);
            }
        }
    }
}
