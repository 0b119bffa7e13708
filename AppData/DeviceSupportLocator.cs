using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.IO;
using Common.WinInterop.Win32;
using Common.WinInterop.Helpers;
using Microsoft.Win32;

namespace App.Data
{
    public static class DeviceSupportLocator
    {
        public const string ITunesMobileDeviceFileName = "iTunesMobileDevice.dll";
        public const string AirTrafficHostFileName = "AirTrafficHost.dll";
        public const string CoreFoundationFileName = "CoreFoundation.dll";

        public static Platform CurrentPlatform;
        public static string ITunesExecutablePath;

        /// <summary>
        /// Initializes the <see cref="DeviceSupportLocator"/> class.
        /// </summary>
        static DeviceSupportLocator()
        {
            // Pointer size tells the process bitness, 4 bytes for 32-bit and 8 for 64-bit; any
            // other size leaves CurrentPlatform at its default.
            int size = IntPtr.Size;
            if (size == 4)
            {
                CurrentPlatform = Platform.X86;
                return;
            }
            if (size == 8)
            {
                CurrentPlatform = Platform.X64;
            }
        }
        /// <summary>
        /// Adds the located driver directories to the PATH environment variable.
        /// </summary>
        public static bool TryAddDriverPathsToEnvironment()
        {
            string mobileDeviceDir;
            string airTrafficHostDir;
            LocateSupportDirectories(out mobileDeviceDir, out airTrafficHostDir);
            // PATH is changed only when both folders are found; otherwise nothing is added.
            if (mobileDeviceDir != null && airTrafficHostDir != null)
            {
                string[] strings = new string[3];
                // The current PATH stays first, so folders already on it are searched before the
                // added ones. Only this process's environment changes, and each successful call
                // appends the folders again.
                strings[0] = Environment.GetEnvironmentVariable("PATH");
                strings[1] = mobileDeviceDir;
                strings[2] = airTrafficHostDir;
                // E.g. "C:\Windows" with folders A and B gives "C:\Windows;A;B". A null PATH is
                // joined as empty and leaves a leading ";".
                Environment.SetEnvironmentVariable("PATH", string.Join(";", strings));
                return true;
            }
            return false;
        }
        /// <summary>
        /// Initializes the itunes installation path from windows registry.
        /// </summary>
        private static string InitITunesInstallationPathFromWindowsRegistry()
        {
            string iTunesApplicationSupportDir = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Application Support", "InstallDir", null);
            if (!string.IsNullOrEmpty(iTunesApplicationSupportDir))
            {
                // The stored value needs its trailing backslash for this swap, e.g. "C:\Program
                // Files\Common Files\Apple\Apple Application Support\" becomes
                // "...\Apple\iTunes\iTunes.exe"; without one the path is left as it was.
                iTunesApplicationSupportDir = iTunesApplicationSupportDir.Replace(@"Apple Application Support\", @"iTunes\");
                return Path.Combine(iTunesApplicationSupportDir, "iTunes.exe");
            }
            // ProgramW6432 points to the 64-bit Program Files even in a 32-bit process; the
            // literal is the last resort when it is unset.
            iTunesApplicationSupportDir = Environment.GetEnvironmentVariable("ProgramW6432");
            if (string.IsNullOrEmpty(iTunesApplicationSupportDir))
            {
                iTunesApplicationSupportDir = @"C:\Program Files";
            }
            return Path.Combine(iTunesApplicationSupportDir, @"iTunes\iTunes.exe");
        }
        /// <summary>
        /// Adds the located common driver directory to the PATH environment variable.
        /// </summary>
        public static bool TryAddAppleSupportToPath()
        {
            string iTunesApplicationSupportDir = LocateCommonDriverDirectory();
            // This runs whether or not the driver directory is found, and it stores the full path
            // of iTunes.exe, not a folder.
            ITunesExecutablePath = InitITunesInstallationPathFromWindowsRegistry();
            if (iTunesApplicationSupportDir != null)
            {
                string[] strings = new[]
                {
                    Environment.GetEnvironmentVariable("PATH"),
                    iTunesApplicationSupportDir
                };
                Environment.SetEnvironmentVariable("PATH", string.Join(";", strings));
                return true;
            }
            return false;
        }
        /// <summary>
        /// Locates the directory of the common driver library.
        /// </summary>
        public static string LocateCommonDriverDirectory()
        {
            var libs = new[]
            {
                new RegistryLookup
                {
                    RegKeyName = @"SOFTWARE\Apple Inc.\Apple Application Support",
                    ValueName = "InstallDir",
                    PathTransformation = RegistryLookup.PathTransform.AsIs
                },
                new RegistryLookup
                {
                    RegKeyName = @"SOFTWARE\Wow6432Node\Apple Inc.\Apple Application Support",
                    ValueName = "InstallDir",
                    PathTransformation = RegistryLookup.PathTransform.AsIs
                }
            };
            // Only the Common Files folder is tried before the registry, and only the presence of
            // CoreFoundation.dll counts.
            return GrabDirPathFromRegistryValue(
                CoreFoundationFileName,
                new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + (@"\Apple\Apple Mobile Device Support\bin")
                },
                libs);
        }

        /// <summary>
        /// Grabs the dir path from registry value.
        /// </summary>
        /// <param name="dllFileName">Name of the DLL file.</param>
        /// <param name="dirFallbackPaths">The dir fallback paths.</param>
        /// <param name="libs">The libs.</param>
        private static string GrabDirPathFromRegistryValue(string dllFileName, string[] dirFallbackPaths, RegistryLookup[] libs)
        {
            // Fixed folders are checked first, in order, and the registry only when none of them
            // holds dllFileName; the first hit wins and null means nothing was found.
            String dir = null;
            for (int i = 0; i < dirFallbackPaths.Length; i++)
            {
                string path = dirFallbackPaths[i];
                if (!string.IsNullOrEmpty(path))
                {
                    if (File.Exists(Path.Combine(path, dllFileName)) == true)
                    {
                        dir = path;
                        break;
                    }
                }
            }
            if (dir == null)
            {
                int i = 0;
                while(i < libs.Length)
                {
                    var lib = libs[i];
                    // Keys are read from HKLM; a missing key or value gives an empty string and
                    // the next lookup is tried.
                    RegistryKey key = RegistryHelper.SafeOpenSubKey(Registry.LocalMachine, lib.RegKeyName, false);
                    string value = Convert.ToString(RegistryHelper.SafeGetValue(key, lib.ValueName, null, RegistryValueOptions.None));
                    if(!string.IsNullOrEmpty(value))
                    {
                        string filePath;
                        switch(lib.PathTransformation)
                        {
                            case RegistryLookup.PathTransform.AppendFileName:
                            {
                                filePath = Path.Combine(value, dllFileName);
                                break;
                            }
                            case RegistryLookup.PathTransform.ParentDirectory:
                            {
                                filePath = Path.Combine(Path.GetDirectoryName(value), dllFileName);
                                break;
                            }
                            default:
                            {
                                filePath = value;
                                break;
                            }
                        }
                        // The transformed value must name an existing file; the returned directory
                        // is that file's folder, e.g. "D:\X\CoreFoundation.dll" gives "D:\X".
                        if (File.Exists(filePath))
                        {
                            dir = Path.GetDirectoryName(filePath);
                            break;
                        }
                    }
                    i++;
                }
            }
            return dir;
        }

        /// <summary>
        /// Determines whether both driver directories can be located.
        /// </summary>
        public static bool IsAppleSupportInstalled()
        {
            string mobileDeviceDir;
            string airTrafficHostDir;
            LocateSupportDirectories(out mobileDeviceDir, out airTrafficHostDir);
            // True only when both the mobile-device and air-traffic-host folders are found.
            return !(mobileDeviceDir == null || airTrafficHostDir == null);
        }

        /// <summary>
        /// Verifies the proc exported.
        /// </summary>
        /// <param name="lpName">Name of the lp.</param>
        /// <param name="procName">Name of the proc.</param>
        internal static bool ModuleExportExists(string lpName, string procName)
        {
            bool flag;
            // GetModuleHandle only finds a module already loaded in this process and never loads
            // it, so an unloaded library reports false.
            IntPtr module = NativeCode.GetModuleHandle(lpName);
            if (!(module != IntPtr.Zero))
            {
                flag = false;
            }
            else
            {
                IntPtr procAddress = NativeCode.GetProcAddress(module, procName);
                flag = procAddress != IntPtr.Zero;
            }
            return flag;
        }
        /// <summary>
        /// Reads a binary property list file.
        /// </summary>
        /// <param name="plistPath">The property list file path.</param>
        public static Dictionary<object, object> ReadBinaryPlist(string plistPath)
        {
            // Null is returned for a missing file, any read or parse failure, or a root that is
            // not a dictionary.
            if (File.Exists(plistPath))
            {
                try
                {
                    byte[] bplist = File.ReadAllBytes(plistPath);
                    return CoreFoundation.ReadPropertyListFromPointer(CoreFoundation.CreateCFDataFromBytes(bplist, -1), true) as Dictionary<object, object>;
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Locates the directories of the mobile device and air traffic host libraries.
        /// </summary>
        /// <param name="mobileDeviceDir">The mobile device library directory.</param>
        /// <param name="airTrafficHostDir">The air traffic host library directory.</param>
        public static void LocateSupportDirectories(out string mobileDeviceDir, out string airTrafficHostDir)
        {
            // Both registry views are queried, native first and then Wow6432Node, so a 32-bit
            // install is also found from a 64-bit process.
            RegistryLookup[] mobileDeviceLookups =
            {
                new RegistryLookup
                {
                    RegKeyName = @"SOFTWARE\Apple Inc.\Apple Application Support",
                    ValueName = "InstallDir",
                    PathTransformation = RegistryLookup.PathTransform.AsIs
                },
                new RegistryLookup
                {
                    RegKeyName = @"SOFTWARE\Wow6432Node\Apple Inc.\Apple Application Support",
                    ValueName = "InstallDir",
                    PathTransformation = RegistryLookup.PathTransform.AsIs
                }
            };
            // Two folder spellings under Common Files are tried in this order before the registry.
            mobileDeviceDir = GrabDirPathFromRegistryValue(
                ITunesMobileDeviceFileName,
                new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + (@"\Apple\Apple Mobile Device Support\bin"),
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles)+ (@"\Apple\Mobile Device Support\bin")
                },
                mobileDeviceLookups);
            RegistryLookup[] airTrafficHostLookups =
            {
                new RegistryLookup
                {
                    RegKeyName = @"SOFTWARE\Apple Inc.\iTunes",
                    ValueName = "InstallDir",
                    PathTransformation = RegistryLookup.PathTransform.AppendFileName
                },
                new RegistryLookup
                {
                    RegKeyName = @"SOFTWARE\Wow6432Node\Apple Inc.\iTunes",
                    ValueName = "InstallDir",
                    PathTransformation = RegistryLookup.PathTransform.AppendFileName
                }
            };
            // Each output is located on its own, so either may be null while the other is set.
            airTrafficHostDir = GrabDirPathFromRegistryValue(
                AirTrafficHostFileName,
                new[] { Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Apple\Internet Services" },
                airTrafficHostLookups);
        }

        /// <summary>
        /// One registry place to look: HKLM key, value name, and how the stored path becomes the
        /// file path that is tested.
        /// </summary>
        private sealed class RegistryLookup
        {
            public string RegKeyName { get; set; }

            public string ValueName { get; set; }

            public PathTransform PathTransformation { get; set; }

            public enum PathTransform
            {
                AsIs = 0,
                AppendFileName = 1,
                ParentDirectory = 2,
            }
        }
    }
}
