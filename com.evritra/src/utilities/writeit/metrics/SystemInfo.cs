/*
 * Gathers machine facts for metrics reports: OS family from the OS version number, region and
 * language from the current culture, and model, serial number, family, manufacturer and brand from
 * the raw SMBIOS table. SafeNativeMethods fetches that table through the Windows firmware-table
 * API; if that yields nothing, SystemInfo falls back to a WMI query, then walks the table's
 * structures to fill its properties. All of this runs inside the SystemInfo constructor, and
 * failures there are swallowed, so any SMBIOS-derived property can stay null.
 */
namespace com.evritra.utilities.writeit.metrics
{
    using com.evritra.utilities.registry.access;
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Management;
    using System.Globalization;

    internal static class SafeNativeMethods
    {
        /// <summary>
        /// Packs the four ASCII letters with 'R' in the high byte and 'B' in the low byte, giving
        /// the four-character provider signature the firmware-table API uses for raw SMBIOS data.
        /// </summary>
        public const uint RSMB = ((uint)(
               (byte)'B' | ((uint)(byte)'M' << 8) | (((uint)(byte)'S') << 16) | (((uint)(byte)'R') << 24)));

        // EXTERN_DLL_EXPORT DWORD GetSystemFirmwareTable(
        // DWORD FirmwareTableProviderSignature,
        // DWORD FirmwareTableID, LPVOID pFirmwareTableBuffer, DWORD BufferSize);

        [DllImport("secur32.dll", EntryPoint = "GetUserNameEx", CharSet = CharSet.Auto)]
        public static extern int GetUserNameEx(
              int nameFormat, StringBuilder userName, ref uint userNameSize);
        /// <summary>
        /// Returns the number of bytes the table needs or wrote, and 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint GetSystemFirmwareTable(
            [In] uint signature, [In] uint tableID,
            [Out] IntPtr buffer, [In] uint bufferSize);

        /// <summary>
        /// Calls the API twice: first with no buffer to learn the size, then with an unmanaged
        /// buffer of that size. Returns the structure bytes, or null if either call fails, the
        /// sizes differ or anything throws.
        /// </summary>
        public static byte[] GetSMBiosTable()
        {
            byte[] smBiosTable = null;
            IntPtr nativeMem = (IntPtr)0;
            try
            {
                uint ret;

                // when a buffer size of 0 is passed, GetSystemFirmwareTable() returns
                // the needed buffer size.
                ret = GetSystemFirmwareTable(RSMB, 0, (IntPtr)0, 0);

                if (0 < ret)
                {
                    nativeMem = Marshal.AllocHGlobal((int)ret);
                    uint retEx = GetSystemFirmwareTable(RSMB, 0, nativeMem, ret);
                    // Copies only when the second call reports exactly the size from the first;
                    // otherwise the result stays null.
                    if (0 < retEx && ret == retEx)
                    {
                        // Skips the 8-byte header the API puts before the structures, so index 0
                        // of the result is the first structure's type byte, as ParseSMBiosTable
                        // expects.
                        int headerSize = 8;

                        smBiosTable = new byte[ret - headerSize];
                        Marshal.Copy(nativeMem + headerSize, smBiosTable, 0, (int)ret - headerSize);
                    }
                    Marshal.FreeHGlobal(nativeMem);
                    // Zeroing the pointer after freeing keeps the finally block from freeing it a
                    // second time.
                    nativeMem = (IntPtr)0;
                }
            }
            catch
            {
                smBiosTable = null;
            }
            finally
            {
                try
                {
                    // Non-zero here only when an exception struck between allocation and the
                    // normal free above.
                    if ((IntPtr)0 != nativeMem)
                    {
                        Marshal.FreeHGlobal(nativeMem);
                        nativeMem = (IntPtr)0;
                    }
                }
                catch
                {
                }
            }
            return smBiosTable;
        }
    }
    /// <summary>
    /// Every property is filled once in the constructor and is read-only from outside.
    /// </summary>
    public class SystemInfo
    {
        public string modelNumber { get; private set; }
        public string serialNumber { get; private set; }
        public string brand { get; private set; }
        public string family { get; private set; }
        public string subbrand { get; private set; }
        public string os { get; private set; }
        public string locale { get; private set; }
        public string country { get; private set; }

        public string manufacturer { get; private set; }

        /// <summary>
        /// Raw SMBIOS structure bytes from either source; parsing reads it by offset.
        /// </summary>
        private byte[] raw = null;

        private const byte NULL = 0x00;

        public SystemInfo()
        {

            this.raw = null;
            this.modelNumber = null;
            this.serialNumber = null;
            this.brand = null;
            this.subbrand = null;
            this.family = null;
            this.manufacturer = null;

            this.country = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            this.locale = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

            // Major above 6 gives "Win10"; 6.2 gives "Win8", 6.3 "Win8.1", 6.4 or higher
            // "Win8.OrNewer"; 6.1 or anything older gives "WinUnsupported".
            if (6 < Environment.OSVersion.Version.Major)
            {
                this.os = "Win10";
            }
            else if (6 == Environment.OSVersion.Version.Major && 2 <= Environment.OSVersion.Version.Minor)
            {
                if (2 == Environment.OSVersion.Version.Minor)
                    this.os = "Win8";
                else if (3 == Environment.OSVersion.Version.Minor)
                    this.os = "Win8.1";
                else
                    this.os = "Win8.OrNewer";
            }
            else
            {
                this.os = "WinUnsupported";
            }

            try
            {

                this.raw = SafeNativeMethods.GetSMBiosTable();

                // The WMI query runs only when the native call gives null or no bytes.
                if (null == raw || 0 == raw.Length)
                {
                    GetSMBiosTableFromWMI();
                }

                ParseSMBiosTable();

                // Takes the first space-separated word of family, e.g. a family of "Foo 500" gives
                // a subbrand of "Foo".
                if (null == this.subbrand && null != family)
                    this.subbrand = family.Split(' ')[0];

                if (null == this.brand)
                {
                    // Tries the native registry path first, then the 32-bit redirected path,
                    // stopping at the first non-null value.
                    this.brand = RegistrySettingsAccess.ReadStringValueFromRegistry("BrandName", @"SOFTWARE\Evritra\MachineInfo");
                    if (null == this.brand)
                        this.brand = RegistrySettingsAccess.ReadStringValueFromRegistry("BrandName", @"SOFTWARE\Wow6432Node\Evritra\MachineInfo");
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// True when manufacturer starts, ignoring case, with any of five fixed prefixes; null,
        /// empty or whitespace gives false.
        /// </summary>
        public bool IsEvritraSystem()
        {
            return !string.IsNullOrWhiteSpace(this.manufacturer) &&
                (this.manufacturer.StartsWith("evritra", true, CultureInfo.InvariantCulture) ||
                this.manufacturer.StartsWith("legend", true, CultureInfo.InvariantCulture) ||
                this.manufacturer.StartsWith("ibm corp", true, CultureInfo.InvariantCulture) ||
                this.manufacturer.StartsWith("nec", true, CultureInfo.InvariantCulture) ||
                this.manufacturer.StartsWith("medion", true, CultureInfo.InvariantCulture));
        }

        // Parse raw table
        private void ParseSMBiosTable()
        {
            byte _brandType = 0;
            byte _enclosureType = 0;
            string serialNumberEnclosure = null;
            string serialNumberMachine = null;

            if (null != this.raw && 0 < this.raw.Length)
            {
                int maxCountFindStructure = 0;
                // Steps from structure to structure using each one's full length, formatted part
                // plus strings; it reads until the array's end unless three matching structures
                // stop it first.
                for (int ptr = 0; ptr < this.raw.Length; ptr += GetLengthOfStructure(ptr))
                {
                    if (0 == raw[ptr])
                    {
                        try
                        {
                            // Splits the byte at offset 16 into low 3 bits and high 5 bits, e.g.
                            // 0x13 gives 3 and 2.
                            _brandType = (byte)(this.raw[ptr + 16] & (byte)0x07);
                            _enclosureType = (byte)((byte)(this.raw[ptr + 16] & (byte)0xF8) >> 3);
                        }
                        catch
                        {
                        }
                        // Each structure of type 0, 1 or 2 adds one to the shared count, and the
                        // walk ends at three, so repeated types use up the count.
                        if (3 > ++maxCountFindStructure) continue;
                        else break;
                    }
                    else if (1 == raw[ptr])
                    {
                        // Model and family keep their first value, but manufacturer and the
                        // machine serial take the last type 1 structure seen.
                        if (null == this.modelNumber)
                            this.modelNumber = GetString(this.raw[ptr + 5], ptr);
                        serialNumberMachine = GetString(this.raw[ptr + 7], ptr);
                        if (null == this.family)
                        {
                            this.family = GetString(this.raw[ptr + 6], ptr);
                            // Falls back to the string number at offset 26 when the one at offset
                            // 6 yields nothing.
                            if (null == this.family || 0 == this.family.Length)
                                this.family = GetString(this.raw[ptr + 26], ptr);
                        }
                        this.manufacturer = GetString(this.raw[ptr + 4], ptr);
                        if (3 > ++maxCountFindStructure) continue;
                        else break;
                    }

                    else if (2 == raw[ptr])
                    {
                        // Kept apart from the type 1 serial; the brand/enclosure check below picks
                        // between them.
                        serialNumberEnclosure = GetString(this.raw[ptr + 7], ptr);
                        if (3 <= ++maxCountFindStructure)
                            break;
                    }
                }

                if (null == this.serialNumber)
                {
                    // Uses the type 2 serial only when the bits read at offset 16 gave 3 and 2; in
                    // every other case, including no type 0 structure, it uses the type 1 serial.
                    if (IsIdeaPad(_brandType, _enclosureType))
                        this.serialNumber = serialNumberEnclosure;
                    else
                        this.serialNumber = serialNumberMachine;
                }
            }

        }

        private bool IsIdeaPad(byte _brandType, byte _enclosureType)
        {
            // True only for the pair 3 and 2; both bytes stay 0 when no type 0 structure was read.
            return (3 == _brandType && 2 == _enclosureType);
        }

        /// <summary>
        /// Starts past the formatted part, whose size is at offset 1, and scans to the double zero
        /// ending the string set. E.g. length 27 with strings "A\0B\0\0" stops at 30 and returns
        /// 32, the next structure's offset.
        /// </summary>
        private int GetLengthOfStructure(int p)
        {
            int length = this.raw[p + 1];

            while ((NULL != this.raw[p + length]) || (NULL != this.raw[p + length + 1]))
                length++;

            return (length + 2);
        }

        /// <summary>
        /// Strings are numbered from 1 after the formatted part; number 0 or an empty string set
        /// gives null. E.g. number 2 in "A\0B\0\0" skips "A" and returns "B", decoded as ASCII.
        /// </summary>
        private string GetString(int strNum, int p)
        {
            int i = 1;
            p += this.raw[p + 1];
            if (0 == strNum || NULL == this.raw[p])
                return null;

            while (i < strNum)
            {
                while (0 != this.raw[p])
                    p++;
                p++;
                i++;
            }

            int length = 0;
            while (0 != this.raw[p + length])
                length++;

            return (0 != length ? Encoding.ASCII.GetString(this.raw, p, length) : null);
        }

        /// <summary>
        /// Fills raw from the first row of the WMI SMBIOS query and reports success when it holds
        /// bytes; any exception leaves raw as it was and returns false.
        /// </summary>
        private bool GetSMBiosTableFromWMI()
        {
            bool succeeded = false;
            try
            {
                using (ManagementObjectCollection tables = new ManagementObjectSearcher("root\\WMI", "SELECT SMBiosData FROM MSSMBios_RawSMBiosTables").Get())
                {
                    foreach (ManagementObject tb in tables)
                    {
                        this.raw = (byte[])tb["SMBiosData"];
                        break;
                    }
                    if (null != this.raw && 0 < this.raw.Length) succeeded = true;

                }

            }
            catch
            {
            }
            return succeeded;
        }
    }
}
