/*
 * Wraps SetupAPI calls that find devices by hardware ID or instance path, read a device's
 * installed INF path, create device nodes and remove devices or driver packages. Each lookup
 * builds a device information set and walks it with SetupDiEnumDeviceInfo. For each device it
 * first makes a zero-length call to learn a size, then allocates an unmanaged buffer, reads the
 * data and frees the buffer. GetDevInfoData marks a miss with cbSize 0, and the public methods
 * test that before going on. Removal goes through CallClassInstaller, which attaches remove
 * parameters and runs DIF_REMOVE.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SupportAssistCleanup
{
    public class NativeDeviceManager
    {
        /// <summary>
        /// SetupDiGetClassDevs and SetupDiCreateDeviceInfoList return this value on failure. Some
        /// checks in this class also treat IntPtr.Zero as no handle.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        /// <summary>
        /// Every method that starts hr at this value returns it as the not-found result. Only a
        /// success replaces it with 0.
        /// </summary>
        private const int E_HANDLE = unchecked((int)0x80070006);
        #region Public Apis

        public static bool AttemptLocalDriverInstallForDeviceNode(string DeviceHWID)
        {
            bool bResult = false;

            // Whitespace-only IDs are rejected here, while the other hardware-ID lookups reject
            // only null or empty strings.
            if (string.IsNullOrWhiteSpace(DeviceHWID))
            {
                throw new ArgumentException("Device ID cannot be empty.");
            }

            // DIGCF_ALLCLASSES without DIGCF_PRESENT also lists devices that are not attached
            // right now, so a lookup can match a device that is missing.
            IntPtr hDevInfo = SetupApi.SetupDiGetClassDevs(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, SetupApi.DiGetClassFlags.DIGCF_ALLCLASSES);

            SetupApi.SP_DEVINFO_DATA devInfo = GetDevInfoData(hDevInfo, DeviceHWID);

            if (hDevInfo != IntPtr.Zero)
            {
                SetupApi.SetupDiDestroyDeviceInfoList(hDevInfo);
            }
            return bResult;
        }

        /// <summary>
        /// Creates a new device element in a fixed setup class with a generated ID, stores hwID as
        /// its hardware ID and registers it through the class installer. It then writes the new
        /// instance ID into deviceInstancePath. It returns false at the first SetupAPI step that
        /// fails, and deviceInstancePath is then left unchanged.
        /// </summary>
        public static bool CreateDeviceNode(string className, string hwID, ref string deviceInstancePath)
        {
            string classNameStr = string.Empty;
            IntPtr hDevInfo = INVALID_HANDLE_VALUE;
            int lastError = 0;

            SetupApi.SP_DEVINFO_DATA devInfo = new SetupApi.SP_DEVINFO_DATA();

            // The same class GUID is passed both to the new list and to the new element, so the
            // two stay in the same class.
            Guid classGuid = Guid.Parse("4d36e97d-e325-11ce-bfc1-08002be10318");
            bool ret = false;

            hDevInfo = SetupApi.SetupDiCreateDeviceInfoList(classGuid, IntPtr.Zero);
            if (hDevInfo == INVALID_HANDLE_VALUE)
            {
                lastError = Marshal.GetLastWin32Error();

                return false;
            }

            // SetupAPI requires cbSize to hold the size of the structure when the call is made.
            devInfo.cbSize = (uint)Marshal.SizeOf(devInfo);

            // DICD_GENERATE_ID makes SetupAPI build a unique instance ID from className instead of
            // treating className as a full instance ID.
            ret = SetupApi.SetupDiCreateDeviceInfoW(hDevInfo,
                className,
                classGuid,
                out classNameStr,
                IntPtr.Zero, //HWND parent
                SetupApi.DICD_GENERATE_ID, // to create a new id
                out devInfo);

            if (!ret)
            {
                lastError = Marshal.GetLastWin32Error();

                return false;
            }
            uint propertyBufferSize = 0;

            /// Before calling SetupDiSetDeviceRegistryProperty, it is necessary to use one of the 
            /// SetupDiCreateDeviceInfo*() calls to get a valid handle to a device information set 
            /// and to create a device information element within the device information set.)

            propertyBufferSize = (uint)((hwID.Length + 1) * 2);

            // The size set just above is the UTF-16 byte count plus one terminating null. For
            // "ABC" it is (3 + 1) * 2 = 8 bytes, which matches this unmanaged copy.
            IntPtr unamanagedHwID = Marshal.StringToCoTaskMemUni(hwID);

            ret = SetupApi.SetupDiSetDeviceRegistryPropertyW(hDevInfo, ref devInfo,
                                                             (uint)SetupApi.SetupDiORSetDeviceRegistryPropertyFlags.SPDRP_HARDWAREID,
                                                             unamanagedHwID,
                                                             propertyBufferSize);

            // The copy is freed right after the set call and before its result is checked, so the
            // return false below cannot leak it.
            Marshal.FreeCoTaskMem(unamanagedHwID);

            if (!ret)
            {
                lastError = Marshal.GetLastWin32Error();

                return false;
            }

            // DIF_REGISTERDEVICE turns the in-memory element into a registered device node. Until
            // then the element exists only inside the information set.
            ret = SetupApi.SetupDiCallClassInstaller((uint)SetupApi.DiFunction.DIF_REGISTERDEVICE, hDevInfo, devInfo);

            if (!ret)
            {
                lastError = Marshal.GetLastWin32Error();

                return false;
            }

            uint buffSize = 0;

            IntPtr instIDPtr = IntPtr.Zero;

            // This first call passes a null buffer and a length of zero. It only reports the
            // needed size, in ANSI characters including the null, into buffSize. Its false result
            // is expected and is ignored.
            SetupApi.SetupDiGetDeviceInstanceIdA(hDevInfo, devInfo,
                instIDPtr, 0, ref buffSize);

            instIDPtr = Marshal.AllocHGlobal((int)buffSize);

            if (instIDPtr != IntPtr.Zero)
            {
                SetupApi.SetupDiGetDeviceInstanceIdA(hDevInfo, devInfo,
                instIDPtr, buffSize, ref buffSize);

                // deviceInstancePath is set only when the buffer could be allocated. The method
                // still returns true if it could not.
                deviceInstancePath = Marshal.PtrToStringAnsi(instIDPtr);

                Marshal.FreeHGlobal(instIDPtr);

            }
            if (hDevInfo != IntPtr.Zero)
            {
                SetupApi.SetupDiDestroyDeviceInfoList(hDevInfo);
            }
            return true;
        }

        //used to query whether a present device with the given hardware id exists.
        public static bool DeviceExist(string hwID)
        {
            // Walks only present devices and compares each device's hardware ID without regard to
            // case. The loop ends at the first match or when enumeration runs out, and the match
            // flag is also the return value.
            IntPtr info = INVALID_HANDLE_VALUE;
            int lastError = 0;
            uint bufferSize = 0;

            SetupApi.SP_DEVINFO_DATA infoData = new SetupApi.SP_DEVINFO_DATA();
            bool ret = false;
            infoData.cbSize = (uint)Marshal.SizeOf(infoData);

            info = SetupApi.SetupDiGetClassDevs(IntPtr.Zero,
                                                   IntPtr.Zero,
                                                   IntPtr.Zero,
                                                   SetupApi.DiGetClassFlags.DIGCF_PRESENT |
                                                         SetupApi.DiGetClassFlags.DIGCF_ALLCLASSES);

            if (info == INVALID_HANDLE_VALUE)
            {
                lastError = Marshal.GetLastWin32Error();

                return false;
            }

            uint devIndex = 0;
            bool getDevPropEx = false;
            while ((getDevPropEx == false))
            {

                ret = SetupApi.SetupDiEnumDeviceInfo(info, devIndex++, ref infoData);
                if (!ret)
                {
                    break;
                }
                uint DataType = 0;
                // This size query passes no buffer, so the call fails and sets bufferSize to the
                // bytes the hardware ID list needs.
                ret = SetupApi.SetupDiGetDeviceRegistryPropertyW(info, infoData,
                                                      (uint)SetupApi.SetupDiORSetDeviceRegistryPropertyFlags.SPDRP_HARDWAREID,
                                                      out DataType,
                                                      IntPtr.Zero,
                                                      0,
                                                      out bufferSize);

                IntPtr pProperty = Marshal.AllocHGlobal((int)bufferSize);

                if (pProperty != IntPtr.Zero)
                {
                    ret = SetupApi.SetupDiGetDeviceRegistryPropertyW(info, infoData,
                                                        (uint)SetupApi.SetupDiORSetDeviceRegistryPropertyFlags.SPDRP_HARDWAREID,
                                                        out DataType,
                                                        pProperty,
                                                        bufferSize,
                                                        out bufferSize);

                    // PtrToStringAuto stops at the first null character, so only the first entry
                    // of the multi-string hardware ID list is compared. A device whose matching ID
                    // is a later entry is not found.
                    string strProperty = Marshal.PtrToStringAuto(pProperty);
                    // A null hwID throws NullReferenceException here, on the first device whose
                    // property is read.
                    if (strProperty.ToUpper() == hwID.ToUpper())
                    {
                        getDevPropEx = true;
                    }

                    Marshal.FreeHGlobal(pProperty);
                }
            }

            if (info != INVALID_HANDLE_VALUE)
            {
                SetupApi.SetupDiDestroyDeviceInfoList(info);
            }

            return getDevPropEx;
        }

        //Gets the value of the given key in the given section
        public static bool InfGetValue(IntPtr hInf, string Section, string Key, out string value)
        {
            // For a null or invalid INF handle this returns false with an empty value. Otherwise
            // the result is whatever the last SetupGetLineTextW call returned. A zero required
            // size leaves value empty but still returns true.
            value = string.Empty;
            bool ret = false;

            if (hInf != INVALID_HANDLE_VALUE && hInf != IntPtr.Zero)
            {
                IntPtr ptrLine = IntPtr.Zero;
                uint reqSize = 0;

                // This size query passes no buffer. On success reqSize holds the character count,
                // including the terminating null.
                ret = SetupApi.SetupGetLineTextW(IntPtr.Zero, hInf, Section, Key,
                                                 ptrLine,
                                                 0, out reqSize);
                if (ret == true && reqSize != 0)
                {
                    // reqSize counts UTF-16 characters, so the byte allocation is twice that: 12
                    // characters need 24 bytes.
                    ptrLine = Marshal.AllocHGlobal((int)reqSize * 2);
                    if (ptrLine != IntPtr.Zero)
                    {
                        ret = SetupApi.SetupGetLineTextW(IntPtr.Zero, hInf, Section, Key,
                                                     ptrLine,
                                                     reqSize, out reqSize);

                        if (ret)
                        {
                            value = Marshal.PtrToStringAuto(ptrLine);
                        }

                        Marshal.FreeHGlobal(ptrLine);
                    }

                }
            }

            return ret;
        }
        // Finds the first device with matching hw id, reads its installed inf path and calls the class installer to remove the device

        public static int UninstallFirstDeviceWithMatchingHwid(string DeviceHWID,out string infPath)
        {
            // hr stays 0 when no device matches. A 0 result can therefore mean either a successful
            // removal or nothing to remove. infPath stays empty unless the INF-path property was
            // read.
            int hr = 0;
            bool bFound = false;
            IntPtr hDevInfo = INVALID_HANDLE_VALUE;
            // A null or empty ID throws before any SetupAPI call is made.
            if (string.IsNullOrEmpty(DeviceHWID))
            {
                throw new ArgumentException("Invalid device ID.");
            }
            infPath = string.Empty;

            hDevInfo = SetupApi.SetupDiGetClassDevs(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, SetupApi.DiGetClassFlags.DIGCF_ALLCLASSES);

            SetupApi.SP_DEVINFO_DATA devInfo = GetDevInfoData(hDevInfo, DeviceHWID);

            // cbSize 0 is how GetDevInfoData reports that no device matched, so a miss skips both
            // the key walk and the removal.
            if (devInfo.cbSize != 0)
            {
                uint keyCount = 0;
                // This count query passes no buffer, and keyCount receives how many DEVPROPKEY
                // entries the device has.
                SetupApi.SetupDiGetDevicePropertyKeys(hDevInfo, devInfo, IntPtr.Zero, 0, ref keyCount, 0);

                // The keys lie end to end in one block. Five 20-byte keys need 100 bytes.
                IntPtr propKeys = Marshal.AllocHGlobal((int)(keyCount * Marshal.SizeOf(typeof(DevPropDef.DEVPROPKEY))));

                if (propKeys != IntPtr.Zero)
                {
                    bool ret = SetupApi.SetupDiGetDevicePropertyKeys(hDevInfo, devInfo, propKeys, keyCount, ref keyCount, 0);
                    if (ret)
                    {
                        for (uint keyIndex = 0; (keyIndex < keyCount); keyIndex++)
                        {
                            uint currPropSize = 0;
                            uint reqSize = 0;
                            // This is the byte offset of the key at keyIndex. With 20-byte keys,
                            // index 3 starts at 60.
                            int currPropOffset = (int)(keyIndex * Marshal.SizeOf(typeof(DevPropDef.DEVPROPKEY)));

                            DevPropDef.DEVPROPKEY currKey = (DevPropDef.DEVPROPKEY)Marshal.PtrToStructure(propKeys + currPropOffset, typeof(DevPropDef.DEVPROPKEY));

                            // This size query fills reqSize. The ref argument currPropSize
                            // receives the property's type code, not a size.
                            SetupApi.SetupDiGetDevicePropertyW(hDevInfo, devInfo, currKey, ref currPropSize, IntPtr.Zero, 0, ref reqSize, 0);

                            IntPtr PropBlock = Marshal.AllocHGlobal((int)reqSize);

                            if (PropBlock != IntPtr.Zero)
                            {
                                // A key matches only when three things hold: the read succeeds,
                                // its pid equals the INF-path id, and the type written into
                                // currPropSize is a plain string.
                                if (SetupApi.SetupDiGetDevicePropertyW(hDevInfo, devInfo, currKey, ref currPropSize, PropBlock, reqSize, ref reqSize, 0)
                                    &&
                                     currKey.pid == DevPropDef.DEVPKEY_Device_DriverInfPath_PID
                                    &&
                                    currPropSize == (int)DevPropDef.DEVPROPTYPE.DEVPROP_TYPE_STRING)
                                {
                                    // The string is read from the start of the block up to the
                                    // first null character.
                                    infPath = Marshal.PtrToStringUni(PropBlock);
                                    bFound = true;
                                }

                                // The block is freed before the break, so the matching pass does
                                // not leak it.
                                Marshal.FreeHGlobal(PropBlock);
                                if (bFound)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    Marshal.FreeHGlobal(propKeys);

                }

                // The matched device is removed whether or not its INF path was found. The
                // DIF_REMOVE result, 0 or an HRESULT, becomes the return value.
                hr = CallClassInstaller(hDevInfo, devInfo, (uint)SetupApi.DiFunction.DIF_REMOVE, (uint)SetupApi.DI_REMOVEDEVICE_SCOPE.DI_REMOVEDEVICE_GLOBAL);

            }

            if (hDevInfo != INVALID_HANDLE_VALUE)
            {
                SetupApi.SetupDiDestroyDeviceInfoList(hDevInfo);
            }

            return hr;

        }
        /// <summary>
        /// Uses the same key walk as the uninstall method but removes nothing. It returns 0 with
        /// infPath set when a string property with the INF-path pid is found. In every other case,
        /// including when no device matches, it returns E_HANDLE with infPath empty.
        /// </summary>
        public static int GetInstalledInfFile(string DeviceHWID, out string infPath)
        {
            if (string.IsNullOrEmpty(DeviceHWID))
            {
                throw new ArgumentException("Invalid device ID.");
            }
            int hr = E_HANDLE;
            IntPtr hDevInfo = INVALID_HANDLE_VALUE;
            bool getInstalledInf = false;

            infPath = string.Empty;

            hDevInfo = SetupApi.SetupDiGetClassDevs(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, SetupApi.DiGetClassFlags.DIGCF_ALLCLASSES);

            SetupApi.SP_DEVINFO_DATA infoData = new SetupApi.SP_DEVINFO_DATA();
            infoData = GetDevInfoData(hDevInfo, DeviceHWID);

            if (infoData.cbSize != 0)
            {
                uint keyCount = 0;
                IntPtr propKeys = IntPtr.Zero;
                SetupApi.SetupDiGetDevicePropertyKeys(hDevInfo, infoData, propKeys, 0, ref keyCount, 0);

                propKeys = Marshal.AllocHGlobal((int)(keyCount * Marshal.SizeOf(typeof(DevPropDef.DEVPROPKEY))));

                if (propKeys != IntPtr.Zero)
                {
                    bool ret = SetupApi.SetupDiGetDevicePropertyKeys(hDevInfo, infoData, propKeys, keyCount, ref keyCount, 0);
                    if (ret)
                    {
                        for (uint keyIndex = 0; (keyIndex < keyCount); keyIndex++)
                        {
                            int currPropOffset = (int)(keyIndex * Marshal.SizeOf(typeof(DevPropDef.DEVPROPKEY)));

                            DevPropDef.DEVPROPKEY currKey = (DevPropDef.DEVPROPKEY)Marshal.PtrToStructure(propKeys + currPropOffset, typeof(DevPropDef.DEVPROPKEY));
                            uint currPropSize = 0;
                            uint reqSize = 0;
                            SetupApi.SetupDiGetDevicePropertyW(hDevInfo, infoData, currKey, ref currPropSize, IntPtr.Zero, 0, ref reqSize, 0);

                            IntPtr PropBlock = Marshal.AllocHGlobal((int)reqSize);

                            if (PropBlock != IntPtr.Zero)
                            {
                                if (SetupApi.SetupDiGetDevicePropertyW(hDevInfo, infoData, currKey, ref currPropSize, PropBlock, reqSize, ref reqSize, 0)
                                    &&
                                     currKey.pid == DevPropDef.DEVPKEY_Device_DriverInfPath_PID
                                    &&
                                    currPropSize == (int)DevPropDef.DEVPROPTYPE.DEVPROP_TYPE_STRING)
                                {
                                    infPath = Marshal.PtrToStringUni(PropBlock);
                                    hr = 0;
                                    getInstalledInf = true;
                                }

                                Marshal.FreeHGlobal(PropBlock);
                            }
                            if (getInstalledInf)
                            {
                                break;
                            }
                        }
                    }
                    Marshal.FreeHGlobal(propKeys);
                }
            }

            if (hDevInfo != INVALID_HANDLE_VALUE)
            {
                SetupApi.SetupDiDestroyDeviceInfoList(hDevInfo);
            }

            return hr;
        }

        public static bool IsHardwareDeviceDriverInstalled(string DeviceHWID)
        {
            string infPath = string.Empty;
            // A missing device and a device without a readable INF path both give false. A null or
            // empty ID throws from GetInstalledInfFile.
            return GetInstalledInfFile(DeviceHWID, out infPath) == 0;
        }

        /// <summary>
        /// Walks every listed device, present or not, and compares instance IDs without regard to
        /// case. It removes the first match with global scope. It returns 0 when nothing matches,
        /// otherwise the result of CallClassInstaller.
        /// </summary>
        public static int UninstallDeviceByInstancePath(string deviceInstancePath)
        {
            int hr = 0;
            bool bFound = false;
            IntPtr hDevInfo = INVALID_HANDLE_VALUE;
            hDevInfo = SetupApi.SetupDiGetClassDevs(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, SetupApi.DiGetClassFlags.DIGCF_ALLCLASSES);

            SetupApi.SP_DEVINFO_DATA infoData = new SetupApi.SP_DEVINFO_DATA();
            infoData.cbSize = (uint)Marshal.SizeOf(infoData);
            uint devIndex = 0;

            // infoData keeps the matching element only because the loop breaks right after the
            // match. After a full walk it holds the last device enumerated, which is why removal
            // depends on bFound and not on infoData.
            while (SetupApi.SetupDiEnumDeviceInfo(hDevInfo, devIndex++, ref infoData))
            {
                IntPtr ptrProperty = IntPtr.Zero;
                uint bufferSize = 0;

                // This size query passes no buffer and reports the instance ID length, including
                // its null, in bufferSize.
                SetupApi.SetupDiGetDeviceInstanceIdA(hDevInfo, infoData,
                                                     IntPtr.Zero,
                                                     0,
                                                     ref bufferSize);

                ptrProperty = Marshal.AllocHGlobal((int)bufferSize);
                if (ptrProperty != IntPtr.Zero)
                {
                    if (SetupApi.SetupDiGetDeviceInstanceIdA(hDevInfo, infoData,
                                                             ptrProperty,
                                                             bufferSize,
                                                             ref bufferSize))
                    {
                        string strProperty = Marshal.PtrToStringAnsi(ptrProperty).ToUpper();
                        // A null deviceInstancePath throws here on the first device whose ID could
                        // be read.
                        if (deviceInstancePath.ToUpper() == strProperty)
                        {
                            bFound = true;
                        }
                    }
                    Marshal.FreeHGlobal(ptrProperty);
                }
                if (bFound)
                { break; }
            }

            if (bFound)
            {
                hr = CallClassInstaller(hDevInfo, infoData, (uint)SetupApi.DiFunction.DIF_REMOVE, (uint)SetupApi.DI_REMOVEDEVICE_SCOPE.DI_REMOVEDEVICE_GLOBAL);
            }

            if (hDevInfo != INVALID_HANDLE_VALUE)
            {
                SetupApi.SetupDiDestroyDeviceInfoList(hDevInfo);
            }

            return hr;
        }


        // uninstall driver package from driver store, infFileNameNoPath means FileName with extension no complete path
        public static int UninstallDriver(string infFileNameNoPath)
        {
            // SUOI_FORCEDELETE deletes the package from the driver store even if a device still
            // uses it. The boolean result is not returned; the method returns the thread's last
            // Win32 error, read after the call.
            bool ret = SetupApi.SetupUninstallOEMInfW(infFileNameNoPath, SetupApi.SUOI_FORCEDELETE, IntPtr.Zero);
            return Marshal.GetLastWin32Error();
        }

        #endregion

        /// <summary>
        /// Packs an SP_REMOVEDEVICE_PARAMS block holding a header that names the function, the
        /// scope and hardware profile 0. It attaches the block to the element with
        /// SetupDiSetClassInstallParamsW and then runs the class installer for that function. It
        /// returns 0 on success, or the HRESULT of the last Win32 error from whichever step failed.
        /// The unmanaged block is freed in both cases.
        /// </summary>
        private static int
        CallClassInstaller(IntPtr DeviceInfoSet, SetupApi.SP_DEVINFO_DATA pspDevInfoData, uint function, uint scope)
        {
            bool ret = false;
            int hr = E_HANDLE;

            SetupApi.SP_REMOVEDEVICE_PARAMS RemoveDevParam = new SetupApi.SP_REMOVEDEVICE_PARAMS
            {
                ClassInstallHeader = new SetupApi.SP_CLASSINSTALL_HEADER
                {
                    cbSize = (uint)Marshal.SizeOf(typeof(SetupApi.SP_CLASSINSTALL_HEADER)),
                    InstallFunction = function
                },
                Scope = scope,
                HwProfile = 0
            };

            int size = Marshal.SizeOf(typeof(SetupApi.SP_REMOVEDEVICE_PARAMS));
            IntPtr ptrParameters = Marshal.AllocHGlobal(size);

            // fDeleteOld is false because newly allocated memory holds no earlier structure that
            // would need releasing.
            Marshal.StructureToPtr(RemoveDevParam, ptrParameters, false);

            // The size passed covers the whole parameter structure, header included, not just the
            // header.
            ret = SetupApi.SetupDiSetClassInstallParamsW(DeviceInfoSet, pspDevInfoData, ptrParameters, (uint)Marshal.SizeOf(RemoveDevParam));
            if (!ret)
            {
                hr = Marshal.GetHRForLastWin32Error();
            }
            else
            {
                ret = SetupApi.SetupDiCallClassInstaller(function, DeviceInfoSet, pspDevInfoData);
                if (!ret)
                {
                    hr = Marshal.GetHRForLastWin32Error();
                }
                else
                {
                    hr = 0; //S_OK 
                }
            }

            if (ptrParameters != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ptrParameters);
            }
            return hr;
        }




        /// <param name="DeviceInfoSet">Handle to a device information set that contains a device information element 
        /// that represents the device you want to get information about</param> 
        /// <param name="DeviceHWID">hardware id of the device you want to find</param>
        /// <returns>device information of the matching device; cbSize is 0 if no device matches</returns>
        private static SetupApi.SP_DEVINFO_DATA GetDevInfoData(IntPtr DeviceInfoSet, string DeviceHWID)
        {
            // Matches on the first string of the hardware ID list, read with the ANSI property
            // call and compared without regard to case. The loop breaks on a match, so devInfoData
            // still describes that element.
            bool bFound = false;
            SetupApi.SP_DEVINFO_DATA devInfoData = new SetupApi.SP_DEVINFO_DATA();
            devInfoData.cbSize = (uint)Marshal.SizeOf(devInfoData);

            uint devIndex = 0; //index of the device you are interested 

            while (SetupApi.SetupDiEnumDeviceInfo(DeviceInfoSet, devIndex++, ref devInfoData))
            {
                //SetupDiGetDeviceRegistryProperty() can retrieve the HARDWAREID property from the information set.
                IntPtr ptrBuffer = IntPtr.Zero;

                uint bufferSize = 0, regType = 0;

                //get hwid size and allocate a buffer
                SetupApi.SetupDiGetDeviceRegistryPropertyA(DeviceInfoSet, devInfoData,
                                                      (uint)SetupApi.SetupDiORSetDeviceRegistryPropertyFlags.SPDRP_HARDWAREID,
                                                      ref regType, ptrBuffer, 0, ref bufferSize);

                // The buffer size comes from the failed query above. The buffer is freed at the
                // end of every pass, whether the device matched or not.
                ptrBuffer = Marshal.AllocHGlobal((int)bufferSize);

                if (ptrBuffer != IntPtr.Zero)
                {
                    if (SetupApi.SetupDiGetDeviceRegistryPropertyA(DeviceInfoSet, devInfoData,
                                                      (uint)SetupApi.SetupDiORSetDeviceRegistryPropertyFlags.SPDRP_HARDWAREID,
                                                      ref regType, ptrBuffer, bufferSize, ref bufferSize))
                    {
                        string HWID = Marshal.PtrToStringAnsi(ptrBuffer);
                        if (HWID.ToUpper() == DeviceHWID.ToUpper())
                        {
                            bFound = true;
                        }
                    }

                    Marshal.FreeHGlobal(ptrBuffer);
                }

                if (bFound)
                { break; }

            } //while enum

            if (bFound == false)
            {
                // Callers test for this zero. Without it, after a full walk the structure would
                // keep a valid size and describe the last device enumerated.
                devInfoData.cbSize = 0;
            }

            return devInfoData;

        }// GetDevInfoData
    }
}
