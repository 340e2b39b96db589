/*
 * Removes entries from the WinINet URL cache used by Internet Explorer whose source URL contains
 * the loopback host of the local Katana port. ClearIECache walks the cache with the FindFirst and
 * FindNext calls, reading each entry into one unmanaged buffer that it grows when the API asks for
 * more room, and deletes matching entries by URL. Any exception is logged and swallowed, so
 * callers get no failure signal.
 */
using System;
using System.Runtime.InteropServices;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    public class DeleteCache
    {
        /// <summary>
        /// Logger reference
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DeleteCache), "");

        /// <summary>
        /// Win32 error returned when no more cache entries are available
        /// </summary>
        private const int ERROR_NO_MORE_ITEMS = 259;

        /// <summary>
        /// The ANSI entry points are bound explicitly, which is why URLs are read with
        /// PtrToStringAnsi; SetLastError lets Marshal.GetLastWin32Error report why a call failed.
        /// </summary>
        [DllImport("wininet", EntryPoint = "FindFirstUrlCacheEntryA", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public extern static IntPtr FindFirstUrlCacheEntry([MarshalAs(UnmanagedType.LPTStr)] string lpszUrlSearchPattern, IntPtr lpFirstCacheEntryInfo, ref int lpdwFirstCacheEntryInfoBufferSize);

        [DllImport("wininet", EntryPoint = "FindNextUrlCacheEntryA", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public extern static bool FindNextUrlCacheEntry(IntPtr hFind, IntPtr lpNextCacheEntryInfo, ref int lpdwNextCacheEntryInfoBufferSize);

        [DllImport("wininet", EntryPoint = "DeleteUrlCacheEntryA", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public extern static bool DeleteUrlCacheEntry(IntPtr lpszUrlName);



        /// <summary>
        /// Fixed 80-byte header; the strings its pointers refer to lie in the same buffer after it,
        /// so the buffer size comes from the API.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 80)]
        public struct INTERNET_CACHE_ENTRY_INFOA
        {
            [FieldOffset(0)]
            public uint dwStructSize;

            [FieldOffset(4)]
            public IntPtr lpszSourceUrlName;

            [FieldOffset(8)]
            public IntPtr lpszLocalFileName;

            [FieldOffset(12)]
            public uint CacheEntryType;

            [FieldOffset(16)]
            public uint dwUseCount;

            [FieldOffset(20)]
            public uint dwHitRate;

            [FieldOffset(24)]
            public uint dwSizeLow;

            [FieldOffset(28)]
            public uint dwSizeHigh;

            [FieldOffset(32)]
            public System.Runtime.InteropServices.ComTypes.FILETIME LastModifiedTime;

            [FieldOffset(40)]
            public System.Runtime.InteropServices.ComTypes.FILETIME ExpireTime;

            [FieldOffset(48)]
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;

            [FieldOffset(56)]
            public System.Runtime.InteropServices.ComTypes.FILETIME LastSyncTime;

            [FieldOffset(64)]
            public IntPtr lpHeaderInfo;

            [FieldOffset(68)]
            public uint dwHeaderInfoSize;

            [FieldOffset(72)]
            public IntPtr lpszFileExtension;

            /// <summary>
            /// dwReserved and dwExemptDelta share offset 76, mirroring a union in the native
            /// struct.
            /// </summary>
            [FieldOffset(76)]
            public uint dwReserved;

            [FieldOffset(76)]
            public uint dwExemptDelta;
        }

        public static void ClearIECache()
        {

            try
            {
                Logger.Info("IE Cache gettting clearedOff.");
                // Uri.Host of this loopback URL is the bare address, later matched as a substring
                // of each cached URL.
                Uri katanaservice = new Uri("http://127.0.0.1:" + ApplicationConfiguration.AppSettings.KatanaPort);
                string katanaHost = katanaservice.Host;
                Logger.Info("IE Cache gettting clearedOff for host:" + katanaHost);
                // Called with no buffer only to learn the size the first entry needs, which the
                // API writes back into the ref variable.
                int cacheEntryInfoBufferSizeInitial = 0;
                IntPtr entryHandle =
                    FindFirstUrlCacheEntry(null, IntPtr.Zero, ref cacheEntryInfoBufferSizeInitial);
                int lastWin32Error = Marshal.GetLastWin32Error();
                // A zero handle with error 259 means the cache is empty, so nothing is allocated.
                if (entryHandle == IntPtr.Zero && (lastWin32Error == ERROR_NO_MORE_ITEMS))
                {
                    Logger.Info("No cache found.");
                    return;
                }
                int buffSize = cacheEntryInfoBufferSizeInitial;
                // Allocated at exactly the reported size; the first call is repeated to fill it
                // and obtain the enumeration handle.
                IntPtr cacheEntryInfoBuffer = Marshal.AllocHGlobal(buffSize);
                entryHandle =
                    FindFirstUrlCacheEntry(null, cacheEntryInfoBuffer,
                        ref cacheEntryInfoBufferSizeInitial);
                int index = 0;
                while (true)
                {
                    index++;
                    // Caps the walk: index reaches 500 before the 500th read, so at most 499
                    // entries are examined.
                    if (index== 500)
                    { 
                        break;
                    }
                    var cacheEntryInfo = (INTERNET_CACHE_ENTRY_INFOA)Marshal.PtrToStructure(cacheEntryInfoBuffer, typeof(INTERNET_CACHE_ENTRY_INFOA));
                    string url = Marshal.PtrToStringAnsi(cacheEntryInfo.lpszSourceUrlName);
                    // Reset to the real capacity because each Find call overwrites it with the
                    // size used or needed.
                    cacheEntryInfoBufferSizeInitial = buffSize;
                    if (url.Contains(katanaHost))
                    {
                        // Uses the URL pointer inside the buffer, so it must come before FindNext
                        // overwrites it; the result is unused.
                        bool isDeleteUrlCacheEntry = DeleteUrlCacheEntry(cacheEntryInfo.lpszSourceUrlName);
                    }

                    bool isFindNext = FindNextUrlCacheEntry(entryHandle, cacheEntryInfoBuffer, ref cacheEntryInfoBufferSizeInitial);
                    if (!isFindNext && Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
                    {
                        break;
                    }
                    else if (!isFindNext)
                    {
                        // A larger reported size means the next entry did not fit: the buffer
                        // grows, the pointer is reassigned because ReAllocHGlobal may move it, and
                        // the call is retried so the next iteration reads that entry.
                        if (cacheEntryInfoBufferSizeInitial > buffSize)
                        {
                            buffSize = cacheEntryInfoBufferSizeInitial;
                            cacheEntryInfoBuffer = Marshal.ReAllocHGlobal(cacheEntryInfoBuffer, (System.IntPtr)buffSize);
                            FindNextUrlCacheEntry(entryHandle, cacheEntryInfoBuffer, ref cacheEntryInfoBufferSizeInitial);
                        }
                    }                    
                }
                Marshal.FreeHGlobal(cacheEntryInfoBuffer);

                Logger.Info("IE Cache deleted.");

            }
            catch
            {
                Logger.Info("IE Cache couldn't be deleted.");
            }

        }

    }

}
