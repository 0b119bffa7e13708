/*
 * Wraps a native AFC connection to a mobile device and exposes file and directory work on it:
 * listing, info lookup, creating, deleting, renaming, setting modification times, opening files
 * and copying whole files to and from .NET streams. Open chooses between a secure service start
 * and a house-arrest connection for an app, and most public methods pass a private ...Core twin to
 * device.Invoke, while the Core methods mostly call each other directly. Each filesystem call
 * builds a native operation from CoreFoundation strings, runs it through ProcessOperation and
 * converts the CF result into .NET dictionaries or lists. Files opened through the client are
 * tracked per path in openFiles so CloseFilesForPath and Close can close them, and Close leaves
 * the connection handle at zero. The copy loops report progress through the Progress event.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Common.Core;
using Common.Core.Synchronization;

namespace App.Data {
    public sealed class AfcClient : DeviceServiceBase {
        public const String AfcServiceName = "com.apple.afc";
        public const String AfcLegacyServiceName = "com.apple.afc2";
        public const String AllAppsName = "AllApps";

        public String AppIdentifier {
            get;
            private set;
        }
        /// <summary>
        /// Exposes the raw AFC connection pointer, which is IntPtr.Zero once CloseCore has run.
        /// </summary>
        internal IntPtr ConnectionHandle {
            get { return afcConnection; }
        }

        /// <summary>
        /// Native entry points in iTunesMobileDevice.dll, all cdecl. Where this class calls an
        /// Int32-returning function it treats 0 as success, and it treats an IntPtr.Zero return
        /// from the AFCOperationCreate functions as failure to build the operation.
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStartHouseArrestService", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AMDeviceStartHouseArrestService(DeviceHandle device, IntPtr appIdentifier, IntPtr options, out IntPtr service, Int32 context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceCreateHouseArrestService", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AMDeviceCreateHouseArrestService(DeviceHandle device, IntPtr appIdentifier, IntPtr options, out IntPtr connection);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionOpen", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AFCConnectionOpen(IntPtr socketHandle, UInt32 ioTimeout, out IntPtr connection);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionIsValid", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AFCConnectionIsValid(IntPtr connection);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionInvalidate", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AFCConnectionInvalidate(IntPtr connection);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionClose", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AFCConnectionClose(IntPtr connection);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionCreate", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCConnectionCreate(IntPtr allocator, Int32 socket, Boolean flag, IntPtr callback, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionCopyLastErrorInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCConnectionCopyLastErrorInfo(IntPtr connection);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionProcessOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AFCConnectionProcessOperation(IntPtr connection, IntPtr operation, Double timeout);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationGetResultStatus", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AFCOperationGetResultStatus(IntPtr operation);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationGetResultObject", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationGetResultObject(IntPtr operation);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDeviceInfoOpen", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AFCDeviceInfoOpen(IntPtr connection, out IntPtr info);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateGetDeviceInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateGetDeviceInfo(IntPtr allocator, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileInfoOpen", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AFCFileInfoOpen(IntPtr connection, Byte[] path, out IntPtr info);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateGetFileInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateGetFileInfo(IntPtr allocator, IntPtr path, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateGetSizeOfPathContents", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateGetSizeOfPathContents(IntPtr allocator, IntPtr path, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryOpen", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AFCDirectoryOpen(IntPtr connection, Byte[] path, out IntPtr directory);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryRead", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AFCDirectoryRead(IntPtr connection, IntPtr directory, out IntPtr entry);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryClose", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AFCDirectoryClose(IntPtr connection, IntPtr directory);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateReadDirectory", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateReadDirectory(IntPtr allocator, IntPtr path, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryCreate", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AFCDirectoryCreate(IntPtr connection, Byte[] path);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateMakeDirectory", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateMakeDirectory(IntPtr allocator, IntPtr path, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCRenamePath", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AFCRenamePath(IntPtr connection, Byte[] oldPath, Byte[] newPath);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateRenamePath", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateRenamePath(IntPtr allocator, IntPtr oldPath, IntPtr newPath, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCRemovePath", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AFCRemovePath(IntPtr connection, Byte[] path);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateRemovePath", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateRemovePath(IntPtr allocator, IntPtr path, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateSetModTime", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateSetModTime(IntPtr allocator, IntPtr path, UInt64 modTime, IntPtr context);

        /// <summary>
        /// Native AFC connection shared by every Core method; CloseCore sets it to IntPtr.Zero so a
        /// second close does nothing.
        /// </summary>
        private IntPtr afcConnection = IntPtr.Zero;
        /// <summary>
        /// Files opened through this client, keyed by the exact path string passed to OpenFileCore,
        /// so several handles can share one key while two spellings of the same path get separate
        /// keys. Lists are removed once they become empty.
        /// </summary>
        private readonly Dictionary<String, List<AfcFile>> openFiles = new Dictionary<String, List<AfcFile>>();

        /// <summary>
        /// Only OpenCore creates instances. The house-arrest branch passes IntPtr.Zero as
        /// connectionHandle to the base, and the secure-service branch passes the service
        /// connection.
        /// </summary>
        private AfcClient(DeviceInfo device, String appIdentifier, IntPtr connectionHandle, IntPtr afcConnection)
            : base(device, connectionHandle) {
            AppIdentifier = appIdentifier;
            this.afcConnection = afcConnection;
        }

        /// <summary>
        /// Checks arguments before touching the device: a null device and a null or empty app
        /// identifier throw ArgumentNullException, and a device that is not connected throws
        /// ArgumentException. A native setup failure does not throw; OpenCore returns null instead.
        /// </summary>
        internal static AfcClient Open(DeviceInfo device, String appIdentifier) {
            if (device == null) {
                throw new ArgumentNullException(StringTable.Get(21536));
            }
            if (!device.IsConnected) {
                throw new ArgumentException(StringTable.Get(21549), StringTable.Get(21536));
            }
            if (String.IsNullOrEmpty(appIdentifier)) {
                throw new ArgumentNullException(StringTable.Get(21622));
            }
            return device.Invoke(new Common.Core.Func<AfcClient, DeviceInfo, String>(OpenCore), device, appIdentifier);
        }
        /// <summary>
        /// Picks one of two ways to connect. If the identifier equals either of two StringTable
        /// entries, it is used as a service name for AMDeviceSecureStartService; the service socket
        /// is wrapped by AFCConnectionCreate and given the service's secure IO context. Any other
        /// identifier opens a house-arrest AFC connection for that app. Every failed step falls
        /// through to the null return.
        /// </summary>
        private static AfcClient OpenCore(DeviceInfo device, String appIdentifier) {
            if (appIdentifier == StringTable.Get(1040) || appIdentifier == StringTable.Get(289)) {
                IntPtr connectionHandle;
                if (AMDeviceSecureStartService(device.ActiveHandle, CoreFoundation.CreateCFStringFromString(appIdentifier), 0, out connectionHandle) == 0) {
                    IntPtr afcConnection;
                    Int32 socket = AMDServiceConnectionGetSocket(connectionHandle);
                    // A zero socket is taken as failure, so no AFC connection is built on it.
                    if (socket != 0) {
                        afcConnection = AFCConnectionCreate(IntPtr.Zero, socket, false, IntPtr.Zero, IntPtr.Zero);
                        if (afcConnection != IntPtr.Zero) {
                            IntPtr secureContext = AMDServiceConnectionGetSecureIOContext(connectionHandle);
                            // The client is returned only after the secure context is attached; if
                            // attaching fails, the method returns null.
                            if (AFCConnectionSetSecureContext(afcConnection, secureContext) == 0) {
                                return new AfcClient(device, appIdentifier, connectionHandle, afcConnection);
                            }
                        }
                    }
                }
            } else {
                IntPtr afcConnection;
                if (AMDeviceCreateHouseArrestService(device.ActiveHandle, CoreFoundation.CreateCFStringFromString(appIdentifier), IntPtr.Zero, out afcConnection) == 0) {
                    return new AfcClient(device, appIdentifier, IntPtr.Zero, afcConnection);
                }
            }
            return null;
        }

        internal Boolean IsConnected() {
            return device.Invoke<Boolean>(new Common.Core.Func<Boolean>(IsConnectedCore));
        }
        /// <summary>
        /// AFCConnectionIsValid returns nonzero for a usable connection.
        /// </summary>
        private Boolean IsConnectedCore() {
            return AFCConnectionIsValid(afcConnection) != 0;
        }

        internal void Close() {
            device.Invoke(new Common.Core.Action(CloseCore));
        }
        /// <summary>
        /// Closes every tracked file before closing the connection. The keys are copied to a list
        /// first because CloseFilesForPathCore removes entries from openFiles, and removing entries
        /// while enumerating the Keys collection directly would throw InvalidOperationException.
        /// </summary>
        private void CloseCore() {
            if (afcConnection != IntPtr.Zero) {
                List<String> paths = new List<String>(openFiles.Keys);
                for (Int32 i = 0; i < paths.Count; i++) {
                    CloseFilesForPathCore(paths[i]);
                }
                AFCConnectionClose(afcConnection);
                afcConnection = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Reads a size limit from the device info entry StringTable 21639 and returns it when it
        /// parses as UInt64. If the info is missing, the key is absent or the value does not parse,
        /// it returns 0x200000000 bytes, which is 8,589,934,592 (8 GiB).
        /// </summary>
        public UInt64 GetMaxFileSize() {
            Dictionary<String, String> info = GetDeviceInfo();
            String value = null;
            if (info != null) {
                if (info.TryGetValue(StringTable.Get(21639), out value)) {
                    UInt64 size;
                    if (UInt64.TryParse(value, out size)) {
                        return size;
                    }
                }
            }
            return 0x200000000;
        }
        /// <summary>
        /// Same lookup as GetMaxFileSize, but uses entry StringTable 21664 and falls back to
        /// 0x100000000 bytes, which is 4,294,967,296 (4 GiB).
        /// </summary>
        public UInt64 GetMaxFileSizeLegacy() {
            Dictionary<String, String> info = GetDeviceInfo();
            String value = null;
            if (info != null) {
                if (info.TryGetValue(StringTable.Get(21664), out value)) {
                    UInt64 size;
                    if (UInt64.TryParse(value, out size)) {
                        return size;
                    }
                }
            }
            return 0x100000000;
        }
        public Dictionary<String, String> GetDeviceInfo() {
            return device.Invoke(new Common.Core.Func<Dictionary<String, String>>(GetDeviceInfoCore));
        }
        /// <summary>
        /// Returns null when the operation cannot be built, fails on the device, or its result does
        /// not convert to a dictionary. Otherwise only pairs whose key and value are both strings
        /// are copied, so the result can be empty but never contains non-string data.
        /// </summary>
        private Dictionary<String, String> GetDeviceInfoCore() {
            Dictionary<String, String> result = null;
            IntPtr operation = AFCOperationCreateGetDeviceInfo(IntPtr.Zero, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                if (ProcessOperation(operation)) {
                    IntPtr resultObject = AFCOperationGetResultObject(operation);
                    Dictionary<Object, Object> values = CoreFoundation.CFDictionaryToObjectDictionary(resultObject, true);
                    if (values != null) {
                        result = new Dictionary<String, String>();
                        foreach (KeyValuePair<Object, Object> pair in values) {
                            String key = pair.Key as String;
                            String value = pair.Value as String;
                            if (key != null && value != null) {
                                result[key] = value;
                            }
                        }
                    }
                }
            }
            return result;
        }

        public List<String> ListDirectory(String path) {
            return device.Invoke(new Common.Core.Func<List<String>, String>(ListDirectoryCore), path);
        }
        /// <summary>
        /// Returns null on failure and an empty list for a directory with no kept entries, so
        /// callers can tell the two apart. Non-string entries and the two names held in StringTable
        /// 21687 and 21690 are dropped.
        /// </summary>
        private List<String> ListDirectoryCore(String path) {
            List<String> result = null;
            IntPtr cfPath = CoreFoundation.CreateCFStringFromString(path);
            IntPtr operation = AFCOperationCreateReadDirectory(IntPtr.Zero, cfPath, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                if (ProcessOperation(operation)) {
                    IntPtr resultObject = AFCOperationGetResultObject(operation);
                    Object[] entries = CoreFoundation.CFArrayToObjectArray(resultObject, true);
                    if (entries != null) {
                        result = new List<String>();
                        for (Int32 i = 0; i < entries.Length; i++) {
                            String entry = entries[i] as String;
                            if (entry != null && entry != StringTable.Get(21687) && entry != StringTable.Get(21690)) {
                                result.Add(entry);
                            }
                        }
                    }
                }
                // cfPath is released only after the operation was created and processed, because
                // the operation was built from it.
                CoreFoundation.ReleaseIfNotNull(cfPath);
            }
            return result;
        }

        public Dictionary<String, String> GetFileInfo(String path) {
            return device.Invoke(new Common.Core.Func<Dictionary<String, String>, String>(GetFileInfoCore), path);
        }
        /// <summary>
        /// Builds a string-only info dictionary like GetDeviceInfoCore. When the type entry
        /// (StringTable 21695) equals StringTable 21710 and a target entry (StringTable 21725)
        /// exists, the result is replaced by a recursive lookup of that target. The target string
        /// is then added under StringTable 21746 unless the target's own info already has that key.
        /// If the target lookup fails, the whole result is null.
        /// </summary>
        private Dictionary<String, String> GetFileInfoCore(String path) {
            Dictionary<String, String> result = null;
            IntPtr cfPath = CoreFoundation.CreateCFStringFromString(path);
            IntPtr operation = AFCOperationCreateGetFileInfo(IntPtr.Zero, cfPath, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                if (ProcessOperation(operation)) {
                    IntPtr resultObject = AFCOperationGetResultObject(operation);
                    Dictionary<Object, Object> values = CoreFoundation.CFDictionaryToObjectDictionary(resultObject, true);
                    if (values != null) {
                        result = new Dictionary<String, String>();
                        foreach (KeyValuePair<Object, Object> pair in values) {
                            String key = pair.Key as String;
                            String value = pair.Value as String;
                            if (key != null && value != null) {
                                result[key] = value;
                            }
                        }
                        String type = null;
                        if (result.TryGetValue(StringTable.Get(21695), out type)) {
                            if (type == StringTable.Get(21710)) {
                                String target;
                                if (result.TryGetValue(StringTable.Get(21725), out target)) {
                                    result = GetFileInfoCore(target);
                                    if (result != null) {
                                        if (!result.ContainsKey(StringTable.Get(21746))) {
                                            result.Add(StringTable.Get(21746), target);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                CoreFoundation.ReleaseIfNotNull(cfPath);
            }
            return result;
        }
        /// <summary>
        /// Static helpers that read a dictionary returned by GetFileInfo; null info or a missing
        /// type entry gives false.
        /// </summary>
        public static Boolean IsDirectory(Dictionary<String, String> info) {
            String value = null;
            if (info != null) {
                // The type entry is compared with StringTable 21763 for directories.
                if (info.TryGetValue(StringTable.Get(21695), out value)) {
                    if (value == StringTable.Get(21763)) {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Uses the same type key as IsDirectory, compared with StringTable 21778.
        /// </summary>
        public static Boolean IsSymbolicLink(Dictionary<String, String> info) {
            String value = null;
            if (info != null) {
                if (info.TryGetValue(StringTable.Get(21695), out value)) {
                    if (value == StringTable.Get(21778)) {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// A parsed size from entry StringTable 7070 is returned only for info that IsSymbolicLink
        /// accepts. Directories, null info, unparsable values and every other type return 0.
        /// </summary>
        public static UInt64 GetFileSize(Dictionary<String, String> info) {
            if (IsSymbolicLink(info)) {
                String value = null;
                if (info.TryGetValue(StringTable.Get(7070), out value)) {
                    UInt64 size;
                    if (UInt64.TryParse(value, out size)) {
                        return size;
                    }
                }
            } else if (IsDirectory(info)) {
                return 0;
            }
            return 0;
        }
        /// <summary>
        /// Reads a nanosecond count since 1970-01-01 from entry StringTable 21793, or from
        /// StringTable 21810 if the first is missing or unparsable. For example, "1500000000"
        /// becomes 1500000000 / 1e9 = 1.5 seconds after the epoch. The result has
        /// DateTimeKind.Unspecified, and null means neither entry gave a number.
        /// </summary>
        public static DateTime? GetModifiedTime(Dictionary<String, String> info) {
            if (info == null) {
                return null;
            }
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            String value = null;
            if (info.TryGetValue(StringTable.Get(21793), out value)) {
                UInt64 s;
                if (UInt64.TryParse(value, out s)) {
                    // Dividing by 1e9 converts to double seconds, so sub-second parts are kept as
                    // fractions, subject to double precision.
                    return epoch.AddSeconds(s / 1e9);
                }
            }
            if (info.TryGetValue(StringTable.Get(21810), out value)) {
                UInt64 s;
                if (UInt64.TryParse(value, out s)) {
                    return epoch.AddSeconds(s / 1e9);
                }
            }
            return null;
        }

        public Boolean CreateDirectory(String path) {
            return device.Invoke(new Common.Core.Func<Boolean, String>(CreateDirectoryCore), path);
        }
        /// <summary>
        /// Builds a make-directory operation and reports whether the device ran it with a zero
        /// status. The operation and the path string are released after processing, and false is
        /// returned if the operation could not be built.
        /// </summary>
        private Boolean CreateDirectoryCore(String path) {
            Boolean result = false;
            IntPtr cfPath = CoreFoundation.CreateCFStringFromString(path);
            IntPtr operation = AFCOperationCreateMakeDirectory(IntPtr.Zero, cfPath, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                result = ProcessOperation(operation);
                CoreFoundation.ReleaseIfNotNull(operation);
                CoreFoundation.ReleaseIfNotNull(cfPath);
            }
            return result;
        }

        public Boolean DeleteEntry(String path) {
            return device.Invoke(new Common.Core.Func<Boolean, String>(DeleteEntryCore), path);
        }
        /// <summary>
        /// Removes one path with a single remove operation. Non-empty directories go through
        /// DeleteDirectoryCore, which empties them first.
        /// </summary>
        private Boolean DeleteEntryCore(String path) {
            Boolean result = false;
            IntPtr cfPath = CoreFoundation.CreateCFStringFromString(path);
            IntPtr operation = AFCOperationCreateRemovePath(IntPtr.Zero, cfPath, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                result = ProcessOperation(operation);
                CoreFoundation.ReleaseIfNotNull(operation);
                CoreFoundation.ReleaseIfNotNull(cfPath);
            }
            return result;
        }

        public Boolean DeleteDirectory(String path) {
            return device.Invoke(new Common.Core.Func<Boolean, String>(DeleteDirectoryCore), path);
        }
        /// <summary>
        /// Deletes a tree depth first. Each child path is formed as the parent, a separator string
        /// from StringTable 6743 and the entry name. Only children reported as directories
        /// (recursed into) or symbolic links (removed directly) are deleted in the loop. After the
        /// first failure the remaining children are skipped, and the directory itself is removed
        /// only if every step succeeded. A listing failure returns false and deletes nothing.
        /// </summary>
        private Boolean DeleteDirectoryCore(String path) {
            Boolean result = true;
            List<String> entries = ListDirectoryCore(path);
            if (entries != null) {
                for (Int32 i = 0; i < entries.Count; i++) {
                    if (result) {
                        String entryPath = path + StringTable.Get(6743) + entries[i];
                        Dictionary<String, String> info = GetFileInfoCore(entryPath);
                        if (IsDirectory(info)) {
                            result &= DeleteDirectoryCore(entryPath);
                        } else if (IsSymbolicLink(info)) {
                            result &= DeleteEntryCore(entryPath);
                        }
                    }
                }
            } else {
                result = false;
            }
            if (result) {
                result &= DeleteEntryCore(path);
            }
            return result;
        }

        public Boolean RenamePath(String oldPath, String newPath) {
            return device.Invoke(new Common.Core.Func<Boolean, String, String>(RenamePathCore), oldPath, newPath);
        }
        /// <summary>
        /// Both paths become CF strings for the rename operation, and all three native objects are
        /// released after it runs.
        /// </summary>
        private Boolean RenamePathCore(String oldPath, String newPath) {
            Boolean result = false;
            IntPtr cfOldPath = CoreFoundation.CreateCFStringFromString(oldPath);
            IntPtr cfNewPath = CoreFoundation.CreateCFStringFromString(newPath);
            IntPtr operation = AFCOperationCreateRenamePath(IntPtr.Zero, cfOldPath, cfNewPath, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                result = ProcessOperation(operation);
                CoreFoundation.ReleaseIfNotNull(operation);
                CoreFoundation.ReleaseIfNotNull(cfOldPath);
                CoreFoundation.ReleaseIfNotNull(cfNewPath);
            }
            return result;
        }

        public Boolean SetModifiedTime(String path, DateTime time) {
            return device.Invoke(new Common.Core.Func<Boolean, String, DateTime>(SetModifiedTimeCore), path, time);
        }
        /// <summary>
        /// Inverse of GetModifiedTime: the time's distance from the 1970 epoch in seconds is
        /// multiplied by 1e9, so 1.5 seconds becomes 1500000000 nanoseconds. The time is used as
        /// given, with no conversion to UTC.
        /// </summary>
        private Boolean SetModifiedTimeCore(String path, DateTime time) {
            Boolean result = false;
            IntPtr cfPath = CoreFoundation.CreateCFStringFromString(path);
            UInt64 nanoseconds = (UInt64)((time - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds * 1e9);
            IntPtr operation = AFCOperationCreateSetModTime(IntPtr.Zero, cfPath, nanoseconds, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                result = ProcessOperation(operation);
                CoreFoundation.ReleaseIfNotNull(operation);
                CoreFoundation.ReleaseIfNotNull(cfPath);
            }
            return result;
        }

        /// <summary>
        /// Passes a null factory to OpenFileCore, leaving the choice of file object to
        /// AfcFile.Open.
        /// </summary>
        public AfcFile OpenFile(String path, FileAccess access, FileShare share, FileMode mode) {
            return device.Invoke(new Common.Core.Func<AfcFile, String, FileAccess, FileShare, FileMode, Common.Core.Func<AfcFile, AfcClient, String, IntPtr, Boolean, Boolean, FileShare>>(OpenFileCore), path, access, share, mode, (Common.Core.Func<AfcFile, AfcClient, String, IntPtr, Boolean, Boolean, FileShare>)null);
        }
        public AfcFile OpenFileWithOptions(String path, FileAccess access, FileShare share, FileMode mode, Boolean buffered) {
            // The factory captures the buffered flag and makes AfcFile.Open produce an
            // AfcFileStream with the handle and access flags it resolved.
            Common.Core.Func<AfcFile, AfcClient, String, IntPtr, Boolean, Boolean, FileShare> factory = delegate (AfcClient client, String filePath, IntPtr fileHandle, Boolean readable, Boolean writable, FileShare fileShare) {
                return new AfcFileStream(client, filePath, fileHandle, readable, writable, fileShare, buffered);
            };
            return device.Invoke(new Common.Core.Func<AfcFile, String, FileAccess, FileShare, FileMode, Common.Core.Func<AfcFile, AfcClient, String, IntPtr, Boolean, Boolean, FileShare>>(OpenFileCore), path, access, share, mode, factory);
        }
        /// <summary>
        /// A successful open is added to openFiles under its path string so the close methods can
        /// find it later. Any exception from AfcFile.Open is turned into null, and nothing is
        /// recorded.
        /// </summary>
        private AfcFile OpenFileCore(String path, FileAccess access, FileShare share, FileMode mode, Common.Core.Func<AfcFile, AfcClient, String, IntPtr, Boolean, Boolean, FileShare> factory) {
            try {
                AfcFile file = AfcFile.Open(this, path, access, share, mode, factory);
                if (file != null) {
                    List<AfcFile> files;
                    if (openFiles.TryGetValue(path, out files)) {
                        files.Add(file);
                    } else {
                        files = new List<AfcFile>();
                        files.Add(file);
                        openFiles.Add(path, files);
                    }
                }
                return file;
            } catch (Exception) {
                return null;
            }
        }

        public Boolean ReadFileToStream(String path, Stream target, Int32 bufferSize = 4096, Boolean rewind = false, CancelationObject cancelation = null) {
            return device.Invoke(new Common.Core.Func<Boolean, String, Stream, Int32, Boolean, CancelationObject>(ReadPathToStreamCore), path, target, bufferSize, rewind, cancelation);
        }
        /// <summary>
        /// Opens the file for exclusive read, copies it into target, then closes it through
        /// CloseFileCore, which also drops it from openFiles. It returns false if the open fails or
        /// throws.
        /// </summary>
        private Boolean ReadPathToStreamCore(String path, Stream target, Int32 bufferSize, Boolean rewind, CancelationObject cancelation = null) {
            try {
                AfcFile file = OpenFileCore(path, FileAccess.Read, FileShare.None, FileMode.Open, null);
                if (file != null) {
                    Boolean result = ReadFileToStreamCore(file, target, bufferSize, rewind, cancelation);
                    CloseFileCore(file);
                    return result;
                }
            } catch {
                return false;
            }
            return false;
        }

        public Boolean ReadFileToStream(AfcFile file, Stream target, Int32 bufferSize = 4096, Boolean rewind = false, CancelationObject cancelation = null) {
            return device.Invoke(new Common.Core.Func<Boolean, AfcFile, Stream, Int32, Boolean, CancelationObject>(ReadFileToStreamCore), file, target, bufferSize, rewind, cancelation);
        }
        /// <summary>
        /// Copies the file to target in chunks of at most bufferSize, starting at offset 0.
        /// Example: size 10000 with bufferSize 4096 reads 4096, 4096, then 1808 bytes, and the loop
        /// ends when r reaches 0. A zero-length file, or a bufferSize of 0, skips the loop and
        /// returns true unless cancellation was already requested. A failed ReadBlock, a
        /// cancellation or an exception gives false. SetFinished runs after the try block, so it is
        /// reached on both success and caught failure.
        /// </summary>
        private Boolean ReadFileToStreamCore(AfcFile file, Stream target, Int32 bufferSize, Boolean rewind, CancelationObject cancelation) {
            if (cancelation == null) {
                cancelation = new CancelationObject();
            }
            Boolean result = false;
            try {
                if (file != null) {
                    Int64 size = file.GetSize();
                    // Rewinding only happens on seekable targets; otherwise bytes are appended at
                    // the target's current position.
                    if (rewind && target.CanSeek) {
                        target.Position = 0;
                    }
                    Boolean success = !cancelation.IsCancelationRequested;
                    Int64 s = 0;
                    Int32 r = (size - s <= bufferSize) ? (Int32)(size - s) : bufferSize;
                    while (r > 0 && success) {
                        Byte[] bytes;
                        if (file.ReadBlock(s, (UInt32)r, out bytes)) {
                            target.Write(bytes, 0, bytes.Length);
                            // The offset advances by the bytes actually returned, not by the
                            // amount requested.
                            s += bytes.Length;
                            if (size - s < bufferSize) {
                                r = (Int32)(size - s);
                            } else {
                                r = bufferSize;
                            }
                            success = !cancelation.IsCancelationRequested;
                            // Progress reports the chunk size plus the running and total byte
                            // counts; both counts are converted to Single by the delegate
                            // signature.
                            OnProgress(file.Path, (UInt32)bytes.Length, s, size);
                        } else {
                            success = false;
                        }
                    }
                    result = success;
                }
            } catch {
                result = false;
            }
            cancelation.SetFinished();
            return result;
        }

        /// <summary>
        /// Unlike ReadFileToStream, only the open and close go through device.Invoke here; the copy
        /// loop runs directly in the caller's context.
        /// </summary>
        public Boolean ReadFileToStreamUnbuffered(String path, Stream target, Int32 bufferSize = 4096, Boolean rewind = false, CancelationObject cancelation = null) {
            try {
                AfcFile file = OpenFile(path, FileAccess.Read, FileShare.None, FileMode.Open);
                if (file != null) {
                    Boolean result = ReadFileToStreamUnbuffered(file, target, bufferSize, rewind, cancelation);
                    CloseFile(file);
                    return result;
                }
            } catch {
                return false;
            }
            return false;
        }
        public Boolean ReadFileToStreamUnbuffered(AfcFile file, Stream target, Int32 bufferSize = 4096, Boolean rewind = false, CancelationObject cancelation = null) {
            return ReadFileToStreamCore(file, target, bufferSize, rewind, cancelation);
        }

        public Boolean WriteFileFromStream(String path, Stream source, Int32 bufferSize = 4096, Boolean rewind = true, CancelationObject cancelation = null) {
            return device.Invoke(new Common.Core.Func<Boolean, String, Stream, Int32, Boolean, CancelationObject>(WritePathFromStreamCore), path, source, bufferSize, rewind, cancelation);
        }
        /// <summary>
        /// Opens with FileMode.Create and exclusive write access, copies source into the file, and
        /// closes it through CloseFileCore.
        /// </summary>
        private Boolean WritePathFromStreamCore(String path, Stream source, Int32 bufferSize, Boolean rewind, CancelationObject cancelation = null) {
            try {
                AfcFile file = OpenFileCore(path, FileAccess.Write, FileShare.None, FileMode.Create, null);
                if (file != null) {
                    Boolean result = WriteFileFromStreamCore(file, source, bufferSize, rewind, cancelation);
                    CloseFileCore(file);
                    return result;
                }
            } catch {
                return false;
            }
            return false;
        }

        public Boolean WriteFileFromStream(AfcFile file, Stream source, Int32 bufferSize = 4096, Boolean rewind = true, CancelationObject cancelation = null) {
            return device.Invoke(new Common.Core.Func<Boolean, AfcFile, Stream, Int32, Boolean, CancelationObject>(WriteFileFromStreamCore), file, source, bufferSize, rewind, cancelation);
        }
        /// <summary>
        /// Reads source in bufferSize chunks and writes each chunk at the running offset s until
        /// Read returns 0. It returns true only when the source is used up without a failed
        /// WriteBlock or a cancellation. Cancellation requested before the start returns false with
        /// nothing written, as does a null file. Exceptions are swallowed and give false.
        /// </summary>
        private Boolean WriteFileFromStreamCore(AfcFile file, Stream source, Int32 bufferSize, Boolean rewind, CancelationObject cancelation) {
            if (cancelation == null) {
                cancelation = new CancelationObject();
            }
            try {
                if (file != null) {
                    // Rewind defaults to true for writes, so a seekable source is copied from its
                    // start even if it was read earlier.
                    if (rewind && source.CanSeek) {
                        source.Position = 0;
                    }
                    Boolean success = !cancelation.IsCancelationRequested;
                    Byte[] bytes = new Byte[bufferSize];
                    Int64 s = 0;
                    while (success) {
                        Int32 b = source.Read(bytes, 0, bytes.Length);
                        if (b <= 0) {
                            break;
                        }
                        if (file.WriteBlock(bytes, s, (UInt32)b)) {
                            s += b;
                            success = !cancelation.IsCancelationRequested;
                        } else {
                            success = false;
                        }
                    }
                    return success;
                }
            } catch {}
            return false;
        }

        /// <summary>
        /// Only the open and close use device.Invoke; the write loop runs directly in the caller's
        /// context.
        /// </summary>
        public Boolean WriteFileFromStreamUnbuffered(String path, Stream source, Int32 bufferSize = 4096, Boolean rewind = true, CancelationObject cancelation = null) {
            try {
                AfcFile file = OpenFile(path, FileAccess.Write, FileShare.None, FileMode.Create);
                if (file != null) {
                    Boolean result = WriteFileFromStreamUnbuffered(file, source, bufferSize, rewind, cancelation);
                    CloseFile(file);
                    return result;
                }
            } catch {
                return false;
            }
            return false;
        }
        public Boolean WriteFileFromStreamUnbuffered(AfcFile file, Stream source, Int32 bufferSize = 4096, Boolean rewind = true, CancelationObject cancelation = null) {
            return WriteFileFromStreamCore(file, source, bufferSize, rewind, cancelation);
        }

        public AfcFile[] GetOpenFiles(String path) {
            return device.Invoke(new Common.Core.Func<AfcFile[], String>(GetOpenFilesCore), path);
        }
        /// <summary>
        /// Returns a copy of the list, so callers can close files from it while openFiles changes.
        /// A path with no tracked files gives an empty array, not null.
        /// </summary>
        private AfcFile[] GetOpenFilesCore(String path) {
            List<AfcFile> files;
            if (!openFiles.TryGetValue(path, out files) || files == null) {
                files = new List<AfcFile>();
            }
            return files.ToArray();
        }
        public void CloseFile(AfcFile file) {
            device.Invoke(new System.Action<AfcFile>(CloseFileCore), file);
        }
        /// <summary>
        /// Reads Path before closing the file, then removes this handle from its path's list and
        /// drops the list when it becomes empty. The file must not be null.
        /// </summary>
        private void CloseFileCore(AfcFile file) {
            String path = file.Path;
            file.Close();
            List<AfcFile> files;
            if (openFiles.TryGetValue(path, out files)) {
                if (files != null) {
                    files.Remove(file);
                    if (files.Count == 0) {
                        openFiles.Remove(path);
                    }
                }
            }
        }

        public void CloseFilesForPath(String path) {
            device.Invoke(new System.Action<String>(CloseFilesForPathCore), path);
        }
        /// <summary>
        /// Closes every tracked handle for the path and then removes the whole entry at once
        /// instead of one handle at a time.
        /// </summary>
        private void CloseFilesForPathCore(String path) {
            AfcFile[] files = GetOpenFilesCore(path);
            for (Int32 i = 0; i < files.Length; i++) {
                files[i].Close();
            }
            openFiles.Remove(path);
        }

        internal Boolean ProcessOperation(IntPtr operation) {
            return device.Invoke(new Common.Core.Func<Boolean, IntPtr>(ProcessOperationCore), operation);
        }
        /// <summary>
        /// Runs the operation on the AFC connection with a timeout of 0. Success needs both the
        /// processing call and the operation's own result status to be 0, and any exception gives
        /// false. Core methods call this through the public ProcessOperation, so it passes through
        /// device.Invoke again.
        /// </summary>
        private Boolean ProcessOperationCore(IntPtr operation) {
            try {
                if (AFCConnectionProcessOperation(afcConnection, operation, 0) == 0) {
                    return AFCOperationGetResultStatus(operation) == 0;
                }
                return false;
            } catch {
                return false;
            }
        }

        internal IntPtr GetOperationResultObject(IntPtr operation) {
            return device.Invoke(new Common.Core.Func<IntPtr, IntPtr>(GetOperationResultObjectCore), operation);
        }
        /// <summary>
        /// Returns the native result pointer of an operation that has already been processed,
        /// without converting it.
        /// </summary>
        private IntPtr GetOperationResultObjectCore(IntPtr operation) {
            return AFCOperationGetResultObject(operation);
        }


        /// <summary>
        /// Backing delegate for Progress, replaced as a whole on each subscribe or unsubscribe.
        /// </summary>
        private Common.Core.Action<String, UInt32, Single, Single> progress;
        public event Common.Core.Action<String, UInt32, Single, Single> Progress {
            // Lock-free subscription: a combined delegate is built from a snapshot and swapped in
            // only if progress still equals that snapshot. If another thread changed it in
            // between, the loop retries so no handler is lost.
            add {
                Common.Core.Action<String, UInt32, Single, Single> updated;
                Common.Core.Action<String, UInt32, Single, Single> previous;
                do {
                    previous = progress;
                    updated = (Common.Core.Action<String, UInt32, Single, Single>)System.Delegate.Combine(previous, value);
                } while ((Object)System.Threading.Interlocked.CompareExchange(ref progress, updated, previous) != (Object)previous);
            }
            remove {
                Common.Core.Action<String, UInt32, Single, Single> updated;
                Common.Core.Action<String, UInt32, Single, Single> previous;
                do {
                    previous = progress;
                    updated = (Common.Core.Action<String, UInt32, Single, Single>)System.Delegate.Remove(previous, value);
                } while ((Object)System.Threading.Interlocked.CompareExchange(ref progress, updated, previous) != (Object)previous);
            }
        }

        /// <summary>
        /// Reads the field into a local once, so a handler removed on another thread between the
        /// null check and the call cannot leave a null delegate to invoke.
        /// </summary>
        private void OnProgress(String path, UInt32 bytesTransferred, Int64 position, Int64 total) {
            Common.Core.Action<String, UInt32, Single, Single> handler = progress;
            if (handler != null) {
                handler(path, bytesTransferred, position, total);
            }
        }
    }
}
