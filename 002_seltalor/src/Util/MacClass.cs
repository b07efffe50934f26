/*
 * Reads hardware identifiers through WMI queries and checks a supplied machine code against codes
 * built from each disk's serial and model. GetHardDriveInfo joins Win32_PhysicalMedia serials to
 * Win32_DiskDrive rows by device ID. For a drive without a serial it falls back to the motherboard
 * string, then to the BIOS serial. ExistMachineCode walks that list and compares
 * EncryptClass.GetMC output with the given code. Processor and drive failures show a message box
 * and yield empty results, while motherboard and BIOS failures return an empty string silently.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Windows;
using System.Runtime.InteropServices;

namespace seltalor.Util
{
    class MacClass
    {
        /// <summary>
        /// 获取当前计算机的计算机名
        /// </summary>
        /// <returns>计算机名</returns>
        public static string GetComputerName()
        {
            // This is the local host name from the DNS API, not a WMI value.
            return System.Net.Dns.GetHostName();
        }
        /// <summary>
        /// 获取当前Windows操作系统名称
        /// </summary>
        /// <returns>操作系统名称</returns>
        public static string GetOSName()
        {
            return new Microsoft.VisualBasic.Devices.ComputerInfo().OSFullName;
        }
        /// <summary>
        /// 通过指定CPU属性(ProcessorId=序列号 Name=名称)
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private static string GetProcessorProperty(string propertyName)
        {
            // propertyName goes into both the WQL select list and the row indexer, so it must name
            // a Win32_Processor property; the callers here pass only "ProcessorId" or "Name".
            try
            {
                // Use 'using' to ensure all ManagementObjects and the ManagementObjectCollection
                // are properly disposed, preventing memory leaks and orphaned handles.
                using (var searcher = new System.Management.ManagementObjectSearcher(
                    "SELECT " + propertyName + " FROM Win32_Processor"))
                {
                    using (var queryCollection = searcher.Get())
                    {
                        foreach (var mo in queryCollection.Cast<ManagementObject>())
                        {
                            // Disposing the row here releases it even though the method returns
                            // from inside the block.
                            using (mo)
                            {
                                // Return the value of the first processor found.
                                return mo[propertyName]?.ToString() ?? string.Empty;
                            }
                        }
                    }
                }
            }
            catch (ManagementException ex)
            {
                // Specific handling for WMI/Management failures (e.g. service not running)
                MessageBox.Show($"WMI query failed: {ex.Message}\nError code: {ex.ErrorCode}");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // This is reached when the query yields no rows or after an error was shown, so
            // callers see an empty string in both cases.
            return string.Empty;
        }

        /// <summary>
        /// 获取CPU序列号
        /// </summary>
        /// <returns>string CPU序列号</returns>
        public static string GetCPUID()
        {
            // The result is empty when the property is absent or the query failed.
            return GetProcessorProperty("ProcessorId");
        }
        /// <summary>
        /// 获取CPU名字
        /// </summary>
        /// <returns></returns>
        public static string GetCPUName()
        {
            return GetProcessorProperty("Name");
        }
        /// <summary>
        /// 硬盘序列号是否已注册
        /// </summary>
        /// <param name="strMachineCode">要匹配的字符串(已加密)</param>
        /// <returns>bool 若存在返回true</returns>
        public static bool ExistMachineCode(string strMachineCode)
        {
            // The result stays false unless a drive matches, including when an exception is caught
            // below.
            bool isExistHDSN = false;
            string chkDeviceMode;
            ObservableCollection<HardDriveClass> myHardDriveList = new ObservableCollection<HardDriveClass>();
            try
            {

                // GetHardDriveInfo reports its own WMI errors and returns whatever it collected,
                // so this catch sees errors from the loop, such as those raised by GetMC.
                myHardDriveList = GetHardDriveInfo();
                for (int HardDriveNum = 0; HardDriveNum < myHardDriveList.Count; HardDriveNum++)
                {
                    // Drives whose serial ended up empty after every fallback are skipped. A drive
                    // whose serial came from the motherboard or BIOS still takes part, using that
                    // machine-wide value.
                    if (myHardDriveList[HardDriveNum].PhysicalSN != null && myHardDriveList[HardDriveNum].PhysicalSN.Length > 0)
                    {
                        var strSN = myHardDriveList[HardDriveNum].PhysicalSN;
                        chkDeviceMode = myHardDriveList[HardDriveNum].Model;
                        // string.Equals is ordinal and case-sensitive, so the stored code must
                        // match GetMC's output exactly.
                        if (EncryptClass.GetMC(strSN, chkDeviceMode).Equals(strMachineCode))
                        {
                            isExistHDSN = true;
                            // The first matching drive settles the answer.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return isExistHDSN;
        }

        /// <summary>
        /// 获取主板信息 
        /// </summary>
        /// <returns>返回值和生成规则与地域无关</returns>
        public static string GetMotherboardInfo()
        {
            try
            {
                using (var searcher = new System.Management.ManagementObjectSearcher("SELECT UUID, Vendor, Name FROM Win32_ComputerSystemProduct"))
                {
                    // Only the first row is used, because both branches below return.
                    foreach (var mo in searcher.Get().Cast<System.Management.ManagementObject>())
                    {
                        // .Trim() cleans up whitespace for data consistency
                        string uuid = mo["UUID"]?.ToString().Trim() ?? "";
                        string vendor = mo["Vendor"]?.ToString().Trim() ?? "";
                        string name = mo["Name"]?.ToString().Trim() ?? "";

                        // Validation: Empty, or literally just zeros
                        if (string.IsNullOrWhiteSpace(uuid) ||
                            (Guid.TryParse(uuid, out Guid parsedUuid) && parsedUuid == Guid.Empty))
                        {
                            return "";
                        }
                        // For UUID U, vendor V and name N this gives "U_V_N". Empty vendor or name
                        // fields still keep their separators, as in "U__".
                        return uuid + "_" + vendor + "_" + name;
                    }
                }
            }
            catch (Exception) { }
            // Query errors are swallowed above, so an empty result can mean no rows, a rejected
            // UUID or a failure.
            return "";
        }

        public static string GetBiosSerialNumber()
        {
            try
            {
                using (var searcher = new System.Management.ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
                {
                    // Only the first BIOS row is considered, since each path returns.
                    foreach (System.Management.ManagementBaseObject mo in searcher.Get())
                    {
                        string sn = mo["SerialNumber"]?.ToString().Trim() ?? "";

                        // Filter out placeholder values from varying BIOS vendors
                        if (string.IsNullOrWhiteSpace(sn) ||
                            sn.Equals("To Be Filled By O.E.M.", StringComparison.OrdinalIgnoreCase) ||
                            sn.Equals("Default String", StringComparison.OrdinalIgnoreCase) ||
                            sn.Equals("System Serial Number", StringComparison.OrdinalIgnoreCase) ||
                            sn.Equals("None", StringComparison.OrdinalIgnoreCase))
                        {
                            return "";
                        }

                        return sn; // Found a valid hardware serial
                    }
                }
            }
            catch (Exception) { }

            return "";
        }

        public static ObservableCollection<HardDriveClass> GetHardDriveInfo()
        {
            ObservableCollection<HardDriveClass> HardDriveCollection = new ObservableCollection<HardDriveClass>();

            try
            {
                // This map is the join key between the two queries, mapping a media Tag to its
                // serial. Ignoring case lets a Tag and a DeviceID that differ only in letter case
                // still match.
                var serialMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                // 1. Get serials from Win32_PhysicalMedia
                using (var mediaSearcher = new System.Management.ManagementObjectSearcher(
                    "SELECT Tag, SerialNumber FROM Win32_PhysicalMedia"))
                {
                    foreach (var mo in mediaSearcher.Get().Cast<System.Management.ManagementObject>())
                    {
                        string tag = mo["Tag"]?.ToString().Trim() ?? "";
                        string sn = mo["SerialNumber"]?.ToString().Trim() ?? "";

                        if (!string.IsNullOrWhiteSpace(tag) && !string.IsNullOrWhiteSpace(sn))
                        {
                            // If two media rows share a tag, the later serial overwrites the
                            // earlier one.
                            serialMap[tag] = sn;
                        }
                    }
                }

                // 2. Get info from Win32_DiskDrive
                using (var driveSearcher = new System.Management.ManagementObjectSearcher(
                    "SELECT Model, InterfaceType, DeviceID FROM Win32_DiskDrive"))
                {
                    foreach (var mo in driveSearcher.Get().Cast<System.Management.ManagementObject>())
                    {
                        var hardDrive = new HardDriveClass();
                        hardDrive.Model = mo["Model"]?.ToString().Trim() ?? "";
                        // The interface type is stored in upper case.
                        hardDrive.InterfaceType = mo["InterfaceType"]?.ToString().Trim().ToUpper() ?? "";
                        
                        string deviceID = mo["DeviceID"]?.ToString().Trim() ?? "";

                        // Validate and map serial number to current drive
                        string foundSerial = "";
                        if (!string.IsNullOrWhiteSpace(deviceID))
                        {
                            // On a miss, TryGetValue sets foundSerial to null, which the
                            // whitespace check below treats as no serial.
                            serialMap.TryGetValue(deviceID, out foundSerial);
                        }

                        // Fallback when no disk serial was found: motherboard info -> BIOS serial
                        if (string.IsNullOrWhiteSpace(foundSerial))
                        {
                            // Both fallbacks run again for every drive that lacks a serial. Each
                            // such drive therefore gets the same machine-wide string.
                            var mbInfo = GetMotherboardInfo();
                            foundSerial = mbInfo ?? "";
                            
                            if (string.IsNullOrWhiteSpace(foundSerial))
                            {
                                foundSerial = GetBiosSerialNumber() ?? "";
                            }
                        }

                        // This can still be empty when the disk, motherboard and BIOS all yield
                        // nothing.
                        hardDrive.PhysicalSN = foundSerial;
                        HardDriveCollection.Add(hardDrive);
                    }
                }
            }
            catch (Exception ex)
            {
                // Drives added before the failure are kept. If the first query throws, the
                // returned collection is empty.
                MessageBox.Show(ex.Message);
            }

            return HardDriveCollection;
        }
    }
}
