/*
 * Each method tries a Windows source first, WMI or the registry. On an exception it logs a Serilog
 * warning and falls back to the runtime description, a NetworkInterface scan or an empty string.
 * Nothing is cached, so every call queries again.
 */
using Microsoft.Win32;
using Serilog;
using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace accelerlib
{
    /// <summary>
    /// Facts about the machine for device registration and the notice list. WMI and the registry
    /// are read on Windows only; elsewhere the .NET runtime's view is used.
    /// </summary>
    public static class OSHelper
    {
        /// <summary>
        /// Windows 8.1 reports version 6.3 and Vista reports 6.0. Both properties are false off
        /// Windows.
        /// </summary>
        public static bool IsWindows8Point1OrGreater => OperatingSystem.IsWindowsVersionAtLeast(6, 3);

        public static bool IsWindowsVistaOrGreater => OperatingSystem.IsWindowsVersionAtLeast(6, 0);

        /// <summary>
        /// The WMI caption and version, e.g. "Microsoft Windows 10 Pro 10.0.19045".
        /// </summary>
        public static string GetOSVersionAndCaption()
        {
            if (OperatingSystem.IsWindows())
            {
                try
                {
                    using ManagementObjectSearcher searcher = new("SELECT Caption, Version FROM Win32_OperatingSystem");
                    // Only the first WMI row is used. An empty result falls through to the runtime
                    // description.
                    foreach (ManagementObject os in searcher.Get())
                    {
                        // Trim drops the space left over when one of the two properties is null.
                        return $"{os["Caption"]} {os["Version"]}".Trim();
                    }
                }
                catch (Exception e)
                {
                    Log.Warning("os caption failed->" + e.Message);
                }
            }
            return RuntimeInformation.OSDescription;
        }

        /// <summary>
        /// MAC address of the first physical (PCI/USB) adapter, "AA:BB:CC:DD:EE:FF"; "" when none.
        /// </summary>
        public static string GetProtogeneticMac()
        {
            if (OperatingSystem.IsWindows())
            {
                try
                {
                    using ManagementObjectSearcher searcher = new("SELECT MACAddress, PNPDeviceID FROM Win32_NetworkAdapter WHERE PhysicalAdapter = TRUE AND MACAddress IS NOT NULL");
                    foreach (ManagementObject adapter in searcher.Get())
                    {
                        string pnp = adapter["PNPDeviceID"] as string ?? "";
                        // Only adapters whose Plug and Play ID begins with PCI or USB count. If
                        // none match, the NetworkInterface fallback below is used.
                        if (pnp.StartsWith("PCI", StringComparison.OrdinalIgnoreCase) || pnp.StartsWith("USB", StringComparison.OrdinalIgnoreCase))
                            return adapter["MACAddress"] as string;
                    }
                }
                catch (Exception e)
                {
                    Log.Warning("mac failed->" + e.Message);
                }
            }
            // The fallback takes the first Ethernet or Wi-Fi interface with a six-byte address, in
            // enumeration order, and joins upper-case hex pairs with colons, e.g. bytes 0A 1B 2C
            // 3D 4E 5F give "0A:1B:2C:3D:4E:5F".
            var nic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.NetworkInterfaceType is NetworkInterfaceType.Ethernet or NetworkInterfaceType.Wireless80211 && n.GetPhysicalAddress().GetAddressBytes().Length == 6);
            return nic == null ? "" : string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// HKLM\SOFTWARE\Microsoft\Cryptography\MachineGuid (64-bit view); "" off Windows or when absent.
        /// </summary>
        public static string GetMachineGuid()
        {
            if (!OperatingSystem.IsWindows())
                return "";
            // The 64-bit view makes a 32-bit process read the real key rather than the WOW6432Node
            // copy. A missing key or value gives "".
            try
            {
                using RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                return key?.GetValue("MachineGuid") as string ?? "";
            }
            catch (Exception e)
            {
                Log.Warning("machine guid failed->" + e.Message);
                return "";
            }
        }
    }
}
