/*
 * Collects Windows machine and operating-system details from the registry, WMI queries, Win32
 * device I/O and Environment, each exposed as a static property that is recomputed on every
 * access. Most lookups catch their own failures, write a message to standard error and return an
 * empty string, a fallback text or zero instead of throwing. MAC addresses merge PCI adapters
 * found through WMI with addresses from CommonUtils, removing duplicates and keeping first-seen
 * order. DeviceModel falls back to ProcessorType and PhysicalMemoryMB when WMI reports no model or
 * manufacturer. Nothing is cached, so reading a property again repeats the query.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Unity.Licensing.Platform.Windows;

namespace Unity.Licensing.Platform.SystemInfo
{
    [SupportedOSPlatform("windows")]
    public static class WindowsSystemInformation
    {
        // ****************************** PUBLIC API ******************************

        public static string CurrentOsVersionString
        {
            get
            {
                // Reads ProductId from the CurrentVersion key; a missing key or value makes the
                // chained call throw, and the catch turns that into an empty string.
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                    {
                        return key.GetValue("ProductId").ToString();
                    }
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public static unsafe string BootDriveSerialNumber
        {
            get
            {
                // Opens the system volume as a device; for example, a system directory of
                // C:\Windows\system32 gives the path \\.\C:. Zero desired access is enough for a
                // device query and requests no read or write rights on the volume.
                using (var hDevice = NativeMethods.CreateFile(
                    path: @"\\.\" + Environment.SystemDirectory.Split(':').FirstOrDefault() + ":",
                    dwDesiredAccess: 0,
                    dwShareMode: EFileShare.Read | EFileShare.Write,
                    lpSecurityAttributes: IntPtr.Zero,
                    dwCreationDisposition: ECreationDisposition.OpenExisting,
                    dwFlagsAndAttributes: EFileAttributes.Normal,
                    hTemplateFile: IntPtr.Zero))
                {
                    // If the volume cannot be opened, an empty string is returned; the using block
                    // still disposes the handle.
                    if (hDevice.IsInvalid)
                    {
                        Console.Error.WriteLine("Unable to retrieve boot drive handle");
                        return string.Empty;
                    }

                    // Asks for the standard storage device descriptor, whose header reports where
                    // the serial number text begins.
                    var storagePropertyQuery = new STORAGE_PROPERTY_QUERY
                    {
                        PropertyId = STORAGE_PROPERTY_ID.StorageDeviceProperty,
                        QueryType = STORAGE_QUERY_TYPE.PropertyStandardQuery
                    };

                    // Both buffer sizes come from the marshaled layouts of the two structs.
                    int querySize = Marshal.SizeOf(storagePropertyQuery);
                    var structForSerialNumberInfo = new STORAGE_DEVICE_DESCRIPTOR();
                    int structSize = Marshal.SizeOf(structForSerialNumberInfo);
                    int bytesRead = 0;

                    // A failed call, or an offset of zero, means no serial number is available,
                    // and both cases return an empty string.
                    if (!NativeMethods.DeviceIoControl(
                        hDevice: hDevice,
                        dwIoControlCode: EIOControlCode.StorageQueryProperty,
                        lpInBuffer: ref storagePropertyQuery,
                        nInBufferSize: querySize,
                        lpOutBuffer: out structForSerialNumberInfo,
                        nOutBufferSize: structSize,
                        lpBytesReturned: out bytesRead,
                        lpOverlapped: IntPtr.Zero) ||
                        structForSerialNumberInfo.SerialNumberOffset <= 0)
                    {
                        Console.Error.WriteLine("Unable to retrieve boot drive serial number");
                        return string.Empty;
                    }

                    try
                    {
                        // SerialNumberOffset counts bytes from the start of the descriptor, but
                        // RawDeviceProperties begins partway in, so that field's offset is
                        // subtracted to get an array index; for example, an offset of 60 with the
                        // array at byte 36 gives index 24.
                        var rawDevicePropertiesOffset =
                            Marshal.OffsetOf(typeof(STORAGE_DEVICE_DESCRIPTOR), "RawDeviceProperties");
                        var serialNumberIndex =
                            structForSerialNumberInfo.SerialNumberOffset -
                            rawDevicePropertiesOffset;
                        System.Text.StringBuilder serialnumber = new();

                        // Copies one byte per character until the terminating zero byte, so the
                        // serial is read as single-byte text.
                        while (structForSerialNumberInfo.RawDeviceProperties[serialNumberIndex] != 0)
                        {
                            serialnumber.Append(
                                (char)structForSerialNumberInfo.RawDeviceProperties[serialNumberIndex++]);
                        }

                        return serialnumber.ToString();
                    }
                    catch (Exception e)
                    {
                        // Any exception while reading the raw properties is reported and turned
                        // into an empty string.
                        Console.Error.WriteLine($"An issue occurred attempting to retrieve the raw boot drive properties. Exception: {e}");
                        return string.Empty;
                    }
                }
            }
        }

        public static string BIOSIdentifier
        {
            get
            {
                try
                {
                    // remove spaces from results
                    using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
                    {
                        // Returns the SerialNumber of the first Win32_BIOS instance, and Trim
                        // removes only leading and trailing whitespace. With no instances the loop
                        // ends and the empty string below is returned, and a null value throws and
                        // is caught.
                        foreach (ManagementObject obj in searcher.Get())
                        {
                            using (obj)
                            {
                                return obj.GetPropertyValue("SerialNumber").ToString().Trim();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"Unable to retrieve BIOS serial number. Exception: {e}");
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The MAC Address of the primary physical network adapter.
        /// </summary>
        public static string MacAddress => GetMacAddressesWindows().FirstOrDefault();

        /// <summary>
        /// The MAC Address of the physical network adapters belonging to the system.
        /// </summary>
        public static IEnumerable<string> MacAddresses => GetMacAddressesWindows();

        /// <summary>
        /// The operating system name.
        /// </summary>
        public static string OperatingSystem
        {
            get
            {
                // Stays the default for versions the switch does not name, such as major 7, or
                // major 10 with a nonzero minor; major 6 with minor 3 or higher maps to 8.1.
                string name = "Unknown Windows version";

                Version version = Environment.OSVersion.Version;
                var minor = version.Minor;
                var major = version.Major;
                var build = version.Build;

                switch (major)
                {
                    case <= 4:
                        name = "Windows NT";
                        break;
                    case 5:
                        if (minor == 0)
                            name = "Windows 2000";
                        else if (minor == 1)
                            name = "Windows XP";
                        else if (minor == 2)
                            name = "Windows 2003 Server";
                        break;
                    case 6:
                        if (minor == 0)
                            name = "Windows Vista";
                        else if (minor == 1)
                            name = "Windows 7";
                        else if (minor == 2)
                            name = "Windows 8";
                        else if (minor >= 3)
                            name = "Windows 8.1";
                        break;
                    case 10:
                        if (minor == 0)
                        {
                            // 22000 is the minimum build number for Windows 11
                            name = (build < 22000) ? "Windows 10" : "Windows 11";
                        }

                        break;
                }

                // For example, version 10.0.22631 on a 64-bit OS gives "Windows 11 (10.0.22631)
                // 64bit"; 32-bit systems get no suffix.
                name = $"{name} ({version.Major}.{version.Minor}.{version.Build})";
                string arch = Environment.Is64BitOperatingSystem ? " 64bit" : string.Empty;

                return $"{name}{arch}";
            }
        }

        /// <summary>
        /// Operating system major and minor version numbers. Converts to Windows NT 3.5 = 350 , NT 4.0 = 400, NT 5.0/2000 = 500, NT 5.1/XP = 510 ...
        /// </summary>
        public static int OperatingSystemNumeric =>
            Environment.OSVersion.Version.Major * 100 + Environment.OSVersion.Version.Minor * 10;

        /// <summary>
        /// The number of processor cores on the system.
        /// </summary>
        public static int ProcessorCount => Environment.ProcessorCount;

        /// <summary>
        /// The number of megabytes of installed physical memory on the computer.
        /// </summary>
        public static int PhysicalMemoryMB
        {
            get
            {
                MEMORYSTATUSEX ms = new MEMORYSTATUSEX();
                // A failed call returns 0 instead of throwing.
                if (NativeMethods.GlobalMemoryStatusEx(ms))
                {
                    // Divides bytes by 1,048,576; for example, 17,179,869,184 bytes gives 16384,
                    // and the cast to int drops any remainder.
                    return (int)(ms.ullTotalPhys / (1024UL * 1024UL));
                }

                return 0;
            }
        }

        /// <summary>
        /// The name of the device computer
        /// </summary>
        public static string DeviceName => Environment.MachineName;

        /// <summary>
        /// The Device model
        /// </summary>
        public static string DeviceModel
        {
            get
            {
                // Starts empty and is appended to for each Win32_ComputerSystem instance, so
                // several instances would have their texts joined.
                string model = string.Empty;
                try
                {
                    using (var searcher = new ManagementObjectSearcher("SELECT Manufacturer,Model FROM Win32_ComputerSystem"))
                    {
                        foreach (ManagementObject obj in searcher.Get())
                        {
                            using (obj)
                            {
                                string manufacturer = obj.GetPropertyValue("Manufacturer")?.ToString();
                                string modelName = obj.GetPropertyValue("Model")?.ToString();

                                // An instance is skipped only when both fields are empty. A model
                                // alone gives "M1", a manufacturer alone gives "Unknown (Maker)",
                                // and both give "M1 (Maker)".
                                if (!(string.IsNullOrEmpty(manufacturer) && string.IsNullOrEmpty(modelName)))
                                {
                                    model += (string.IsNullOrEmpty(modelName)) ? "Unknown" : modelName;
                                    if (!string.IsNullOrEmpty(manufacturer))
                                    {
                                        model += $" ({manufacturer})";
                                    }
                                }
                                // If nothing usable was found, the processor text plus memory is
                                // used, for example "Unknown processor type (8192 MB)".
                                if (string.IsNullOrEmpty(model))
                                {
                                    model = $"{ProcessorType} ({PhysicalMemoryMB} MB)";
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // After an exception, whatever text was built so far, possibly empty, is
                    // returned.
                    Console.Error.WriteLine($"Unable to retrieve the device model information. Exception: {e}");
                }
                return model;
            }
        }

        /// <summary>
        /// The processor type
        /// </summary>
        public static string ProcessorType
        {
            get
            {
                // Get the processors name and strip any duplicate whitespaces
                try
                {
                    // Only the entry for processor 0 is read; a missing key or value throws and
                    // yields the fallback text below.
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0\"))
                    {
                        string result = key.GetValue("ProcessorNameString").ToString();
                        // Collapses each run of two or more spaces into one space, so "A  B   C"
                        // becomes "A B C"; leading and trailing spaces are not trimmed.
                        var regex = new Regex("[ ]{2,}", RegexOptions.None);
                        return regex.Replace(result, " ");
                    }
                }
                catch
                {
                    return "Unknown processor type";
                }
            }
        }

        /// <summary>
        /// The default system language ISO code, defined as 2-letter alpha, hyphen, 2-3 letter alpha (e.g. es-US).
        /// </summary>
        public static string SystemLanguageISO => CultureInfo.InstalledUICulture.Name;

        // ****************************** HELPER METHODS ******************************
        private static IList<string> GetMacAddressesWindows()
        {
                // The set records every address already seen, while the list keeps first-seen
                // order, so WMI results come before CommonUtils ones and a repeated address
                // appears once.
                var addresses = new HashSet<string>();
                // A non-rewindable enumeration can be walked only once, and the single foreach
                // below is the only pass.
                var option = new System.Management.EnumerationOptions() { Rewindable = false };
                var macAddresses = new List<string>();
                try
                {
                    // Only PNPDeviceID, PermanentAddress and NetworkAddresses are requested, from
                    // the root\StandardCimv2 namespace.
                    using (var searcher = new ManagementObjectSearcher(@"root\StandardCimv2", @"SELECT PNPDeviceID,PermanentAddress,NetworkAddresses
                            FROM MSFT_NetAdapter", option))
                    {

                        foreach (ManagementBaseObject queryObj in searcher.Get())
                        {
                            using (queryObj)
                            {
                                // Filter result by devices of type "pci";
                                // General network devices are of patter "*ROOT*"
                                if (!(queryObj["PNPDeviceID"] is string deviceID) || !deviceID.StartsWith("PCI"))
                                    continue;

                                // Add "PermanentAddress"
                                if (queryObj["PermanentAddress"] is string mac && !string.IsNullOrEmpty(mac))
                                {
                                    // Lowercases with the invariant culture and adds colons so the
                                    // same address from either property compares equal; for
                                    // example, "001A2B3C4D5E" becomes "00:1a:2b:3c:4d:5e".
                                    string current = InsertColonEveryTwoChars(mac.ToLower(CultureInfo.InvariantCulture));
                                    if (addresses.Add(current))
                                        macAddresses.Add(current);
                                }

                                //Insert NetworkAddresses in MSFT_NetAdapter
                                if (queryObj["NetworkAddresses"] is string[] networkAddresses && networkAddresses.Length > 0 &&
                                    !string.IsNullOrEmpty(networkAddresses[0]))
                                {
                                    // Only the first NetworkAddresses entry is used, and it goes
                                    // through the same formatting and duplicate check as the
                                    // permanent address.
                                    string current = InsertColonEveryTwoChars(networkAddresses[0].ToLower(CultureInfo.InvariantCulture));
                                    if (addresses.Add(current))
                                        macAddresses.Add(current);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // A WMI failure keeps whatever was already collected and still goes on to add
                    // the CommonUtils addresses.
                    Console.Error.WriteLine($"An error occurred when retrieving the network adapter information. Exception: {e}");
                }

                // add the MAC addresses retrieved using NetworkInterfaces
                foreach(var address in CommonUtils.GetMacAddresses().Where(address => addresses.Add(address)))
                    macAddresses.Add(address);

                // The list can be empty, in which case MacAddress returns null.
                return macAddresses;
        }

        private static string InsertColonEveryTwoChars(string macAddr)
        {
            // The string grows by one character with each insert and the loop rereads its length,
            // so i steps past the new colon. For 12 hex digits, colons go in at 2, 5, 8, 11 and
            // 14, giving 17 characters with no trailing colon. Input of two characters or fewer is
            // returned unchanged.
            for (int i = 2; i < macAddr.Length; i += 2 + 1 /* For delimiter*/)
                macAddr = macAddr.Insert(i, ":");

            return macAddr;
        }
    }
}
