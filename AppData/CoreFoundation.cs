/*
 * Moves data between native CoreFoundation objects (strings, numbers, booleans, data, arrays,
 * dictionaries, property lists) and managed .NET values in both directions. Reading goes through
 * ConvertCFObjectToManaged, which dispatches on the CF type ID and recurses into arrays and
 * dictionaries. Writing goes through ConvertManagedObjectToCF, which dispatches on the managed
 * type and recurses the same way. Property-list helpers sit on top, either wrapping bytes in
 * CFData and parsing them or building an object tree and serializing it to XML or binary. Most
 * readers take a shouldRelease flag: a top-level call may release its input, while nested elements
 * are read with false because their container owns them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Common.WinInterop;

namespace App.Data
{
    /// <summary>
    /// Stateless static helper; every member is static, and native calls that take a range or count
    /// pick a 64-bit or 32-bit overload by IntPtr.Size.
    /// </summary>
    public sealed class CoreFoundation
    {
        #region constants
        /// <summary>
        /// Library name shared by every CoreFoundation DllImport below; the runtime resolves it
        /// when each entry point is first called.
        /// </summary>
        const string CoreFoundationDll = "CoreFoundation.dll";

        /// <summary>
        /// Encoding identifiers passed to the native string calls. Only UTF8 is passed by the code
        /// here, and two members share the value 256.
        /// </summary>
        enum StringEncoding : int
        {
            NoEncoding = -1,
            MacRoman = 0,
            WindowsLatin1 = 1280,
            NextStepLatin = 513,
            EncodingSeventeenHundred = 2817,
            EncodingFifteenThirtySix = 1536,
            EncodingTwoFiftySix = 256,
            /// <summary>
            /// The only member handed to the native conversion calls, so every CF string in this
            /// class is read and written as UTF-8.
            /// </summary>
            UTF8 = 134217984,
            EncodingThreeThousandSeventyOne = 3071,
            EncodingTwoFiftySixAlias = 256,
            EncodingExtendedA = 268435712,
            EncodingExtendedB = 335544576,
            EncodingExtendedC = 201326848,
            EncodingExtendedD = 402653440,
            EncodingExtendedE = 469762304
        };

        #endregion

        #region structs

        /// <summary>
        /// Range of two 64-bit fields handed to the native string and array calls in a 64-bit
        /// process; IntRange at the end of the class is its 32-bit counterpart.
        /// </summary>
        struct LongRange {
            public Int64 Location;
            public Int64 Length;
        }

        /// <summary>
        /// Number kinds passed to CFNumberCreate and returned by CFNumberGetType. CGFloatAlias
        /// shares the value 16 with CGFloatType, so a switch case on CGFloatType also covers it.
        /// </summary>
        enum NumberType : int {
            Int8 = 1,
            Int16 = 2,
            Int32 = 3,
            Int64 = 4,
            Float32 = 5,
            Float64 = 6,
            CharType = 7,
            ShortType = 8,
            IntType = 9,
            LongType = 10,
            LongLongType = 11,
            FloatType = 12,
            DoubleType = 13,
            IndexType = 14,
            NSIntegerType = 15,
            CGFloatType = 16,
            CGFloatAlias = 16
        }
        #endregion

        #region externs

        /// <summary>
        /// Native boolean results are one byte wide, so the I1 return marshalling is needed to read
        /// them correctly.
        /// </summary>
        [DllImport(CoreFoundationDll, EntryPoint = "CFDictionaryContainsKey", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal extern static bool DictionaryContainsKey(IntPtr dict, IntPtr key);

        [DllImport(CoreFoundationDll, EntryPoint = "CFDictionaryGetValue", CallingConvention=CallingConvention.Cdecl)]
        internal extern static IntPtr DictionaryGetValue(IntPtr dict, IntPtr key);

        /// <summary>
        /// Takes a zero-terminated byte string; CreateConstantCFString supplies the terminator.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static IntPtr __CFStringMakeConstantString(byte[] value);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static IntPtr CFStringCreateWithBytes(IntPtr allocator, byte[] bytes, int numBytes, StringEncoding encoding, bool isExtRep);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static IntPtr CFStringCreateWithCString(IntPtr allocator, byte[] str, StringEncoding encoding);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static int CFStringGetLength(IntPtr str);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        extern static bool CFStringGetCString(IntPtr hString, IntPtr buff, int bufferSize, StringEncoding encoding);

        /// <summary>
        /// The long and int overloads of CFStringGetBytes differ only in the width of range, length
        /// and used-length arguments; callers choose one by IntPtr.Size.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static long CFStringGetBytes(IntPtr theString, LongRange range, StringEncoding encoding, byte lossByte, bool isExternalRepresentation, IntPtr buffer, long maxBufLen, out long usedBufLen);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static int CFStringGetBytes(IntPtr theString, IntRange range, StringEncoding encoding, byte lossByte, bool isExternalRepresentation, IntPtr buffer, int maxBufLen, out int usedBufLen);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static IntPtr CFStringGetCStringPtr(IntPtr str, StringEncoding encoding);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static int CFDictionaryGetCount(IntPtr dict);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static void CFDictionaryGetKeysAndValues(IntPtr dict, IntPtr[] keys, IntPtr[] values);

        /// <summary>
        /// Count is long here and int in the next overload, matching the 64-bit and 32-bit
        /// processes respectively.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static IntPtr CFDictionaryCreate(IntPtr allocator, IntPtr[] keys, IntPtr[] values, long count, IntPtr keyCallbacks, IntPtr valueCallbacks);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static IntPtr CFDictionaryCreate(IntPtr allocator, IntPtr[] keys, IntPtr[] values, int count, IntPtr keyCallbacks, IntPtr valueCallbacks);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        extern static bool CFBooleanGetValue(IntPtr boolean);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static NumberType CFNumberGetType(IntPtr number);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        extern static bool CFNumberGetValue(IntPtr number, NumberType type, IntPtr valuePtr);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static IntPtr CFNumberCreate(IntPtr allocator, NumberType type, IntPtr valuePtr);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static int CFArrayGetCount(IntPtr array);

        /// <summary>
        /// Two overloads differing only in the range struct; CFArrayToObjectArray chooses by
        /// pointer size.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static void CFArrayGetValues(IntPtr array, IntRange loc, IntPtr[] values);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static void CFArrayGetValues(IntPtr array, LongRange loc, IntPtr[] values);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static IntPtr CFArrayCreate(IntPtr allocator, IntPtr[] values, int count, IntPtr callbacks);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static IntPtr CFDataCreate(IntPtr allocator, byte[] bytes, int length);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static int CFDataGetLength(IntPtr data);

        [DllImport(CoreFoundationDll, EntryPoint = "CFDataGetBytePtr", CallingConvention=CallingConvention.Cdecl)]
        internal extern static IntPtr GetDataBytePtr(IntPtr data);

        [DllImport (CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static IntPtr CFPropertyListCreateWithData (IntPtr allocator, IntPtr data, PropertyListMutability options, IntPtr format, IntPtr error);

        [DllImport (CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static IntPtr CFPropertyListCreateData (IntPtr allocator, IntPtr propertyList, PropertyListFormat format, int options, IntPtr error);

        /// <summary>
        /// Type IDs are compared against the CF*GetTypeID results below to decide how to convert an
        /// unknown object.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static int CFGetTypeID(IntPtr cf);

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static int CFStringGetTypeID();

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static int CFNumberGetTypeID();

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static int CFBooleanGetTypeID();

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static int CFDictionaryGetTypeID();

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static int CFArrayGetTypeID();

        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static int CFDataGetTypeID();

        /// <summary>
        /// CFRelease is reached only through ReleaseIfNotNull, which filters out zero pointers.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention=CallingConvention.Cdecl)]
        extern static void CFRelease(IntPtr cf);

        /// <summary>
        /// Key/value reader from the other native library; a return of 0 means a pair was read, and
        /// ReadAfcKeyValueDictionary loops on that.
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", CallingConvention=CallingConvention.Cdecl)]
        extern static int AFCKeyValueRead(IntPtr handle, out IntPtr key, out IntPtr val);

        [DllImport("iTunesMobileDevice.dll", CallingConvention=CallingConvention.Cdecl)]
        extern static int AFCKeyValueClose(IntPtr handle);

        #endregion

        #region string handling

        /// <summary>
        /// UTF-8 encodes the string and appends one zero byte, since the array is one longer and
        /// new arrays start zeroed. For "ab" the result is 0x61 0x62 0x00.
        /// </summary>
        static byte[] GetNullTerminatedBytes(string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str);
            var bytesTerminated = new byte[bytes.Length + 1];
            Array.Copy(bytes, 0, bytesTerminated, 0, bytes.Length);
            return bytesTerminated;
        }

        public static byte[] GetUtf8Bytes(string str)
        {
            return Encoding.UTF8.GetBytes(str);
        }

        /// <summary>
        /// Passes the exact byte count rather than relying on a terminator; the caller owns the
        /// returned CF string and must release it.
        /// </summary>
        public static IntPtr CreateCFStringFromString(string str)
        {
            var bytes = GetUtf8Bytes(str);
            return CFStringCreateWithBytes(IntPtr.Zero, bytes, bytes.Length, StringEncoding.UTF8, false);
        }

        static IntPtr CreateConstantCFString(string str)
        {
            var bytes = GetNullTerminatedBytes(str);
            return __CFStringMakeConstantString(bytes);
        }

        /// <summary>
        /// Same result kind as CreateCFStringFromString but through the C-string entry point, so
        /// the terminating zero added by GetNullTerminatedBytes is required.
        /// </summary>
        static IntPtr CreateCFStringWithCString(string str)
        {
            var bytes = GetNullTerminatedBytes(str);
            return CFStringCreateWithCString(IntPtr.Zero, bytes, StringEncoding.UTF8);
        }

        /// <summary>
        /// Converts a CF string to a managed string with CFStringGetBytes. A zero pointer gives
        /// null, an exception gives null, and a string that converts no characters gives
        /// string.Empty.
        /// </summary>
        public static string CFStringToString(IntPtr strPtr, bool shouldRelease = true)
        {
            var retvalue = string.Empty;
            if (strPtr == IntPtr.Zero)
                return null;

            IntPtr buffer = IntPtr.Zero;
            try
            {
                // The length is in CF characters, so the buffer reserves 4 bytes per character
                // plus one; a 5-character string gets a 21-byte buffer.
                int bufferSize = CFStringGetLength(strPtr);
                buffer = Marshal.AllocHGlobal((bufferSize * 4) + 1);

                // The range struct has to match the native index width: a 64-bit process takes the
                // 64-bit LongRange and a 32-bit one the 32-bit IntRange.
                if (IntPtr.Size == 8)
                {
                    LongRange range = new LongRange
                    {
                        Location = 0,
                        Length = bufferSize
                    };
                    long usedBufLen;
                    // The loss byte '_' replaces any character that cannot be encoded. Only
                    // usedBufLen bytes are copied back, so the spare buffer space is never
                    // decoded.
                    long converted = CFStringGetBytes(strPtr, range, StringEncoding.UTF8, (byte)'_', false, buffer, (bufferSize * 4) + 1, out usedBufLen);

                    if (converted > 0)
                    {
                        byte[] byteArray = new byte[usedBufLen];
                        Marshal.Copy(buffer, byteArray, 0, (int)usedBufLen);
                        retvalue = Encoding.UTF8.GetString(byteArray);
                    }
                }
                else if (IntPtr.Size == 4)
                {
                    IntRange range = new IntRange
                    {
                        Location = 0,
                        Length = bufferSize
                    };

                    int usedBufLen;
                    int converted = CFStringGetBytes(strPtr, range, StringEncoding.UTF8, (byte)'_', false, buffer, (bufferSize * 4) + 1, out usedBufLen);

                    if (converted > 0)
                    {
                        byte[] byteArray = new byte[usedBufLen];
                        Marshal.Copy(buffer, byteArray, 0, usedBufLen);
                        retvalue = Encoding.UTF8.GetString(byteArray);
                    }
                }
                // Release happens only after a successful conversion inside the try, so an
                // exception thrown earlier leaves strPtr unreleased.
                if (shouldRelease)
                    ReleaseIfNotNull(strPtr);
            }
            catch
            {
                retvalue = null;
            }
            finally
            {
                // The unmanaged buffer is freed in every path, including exceptions.
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);
            }

            return retvalue;

        }

        /// <summary>
        /// Variant that converts through CFStringGetCString into a zero-terminated buffer. If the
        /// native call reports failure, for instance when the buffer is too small, it returns an
        /// empty string instead of null.
        /// </summary>
        public static string CFStringToStringCString (IntPtr strPtr, bool shouldRelease = true)
        {
            if (strPtr == IntPtr.Zero)
                return null;

            string retvalue;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                int bufferSize = CFStringGetLength(strPtr);
                int bufferLen = (bufferSize * 4) + 1;
                buffer = Marshal.AllocHGlobal(bufferLen);

                if (CFStringGetCString(strPtr, buffer, bufferLen, StringEncoding.UTF8))
                {
                    // Passing the buffer length makes PtrToUtf8String copy the whole block and
                    // then cut it at the first zero byte written by the native call.
                    retvalue = PtrToUtf8String(buffer, bufferLen);
                }
                else
                {
                    retvalue = "";
                }

                if (shouldRelease)
                    ReleaseIfNotNull(strPtr);
            }
            catch
            {
                retvalue = null;
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);
            }

            return retvalue;
        }

        /// <summary>
        /// Same conversion as CFStringToStringCString, but it never releases strPtr, so ownership
        /// stays with the caller. The text is decoded by scanning for the terminator rather than
        /// copying a fixed block.
        /// </summary>
        public static string CopyCFStringToString(IntPtr strPtr)
        {
            if (strPtr == IntPtr.Zero)
                return null;

            string retvalue;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                int bufferSize = CFStringGetLength(strPtr);
                buffer = Marshal.AllocHGlobal((bufferSize * 4) + 1);

                if (CFStringGetCString(strPtr, buffer, (bufferSize * 4) + 1, StringEncoding.UTF8))
                {
                    retvalue = PtrToUtf8String(buffer, -1);
                }
                else
                {
                    retvalue = "";
                }
            }
            catch
            {
                retvalue = null;
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);
            }

            return retvalue;
        }

        /// <summary>
        /// Reads len bytes starting 17 bytes past the object pointer and decodes them as UTF-8,
        /// without calling a conversion function. A length of zero or less returns an empty string
        /// before any memory is read.
        /// </summary>
        public static string ReadCFStringPayload(IntPtr strPtr)
        {
            if (strPtr == IntPtr.Zero)
                return null;

            int len = CFStringGetLength(strPtr);
            byte[] strBytes = new byte[len];

            if (len <= 0)
                return "";

            Marshal.Copy(new IntPtr(strPtr.ToInt64() + 17), strBytes, 0, len);

            return Encoding.UTF8.GetString(strBytes);
        }

        /// <summary>
        /// Decodes UTF-8 from unmanaged memory. A negative bufferSize scans byte by byte for the
        /// terminator, while a non-negative size copies that many bytes and stops at the first zero
        /// inside them. The copied block is expected to contain that zero.
        /// </summary>
        public static string PtrToUtf8String(IntPtr strPtr, int bufferSize = -1)
        {
            if (strPtr == IntPtr.Zero)
                return null;

            if (bufferSize < 0)
            {
                int len = 0;
                while (Marshal.ReadByte(strPtr, len) != 0)
                    len++;

                byte[] strBytes = new byte[len];
                Marshal.Copy(strPtr, strBytes, 0, strBytes.Length);

                return Encoding.UTF8.GetString(strBytes);
            }
            else
            {
                byte[] strBytes = new byte[bufferSize];
                Marshal.Copy(strPtr, strBytes, 0, strBytes.Length);

                int len = 0;
                while (strBytes[len] != 0)
                    len++;

                return Encoding.UTF8.GetString(strBytes, 0, len);
            }
        }
        #endregion

        #region objects

        /// <summary>
        /// keyValueHandle is the handle passed to AFCKeyValueRead.
        /// </summary>
        public static Dictionary<string, string> ReadAfcKeyValueDictionary(IntPtr keyValueHandle)
        {
            // A zero handle returns null without reading or closing anything.
            if (keyValueHandle == IntPtr.Zero)
                return null;

            try
            {
                var retval = new Dictionary<string, string>();
                IntPtr key;
                IntPtr value;
                // Pairs are read until the native call returns non-zero, a key is null or empty,
                // or a value pointer is null. The loop stops quietly, keeping the pairs already
                // collected.
                while (AFCKeyValueRead(keyValueHandle, out key, out value) == 0)
                {
                    string k;
                    if (string.IsNullOrEmpty((k = PtrToUtf8String(key, -1))))
                        break;

                    string v;
                    if ((v = PtrToUtf8String(value, -1)) == null)
                        break;

                    // Add throws on a repeated key; the finally still closes the handle, but the
                    // partial dictionary is lost.
                    retval.Add(k, v);
                }
                return retval;
            }
            finally
            {
                // The handle is closed in every path, so callers must not use or close it again
                // after this call.
                AFCKeyValueClose(keyValueHandle);
            }

        }

        /// <summary>
        /// Builds a string-keyed dictionary. Keys that are not CF strings are skipped. Values of
        /// types ConvertCFObjectToManaged does not handle are stored as null rather than skipped.
        /// </summary>
        public static Dictionary<string, object> CFDictionaryToStringDictionary(IntPtr dictionaryPtr, bool shouldRelease = true)
        {
            if (dictionaryPtr == IntPtr.Zero)
                return null;

            int count = CFDictionaryGetCount(dictionaryPtr);
            var retval = new Dictionary<string, object>(count);

            var keys = new IntPtr[count];
            var values = new IntPtr[count];
            // The key and value arrays are filled in matching order, so keys[i] pairs with
            // values[i]. A count of 0 produces empty arrays and an empty result.
            CFDictionaryGetKeysAndValues(dictionaryPtr, keys, values);

            for (int i = 0; i < count; i++)
            {
                if (CFGetTypeID(keys[i]) != CFStringGetTypeID())
                    continue;

                // Children are read with shouldRelease false because the dictionary owns them;
                // releasing them here would over-release when the dictionary is freed.
                var key = CFStringToString(keys[i], false);
                if (key == null)
                    continue;

                var value = ConvertCFObjectToManaged(values[i], false);

                retval.Add(key, value);
            }

            if (shouldRelease)
                ReleaseIfNotNull(dictionaryPtr);

            return retval;
        }

        /// <summary>
        /// Like CFDictionaryToStringDictionary, but keys of any convertible type are accepted. Keys
        /// that convert to null are dropped, and the indexer makes a later duplicate key overwrite
        /// an earlier one instead of throwing.
        /// </summary>
        public static Dictionary<object, object> CFDictionaryToObjectDictionary(IntPtr dictionaryPtr, bool shouldRelease = true)
        {
            if (dictionaryPtr == IntPtr.Zero)
                return null;

            int count = CFDictionaryGetCount(dictionaryPtr);
            var retval = new Dictionary<object, object>(count);

            var keys = new IntPtr[count];
            var values = new IntPtr[count];
            CFDictionaryGetKeysAndValues(dictionaryPtr, keys, values);

            for (int i = 0; i < count; i++)
            {
                var key = ConvertCFObjectToManaged(keys[i], false);
                if (key == null)
                    continue;

                var value = ConvertCFObjectToManaged(values[i], false);

                retval[key] = value;
            }

            if (shouldRelease)
                ReleaseIfNotNull(dictionaryPtr);

            return retval;
        }

        /// <summary>
        /// Converts each entry with ConvertManagedObjectToCF and drops any entry whose key or value
        /// converts to zero. A null dictionary returns zero, and an empty one yields an empty CF
        /// dictionary.
        /// </summary>
        public static IntPtr CreateCFDictionaryFromIDictionary (System.Collections.IDictionary dict)
        {
            IntPtr retVal = IntPtr.Zero;
            if (dict == null)
                return retVal;

            var keys = new List<IntPtr>();
            var vals = new List<IntPtr>();
            foreach (System.Collections.DictionaryEntry item in dict)
            {
                var keyPtr = ConvertManagedObjectToCF(item.Key);
                if (keyPtr == IntPtr.Zero)
                    continue;

                var valPtr = ConvertManagedObjectToCF(item.Value);
                if (valPtr == IntPtr.Zero)
                    continue;

                keys.Add(keyPtr);
                vals.Add(valPtr);
            }

            // The count argument follows the same width split as the ranges: long in a 64-bit
            // process, int in a 32-bit one.
            if (IntPtr.Size == 8)
                retVal = CFDictionaryCreate (IntPtr.Zero, keys.ToArray (), vals.ToArray (), (long)keys.Count, GetConstantString(StringTable.GetString(28671)), GetConstantString(StringTable.GetString(28730)));
            else if (IntPtr.Size == 4)
                retVal = CFDictionaryCreate (IntPtr.Zero, keys.ToArray (), vals.ToArray (), keys.Count, GetConstantString(StringTable.GetString(28671)), GetConstantString(StringTable.GetString(28730)));

            return retVal;
        }

        /// <summary>
        /// Dispatches on the CF type ID to the matching reader and passes shouldRelease through.
        /// For a type not listed here it returns null and leaves ptr unreleased, whatever the flag
        /// says.
        /// </summary>
        public static object ConvertCFObjectToManaged(IntPtr ptr, bool shouldRelease = true)
        {
            object retValue = null;
            if (ptr == IntPtr.Zero)
                return null;

            int typeId = CFGetTypeID(ptr);
            if (typeId == CFStringGetTypeID())
                retValue = CFStringToString(ptr, shouldRelease);
            else if (typeId == CFNumberGetTypeID())
                retValue = CFNumberToObject(ptr, shouldRelease);
            else if (typeId == CFBooleanGetTypeID())
                retValue = CFBooleanToNullableBool(ptr, shouldRelease);
            else if (typeId == CFDictionaryGetTypeID())
                retValue = CFDictionaryToObjectDictionary(ptr, shouldRelease);
            else if (typeId == CFArrayGetTypeID())
                retValue = CFArrayToObjectArray(ptr, shouldRelease);
            else if (typeId == CFDataGetTypeID())
                retValue = CFDataToByteArray(ptr, shouldRelease);

            return retValue;
        }

        /// <summary>
        /// An empty CFData gives a zero-length array. A null byte pointer for a non-empty CFData
        /// gives null. Otherwise the bytes are copied, so the result stays valid after the release.
        /// </summary>
        public static byte[] CFDataToByteArray(IntPtr ptr, bool shouldRelease = true)
        {
            if (ptr == IntPtr.Zero)
                return null;

            byte[] retValue;
            int length = CFDataGetLength(ptr);
            if (length == 0)
            {
                retValue = new byte[0];
            }
            else
            {
                IntPtr dataPtr = GetDataBytePtr(ptr);
                if (dataPtr != IntPtr.Zero)
                {
                    retValue = new byte[length];
                    Marshal.Copy(dataPtr, retValue, 0, length);
                }
                else
                {
                    retValue = null;
                }
            }

            if (shouldRelease)
                ReleaseIfNotNull(ptr);

            return retValue;
        }

        /// <summary>
        /// A length of -1 means the whole array; any non-negative length at most the array size
        /// takes that many leading bytes. A 5-byte array with length 10 returns zero, and so does a
        /// null array.
        /// </summary>
        public static IntPtr CreateCFDataFromBytes(byte[] byteArray, int length = -1)
        {
            if (byteArray != null && byteArray.Length >= length)
            {
                return CFDataCreate(IntPtr.Zero, byteArray, length >= 0 ? length : byteArray.Length);
            }
            else
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Fetches every element in one native call and converts each with shouldRelease false,
        /// since the array owns its elements. Elements of types that cannot be converted become
        /// null entries, so the result always has count items.
        /// </summary>
        public static object[] CFArrayToObjectArray(IntPtr arrayPtr, bool shouldRelease = true)
        {
            if (arrayPtr == IntPtr.Zero)
                return null;

            int count = CFArrayGetCount(arrayPtr);
            // Both range shapes are built up front; only the one matching the pointer size is
            // handed to the native call.
            var cfRange = new LongRange { Location = 0, Length = count };
            var cfRangeInt = new IntRange { Location = 0, Length = count };

            var valPtrs = new IntPtr[count];

            if(IntPtr.Size == 8)
                CFArrayGetValues(arrayPtr, cfRange, valPtrs);
            else if(IntPtr.Size == 4)
                CFArrayGetValues(arrayPtr, cfRangeInt, valPtrs);

            var retArray = new object[count];
            for (int i = 0; i < count; i++)
            {
                retArray[i] = ConvertCFObjectToManaged(valPtrs[i], false);
            }

            if (shouldRelease)
                ReleaseIfNotNull(arrayPtr);

            return retArray;
        }

        /// <summary>
        /// Only single-dimension arrays are converted; any other rank or null returns zero.
        /// Elements that convert to zero are dropped, so three inputs with one unsupported value
        /// give a two-element CF array.
        /// </summary>
        public static IntPtr CreateCFArrayFromArray (System.Array arr)
        {

            if (arr != null && arr.Rank == 1)
            {
                var retValues = new List<IntPtr>();

                for (int i = 0; i < arr.Length; ++i)
                {
                    var value = ConvertManagedObjectToCF(arr.GetValue(i));
                    if (value == IntPtr.Zero)
                        continue;

                    retValues.Add(value);
                }
                // The callbacks argument is the address of an exported symbol found by name.
                return CFArrayCreate(IntPtr.Zero, retValues.ToArray(), retValues.Count, GetConstantString(StringTable.GetString(28793)));
            }
            else
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// A zero pointer gives null rather than false, which is why the result is nullable.
        /// </summary>
        public static bool? CFBooleanToNullableBool(IntPtr ptr, bool shouldRelease = true)
        {
            if (ptr == IntPtr.Zero)
                return null;

            var retval = new bool?(CFBooleanGetValue(ptr));

            if (shouldRelease)
                ReleaseIfNotNull(ptr);

            return retval;
        }

        /// <summary>
        /// Chooses one of two exported symbol names by value, then reads the object pointer stored
        /// there through CFConstantString.
        /// </summary>
        public static IntPtr CreateCFBoolean(bool boolean)
        {
            string constStr;
            if (boolean)
                constStr = StringTable.GetString(28867);
            else
                constStr = StringTable.GetString(28836);

            return CFConstantString(constStr);
        }

        /// <summary>
        /// Reads any CF number into an 8-byte scratch buffer, enough for the widest type, then
        /// reinterprets the bytes by the reported type. Unknown types give null.
        /// </summary>
        public static object CFNumberToObject(IntPtr ptr, bool shouldRelease = true)
        {
            if (ptr == IntPtr.Zero)
                return null;

            object retValue;
            try
            {
                NumberType cfType = CFNumberGetType(ptr);
                IntPtr valPtr = Marshal.AllocHGlobal(8);
                if (!CFNumberGetValue(ptr, cfType, valPtr))
                {
                    retValue = null;
                }
                else
                {
                    byte[] valBytes = new byte[8];
                    Marshal.Copy(valPtr, valBytes, 0, valBytes.Length);
                    Marshal.FreeHGlobal(valPtr);

                    switch (cfType)
                    {
                        case NumberType.Int8:
                        case NumberType.CharType:
                            // A single byte is returned unsigned, so a stored -1 comes back as
                            // 255.
                            retValue = valBytes[0];
                            break;
                        case NumberType.Int16:
                        case NumberType.ShortType:
                            retValue = BitConverter.ToInt16(valBytes, 0);
                            break;
                        case NumberType.Int32:
                        case NumberType.IntType:
                        case NumberType.LongType:
                        case NumberType.IndexType:
                        case NumberType.NSIntegerType:
                            // These kinds are all read from the first 4 bytes as a 32-bit value,
                            // whatever width the native side used.
                            retValue = BitConverter.ToInt32(valBytes, 0);
                            break;
                        case NumberType.Int64:
                        case NumberType.LongLongType:
                            retValue = BitConverter.ToInt64(valBytes, 0);
                            break;
                        case NumberType.Float32:
                        case NumberType.FloatType:
                        case NumberType.CGFloatType:
                            // CGFloatType is read as a 4-byte float.
                            retValue = BitConverter.ToSingle(valBytes, 0);
                            break;
                        case NumberType.Float64:
                        case NumberType.DoubleType:
                            retValue = BitConverter.ToDouble(valBytes, 0);
                            break;
                        default:
                            retValue = null;
                            break;
                    }
                }
            }
            catch
            {
                retValue = null;
            }

            // Release sits outside the try, so with shouldRelease set the number is released even
            // when conversion throws.
            if (shouldRelease)
                ReleaseIfNotNull(ptr);

            return retValue;
        }

        public static IntPtr CreateCFNumber(double num)
        {
            return CreateCFNumber(num, NumberType.Float64);
        }

        public static IntPtr CreateCFNumber(float num)
        {
            return CreateCFNumber(num, NumberType.Float32);
        }

        public static IntPtr CreateCFNumber(long num)
        {
            return CreateCFNumber(num, NumberType.Int64);
        }

        /// <summary>
        /// Unsigned values are stored with the signed type of the same width, so ulong.MaxValue is
        /// stored as the Int64 value -1 and reads back as -1.
        /// </summary>
        public static IntPtr CreateCFNumber(ulong num)
        {
            return CreateCFNumber(num, NumberType.Int64);
        }

        public static IntPtr CreateCFNumber(int num)
        {
            return CreateCFNumber(num, NumberType.Int32);
        }

        public static IntPtr CreateCFNumber(uint num)
        {
            return CreateCFNumber(num, NumberType.Int32);
        }

        public static IntPtr CreateCFNumber(short num)
        {
            return CreateCFNumber(num, NumberType.Int16);
        }

        public static IntPtr CreateCFNumber(ushort num)
        {
            return CreateCFNumber(num, NumberType.Int16);
        }

        public static IntPtr CreateCFNumber(byte num)
        {
            return CreateCFNumber(num, NumberType.Int8);
        }

        /// <summary>
        /// Pins the boxed value so the native call can read it at a fixed address; CFNumberCreate
        /// takes its value from there, and the pin is dropped in the finally. On an exception it
        /// returns zero.
        /// </summary>
        static IntPtr CreateCFNumber(object num, NumberType numType)
        {
            GCHandle valHandle = default(GCHandle);
            try
            {
                valHandle = GCHandle.Alloc(num, GCHandleType.Pinned);
                IntPtr valPtr = valHandle.AddrOfPinnedObject();
                return CFNumberCreate(IntPtr.Zero, numType, valPtr);
            }
            catch
            {
                return IntPtr.Zero;
            }
            finally
            {
                valHandle.Free();
            }
        }

        /// <summary>
        /// Returns null for a null stream or when CopyFrom reports failure. Otherwise the bytes
        /// then in mem are wrapped in CFData and parsed, and that CFData is released afterwards.
        /// </summary>
        public static object ReadPropertyListFromStream(AfcFile stream)
        {
            MemoryStream mem = new MemoryStream();
            try
            {
                if (stream == null || !stream.CopyFrom(mem, 4096, false))
                    return null;

                var data = CreateCFDataFromBytes(mem.ToArray(), -1);

                return ReadPropertyListFromPointer(data, true);

            }
            finally
            {
                mem.Close();
            }

        }

        public static object ReadPropertyListFromPointer(IntPtr data,  bool shouldRelease = true)
        {
            if (data == IntPtr.Zero)
                return null;

            // The format and error out-arguments are not requested. A parse failure surfaces as a
            // zero plist, which ConvertCFObjectToManaged turns into null.
            var plist = CFPropertyListCreateWithData(IntPtr.Zero, data, PropertyListMutability.Immutable, IntPtr.Zero, IntPtr.Zero);
            // The parsed plist was created here, so it is always released after conversion, unlike
            // data, whose release follows shouldRelease.
            var obj = ConvertCFObjectToManaged(plist, true);

            if (shouldRelease)
                ReleaseIfNotNull(data);

            return obj;
        }

        /// <summary>
        /// Serializes toSerialize, copies the CFData into a managed array and releases it, then
        /// hands the bytes to the stream. Returns false for a null stream or when serialization
        /// yields nothing.
        /// </summary>
        public static bool WritePropertyListToStream(AfcFile stream, object toSerialize, bool binaryFormat = false)
        {
            if (stream != null)
            {
                var dataPtr = CreatePropertyListDataFromObject(toSerialize, binaryFormat);
                var bytes = CFDataToByteArray(dataPtr, true);

                if (bytes != null)
                    return stream.CopyTo(new MemoryStream(bytes), 4096, true);
            }
            return false;
        }

        /// <summary>
        /// Builds a temporary CF object tree, serializes it as XML by default or binary on request,
        /// and releases the tree. The returned CFData belongs to the caller, and zero means the
        /// object could not be converted.
        /// </summary>
        public static IntPtr CreatePropertyListDataFromObject(object toSerialize, bool binaryFormat = false )
        {
            var plistPtr = ConvertManagedObjectToCF(toSerialize);
            if (plistPtr == IntPtr.Zero)
                return IntPtr.Zero;

            var opt = PropertyListFormat.Xml;
            if (binaryFormat)
                opt = PropertyListFormat.Binary;

            var data = CFPropertyListCreateData(IntPtr.Zero, plistPtr, opt, 0, IntPtr.Zero);
            ReleaseIfNotNull(plistPtr);

            return data;
        }

        /// <summary>
        /// Type tests run in order, and byte[] is checked before Array so byte arrays become CFData
        /// rather than a CF array of numbers. Null and unsupported types give zero, which the array
        /// and dictionary builders treat as "skip this item".
        /// </summary>
        public static IntPtr ConvertManagedObjectToCF(object toSerialize)
        {
            IntPtr retVal;

            if (toSerialize == null)
                retVal = IntPtr.Zero;
            else if (toSerialize is string)
                retVal = CreateCFStringFromString((string)toSerialize);
            else if (toSerialize is byte)
                retVal = CreateCFNumber((byte)toSerialize);
            else if (toSerialize is short)
                retVal = CreateCFNumber((short)toSerialize);
            else if (toSerialize is ushort)
                retVal = CreateCFNumber((ushort)toSerialize);
            else if (toSerialize is int)
                retVal = CreateCFNumber((int)toSerialize);
            else if (toSerialize is uint)
                retVal = CreateCFNumber((uint)toSerialize);
            else if (toSerialize is long)
                retVal = CreateCFNumber((long)toSerialize);
            else if (toSerialize is ulong)
                retVal = CreateCFNumber((ulong)toSerialize);
            else if (toSerialize is float)
                retVal = CreateCFNumber((float)toSerialize);
            else if (toSerialize is double)
                retVal = CreateCFNumber((double)toSerialize);
            else if (toSerialize is bool)
                retVal = CreateCFBoolean((bool)toSerialize);
            else if (toSerialize is byte[])
                retVal = CreateCFDataFromBytes((byte[])toSerialize, -1);
            else if (toSerialize is Array)
                retVal = CreateCFArrayFromArray((Array)toSerialize);
            else if (toSerialize is System.Collections.IDictionary)
                retVal = CreateCFDictionaryFromIDictionary((System.Collections.IDictionary)toSerialize);
            else
                retVal = IntPtr.Zero;

            return retVal;
        }

        #endregion


        #region convenience methods

        /// <summary>
        /// The named export is a variable that holds the object pointer, so its address is
        /// dereferenced once. A missing module or symbol gives zero.
        /// </summary>
        static IntPtr CFConstantString(string constantString)
        {
            IntPtr retVal;
            var constPtr = GetConstantString(constantString);
            if (constPtr != IntPtr.Zero)
                retVal = Marshal.ReadIntPtr(constPtr);
            else
                retVal = IntPtr.Zero;

            return retVal;
        }

        /// <summary>
        /// Returns the pointer stored in one named export, read through CFConstantString.
        /// </summary>
        internal static IntPtr ReadSystemGlobalPointer()
        {
            return CFConstantString(StringTable.GetString(28896));
        }

        /// <summary>
        /// Finds the export's address by name in an already-loaded module through GetModuleHandle
        /// and GetProcAddress. GetModuleHandle does not load the module, so if it is not loaded the
        /// result is zero.
        /// </summary>
        static IntPtr GetConstantString(string constantString)
        {
            var hModCF = Common.WinInterop.Win32.NativeCode.GetModuleHandle(StringTable.GetString(28216));
            if (hModCF != IntPtr.Zero)
                return Common.WinInterop.Win32.NativeCode.GetProcAddress(hModCF, constantString);

            return IntPtr.Zero;
        }

        /// <summary>
        /// CFRelease must not receive a null reference, so every release in this class goes through
        /// this guard.
        /// </summary>
        public static void ReleaseIfNotNull(IntPtr cfobj)
        {
            if (cfobj == IntPtr.Zero)
                return;

            CFRelease(cfobj);
        }

        /// <summary>
        /// Parses plist bytes into a CF property list owned by the caller. The intermediate CFData
        /// is released before returning. Null bytes give zero, and so does a failed parse.
        /// </summary>
        public static IntPtr CreatePropertyListFromBytes(byte[] plistBytes)
        {
            var data = CreateCFDataFromBytes(plistBytes, -1);
            if (data == IntPtr.Zero)
                return IntPtr.Zero;

            var plist = CFPropertyListCreateWithData(IntPtr.Zero, data, PropertyListMutability.Immutable, IntPtr.Zero, IntPtr.Zero);
            ReleaseIfNotNull(data);

            return plist;
        }

        /// <summary>
        /// Despite the parameter name, dataPtr is a property list object, not CFData. It is always
        /// serialized as XML, the resulting CFData is copied and released, and the input is
        /// released only when shouldRelease is set.
        /// </summary>
        public static byte[] SerializePropertyListToBytes(IntPtr dataPtr, bool shouldRelease = true)
        {
            if (dataPtr == IntPtr.Zero)
                return null;

            byte[] retVal;

            var plistPtr = CFPropertyListCreateData(IntPtr.Zero, dataPtr, PropertyListFormat.Xml, 0, IntPtr.Zero);

            retVal = CFDataToByteArray(plistPtr, true);

            if (shouldRelease)
                ReleaseIfNotNull(dataPtr);

            return retVal;
        }
        #endregion


            /// <summary>
            /// Format codes for CFPropertyListCreateData; the code here chooses only Xml or Binary.
            /// </summary>
            enum PropertyListFormat {
                OpenStep = 1,
                Xml = 100,
                Binary = 200
            }

            /// <summary>
            /// Parse options for CFPropertyListCreateWithData; only Immutable is requested here.
            /// </summary>
            enum PropertyListMutability {
                Immutable = 0,
                MutableContainers = 1,
                MutableContainersAndLeaves = 2
            }

            /// <summary>
            /// Range of two 32-bit fields used instead of LongRange when IntPtr.Size is 4.
            /// </summary>
            struct IntRange {
                public int Location;
                public int Length;
            }
        }
    }
