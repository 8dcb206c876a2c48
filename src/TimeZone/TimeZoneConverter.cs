/*
 * Converts times between UTC and one named Windows time zone, using that zone's rules stored in
 * the registry rather than the machine's current zone. Each public conversion reads the zone's
 * binary TZI value, maps it onto the TZI struct and copies it into TIME_ZONE_INFORMATION. It then
 * passes that struct and the time to the matching kernel32 function. DateTime and SYSTEMTIME are
 * bridged through FILETIME by treating DateTime ticks as the FILETIME number in both directions.
 * Any failure, such as an unknown zone name, makes the public methods return default(DateTime).
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace TimeZone
{
    class TimeZoneConverter
    {
        #region Struktury

        /// <summary>
        /// Struktura dla WindowsAPI SYSTEMTIME
        /// </summary>
        public struct SYSTEMTIME
        {
            /// <summary>
            /// Eight 16-bit fields, 16 bytes in total, in the order Windows defines; the order must
            /// stay as it is because the struct is marshalled and also read from raw registry
            /// bytes.
            /// </summary>
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }

        /// <summary>
        /// Passed by ref to the kernel32 conversions; Unicode CharSet with two fixed 32-character
        /// name buffers gives the native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TIME_ZONE_INFORMATION
        {
            [MarshalAs(UnmanagedType.I4)]
            public int Bias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string StandardName;
            public SYSTEMTIME StandardDate;
            [MarshalAs(UnmanagedType.I4)]
            public int StandardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DaylightName;
            public SYSTEMTIME DaylightDate;
            [MarshalAs(UnmanagedType.I4)]
            public int DaylightBias;
        }

        /// <summary>
        /// Mirrors the registry TZI value: three 32-bit biases, then two SYSTEMTIMEs, 12 + 2 × 16 =
        /// 44 bytes. The field order differs from TIME_ZONE_INFORMATION, so GetTimeZoneInformation
        /// copies field by field.
        /// </summary>
        public struct TZI
        {
            public int bias;
            public int standardBias;
            public int daylightBias;
            public SYSTEMTIME standardDate;
            public SYSTEMTIME daylightDate;
        }

        #endregion

        #region Stałe, Zmienne

        /// <summary>
        /// Zone used by the parameterless constructor; the name is the registry subkey under
        /// timeZonesKey.
        /// </summary>
        private string timeZoneName = "Central European Standard Time";

        /// <summary>
        /// Ends with a backslash so the zone name can be appended directly.
        /// </summary>
        private const string timeZonesKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones\";

        public TimeZoneConverter(string timeZoneName)
        {
            this.timeZoneName = timeZoneName;
        }

        public TimeZoneConverter()
        {            
        }

        #endregion

        #region API Windows

        [DllImport("kernel32.dll")]
        public static extern bool SystemTimeToFileTime(ref SYSTEMTIME lpSystemTime, out System.Runtime.InteropServices.ComTypes.FILETIME lpFileTime);

        [DllImport("kernel32.dll")]
        public static extern bool FileTimeToSystemTime(ref System.Runtime.InteropServices.ComTypes.FILETIME lpFileTime, out SYSTEMTIME lpSystemTime);

        [DllImport("kernel32.dll")]
        public static extern bool TzSpecificLocalTimeToSystemTime(ref TIME_ZONE_INFORMATION lpTimeZone, ref SYSTEMTIME lpLocalTime, out SYSTEMTIME lpUniversalTime);

        [DllImport("kernel32.dll")]
        public static extern bool SystemTimeToTzSpecificLocalTime(ref TIME_ZONE_INFORMATION lpTimeZone, ref SYSTEMTIME lpUniversalTime, out SYSTEMTIME lpLocalTime);

        #endregion

        #region Prywatne metody klasy

        private static DateTime SystemTimeToDateTime(ref SYSTEMTIME systemTime)
        {
            System.Runtime.InteropServices.ComTypes.FILETIME fileTime = new System.Runtime.InteropServices.ComTypes.FILETIME();
            SystemTimeToFileTime(ref systemTime, out fileTime);
            // The 64-bit FILETIME value is used as DateTime ticks unchanged, the inverse of
            // DateTimeToSystemTime. The low word is cast to uint so that 0xFFFFFFFF (int -1) adds
            // 4294967295 instead of setting all the high bits through sign extension.
            return new DateTime(((long)fileTime.dwHighDateTime << 32) | (uint)fileTime.dwLowDateTime);
        }

        private static SYSTEMTIME DateTimeToSystemTime(DateTime dateTime)
        {
            SYSTEMTIME resultTime = new SYSTEMTIME();
            System.Runtime.InteropServices.ComTypes.FILETIME time = new System.Runtime.InteropServices.ComTypes.FILETIME();
            
            // Splits the ticks into two 32-bit halves; for example, ticks 0x100000005 give high 1
            // and low 5.
            time.dwHighDateTime = (int)(dateTime.Ticks >> 32);
            time.dwLowDateTime = (int)(dateTime.Ticks & 0xffffffff);
            FileTimeToSystemTime(ref time, out resultTime);
            return resultTime;
        }

        private static TZI GetTimeZoneTZI(string timeZoneName)
        {
            string valueName = "TZI";
            byte[] value = null;
            // OpenSubKey returns null for an unknown zone; GetValue on it then throws and the
            // catch leaves value null.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(string.Format("{0}{1}", timeZonesKey, timeZoneName));

            try
            {
                value = (byte[])rk.GetValue(valueName);
                rk.Close();
            }
            catch
            {
                // Closes the key on the error path too.
                if (rk != null) rk.Close();
            }

            // Pins the byte array so its address stays fixed while PtrToStructure reads it; the
            // handle is freed in finally.
            GCHandle handle = GCHandle.Alloc(value, GCHandleType.Pinned);
            try
            {
                return (TZI)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(TZI));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Pobiera informacji o stre czasowej z tabeli TZI
        /// </summary>
        /// <param name="tzi">tabela TZI zawierająca informacje o strenach czasowych</param>
        /// <returns></returns>
        private TIME_ZONE_INFORMATION GetTimeZoneInformation(TZI tzi)
        {
            // Only the biases and transition dates are set; StandardName and DaylightName stay
            // null.
            TIME_ZONE_INFORMATION timeZoneInformation = new TIME_ZONE_INFORMATION();
            timeZoneInformation.Bias = tzi.bias;
            timeZoneInformation.StandardDate = tzi.standardDate;
            timeZoneInformation.StandardBias = tzi.standardBias;
            timeZoneInformation.DaylightDate = tzi.daylightDate;
            timeZoneInformation.DaylightBias = tzi.daylightBias;
            return timeZoneInformation;
        }

        #endregion
        #region Publiczne metody klasy

        /// <summary>
        /// Konwertuje datę lokalną na datę UTC
        /// </summary>
        /// <param name="dateTime">lokalna data</param>
        /// <returns>data UTC</returns>
        public DateTime ToUniversalTime(DateTime dateTime)
        {
            DateTime universalDateTime = new DateTime();
            try
            {
                // The registry is read again on every call, so the zone rules are never cached.
                TIME_ZONE_INFORMATION timeZoneInformation = GetTimeZoneInformation(GetTimeZoneTZI(timeZoneName));
                SYSTEMTIME localTime = DateTimeToSystemTime(dateTime);
                SYSTEMTIME univTime;
                TzSpecificLocalTimeToSystemTime(ref timeZoneInformation /*stuff about timzone*/, ref localTime /*the local time*/, out univTime /*the value to receive universal time*/);
                universalDateTime = SystemTimeToDateTime(ref univTime);
            }
            catch
            {
                // default(DateTime), 1 January 0001, tells the caller that the conversion failed.
                universalDateTime = new DateTime();
            }
            return universalDateTime;
        }

        /// <summary>
        /// Konwertuje datę UTC na datę lokalną
        /// </summary>
        /// <param name="dateTime">data UTC</param>
        /// <returns>lokalna data</returns>
        public DateTime ToLocalTime(DateTime dateTime)
        {
            DateTime localDateTime = new DateTime();
            try
            {
                TIME_ZONE_INFORMATION timeZoneInformation = GetTimeZoneInformation(GetTimeZoneTZI(timeZoneName));
                // Here univTime holds the UTC input, and localTime receives the local result.
                SYSTEMTIME univTime = DateTimeToSystemTime(dateTime);
                SYSTEMTIME localTime;
                SystemTimeToTzSpecificLocalTime(ref timeZoneInformation, ref univTime, out localTime);
                localDateTime = SystemTimeToDateTime(ref localTime);
            }
            catch
            {
                localDateTime = new DateTime();
            }
            return localDateTime;
        }

        #endregion
    }
}
