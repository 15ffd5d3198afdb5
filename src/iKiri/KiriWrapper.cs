/*
 * Wraps the native KIRIAPI.dll hardware API: it declares enums and sequential structs that mirror
 * the native types, imports the exported functions, and gives KiriWrapper one public method per
 * operation. Every public method opens a fresh native handle with the fixed KIRI platform value,
 * makes one or a few calls, and closes the handle before returning, so no handle is held between
 * calls. Results come back as int codes from the constant table rather than as exceptions, and
 * failures are logged through Logger. getBoardId caches the board ID in the instance and
 * setFanSpeed reads that cache, so getBoardId must succeed first for a fan speed change to reach
 * the hardware.
 */
using System;
using System.Runtime.InteropServices;
using DalroLiaLogLibrary;

namespace KiriWrapperLibrary
{
    /// <summary>
    /// Zero-based fan PWM channels used when setting speed; unlike KIRI_FAN_SPD_LOCATION there is
    /// no all-fans value, so setFanSpeed makes one call per channel.
    /// </summary>
    public enum KIRI_FAN_PWM_LOCATION
    {
        FAN_PWM_SYSTEM_1 = 0,
        FAN_PWM_SYSTEM_2 = 1,
        FAN_PWM_SYSTEM_3 = 2
    };
    //
    //Structs
    //
    [StructLayout(LayoutKind.Sequential)]
    public struct KIRI_FAN_SPD_INFORMATION
    {
        /// <summary>
        /// Sequential layout with a 4-byte enum and a 4-byte UInt32 makes each entry 8 bytes, so
        /// the three-entry buffer in getFanInformation is 24 bytes; field order and types must stay
        /// in step with the native struct.
        /// </summary>
        public KIRI_FAN_SPD_LOCATION location;
        public UInt32 speed;
    };

    /// <summary>
    /// One-based fan readings with 0 meaning every fan; getFanInformation always requests
    /// FAN_SPD_ALL.
    /// </summary>
    public enum KIRI_FAN_SPD_LOCATION
    {
        FAN_SPD_ALL = 0,
        FAN_SPD_SYSTEM1 = 1,
        FAN_SPD_SYSTEM2 = 2,
        FAN_SPD_SYSTEM3 = 3
    };

    /// <summary>
    /// Passed unchanged to kiri_setFanSpeed for each channel that setFanSpeed drives.
    /// </summary>
    public enum KIRI_FAN_SPEED
    {
        FS_FULL = 0,
        FS_HIGH = 1,
        FS_MIDDLE = 2,
        FS_SLOW = 3,
        FS_LOWEST = 4
    };
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct KIRI_HDD_INFORMATION
    {
        /// <summary>
        /// With CharSet.Unicode the name is an inline field of 64 UTF-16 characters, 128 bytes, and
        /// the five 4-byte fields after it bring each entry to 148 bytes, so getHddInformation
        /// allocates 148 × 12 = 1776 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string hd_ModelName;
        public KIRI_HDD_LOCATION hd_SlotNumber;
        public KIRI_HDD_PLUG_STTS hd_PresenceStatus;
        public KIRI_HDD_POWER hd_PowerStatus;
        public KIRI_HDD_ERR_STTS hd_ErrStatus;
        public UInt32 hd_Capacity;
    };

    /// <summary>
    /// HDD_ALL (0) requests every slot in one call; HDD1 through HDD12 are the twelve slots counted
    /// by HDD_ARRAY_COUNT, and setHddPower and setHddErrLed pass the value through unchanged.
    /// </summary>
    public enum KIRI_HDD_LOCATION
    {
        HDD_ALL = 0,
        HDD1 = 1,
        HDD2 = 2,
        HDD3 = 3,
        HDD4 = 4,
        HDD5 = 5,
        HDD6 = 6,
        HDD7 = 7,
        HDD8 = 8,
        HDD9 = 9,
        HDD10 = 10,
        HDD11 = 11,
        HDD12 = 12
    };

    public enum KIRI_HDD_PLUG_STTS
    {
        HDD_ABSENCE = 0,
        HDD_PRESENCE = 1
    };

    public enum KIRI_HDD_POWER
    {
        HDD_POWER_OFF = 0,
        HDD_POWER_ON = 1
    };

    public enum KIRI_HDD_ERR_LED
    {
        HDD_ERR_LED_OFF = 0,
        HDD_ERR_LED_ON = 1
    };


    public enum KIRI_HDD_ERR_STTS
    {
        HDD_STTS_UNKNOW = 0,
        HDD_STTS_NORMAL = 1,
        HDD_STTS_FAIL = 2
    };

    /// <summary>
    /// Passed to kiri_open and written back by kiri_getBoardID; these numbers are what getBoardId
    /// caches and what setFanSpeed compares against, so renumbering them affects both.
    /// </summary>
    public enum KIRI_HW_PLATFORM
    {
        KIRI_UNKNOW = 0, //Unknow model
        KIRI_1U4BAY = 1,  //1U 4bay
        KIRI_2U12BAY = 2,  //2U 12bay
        KIRI = 3  //1U 2bay
    };

    /// <summary>
    /// Written by kiri_getPSUStatus into the caller's variable through getPsuStatus.
    /// </summary>
    public enum KIRI_PSU_STATUS
    {
        PSU_UNKNOW = 0,
        PSU_FINE = 1,
        PSU_BROKEN = 2
    };

    public enum KIRI_SYS_POWER_LED
    {
        SYS_POWER_LED_OFF = 0,
        SYS_POWER_LED_BLINK = 1,
        SYS_POWER_LED_ON = 2
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct KIRI_TEMP_INFORMATION
    {
        /// <summary>
        /// Two 4-byte fields give an 8-byte entry, so the five-entry buffer in
        /// getTemperatureInformation is 40 bytes.
        /// </summary>
        public KIRI_TEMP_LOCATION location;
        public int temp;
    };

    /// <summary>
    /// TEMP_ALL requests every sensor; the five remaining values match TEMP_ARRAY_COUNT.
    /// </summary>
    public enum KIRI_TEMP_LOCATION
    {
        TEMP_ALL = 0,
        TEMP_CPU = 1,
        TEMP_SYSTEM1 = 2,
        TEMP_SYSTEM2 = 3,
        TEMP_HDD1 = 4,
        TEMP_HDD2 = 5
    };

    public class KiriWrapper
    {
        #region DllImport
        //Function prototypes
        [DllImport("KIRIAPI.dll", EntryPoint = "kiri_open")]
        private static extern int kiri_open(KIRI_HW_PLATFORM hw_platform, ref IntPtr phandle);
        [DllImport("KIRIAPI.dll", EntryPoint = "kiri_close")]
        private static extern int kiri_close(IntPtr phandle);

        /// <summary>
        /// The get functions take a caller-allocated unmanaged buffer and its size in bytes rather
        /// than a managed array, so each wrapper allocates with AllocCoTaskMem and unpacks the
        /// entries itself.
        /// </summary>
        [DllImport("KIRIAPI.dll", EntryPoint = "kiri_getFanInformation")]
        private static extern int kiri_getFanInformation(IntPtr handle, KIRI_FAN_SPD_LOCATION fan_loc, IntPtr fiBuf, int fanbuff_size);
        [DllImport("KIRIAPI.dll", EntryPoint = "kiri_setFanSpeed")]
        private static extern int kiri_setFanSpeed(IntPtr handle, KIRI_FAN_PWM_LOCATION fan_loc, KIRI_FAN_SPEED fan_speed);

        [DllImport("KIRIAPI.dll", EntryPoint = "kiri_getHDDInformation")]
        private static extern int kiri_getHDDInformation(IntPtr handle, KIRI_HDD_LOCATION slot_no, IntPtr hiBuf, int HDDbuff_size);
        [DllImport("KIRIAPI.dll", EntryPoint = "kiri_setHDDPower")]
        private static extern int kiri_setHDDPower(IntPtr handle, KIRI_HDD_LOCATION slot_no, KIRI_HDD_POWER hdd_power);
        [DllImport("KIRIAPI.dll", EntryPoint = "kiri_setHDDErrLED")]
        private static extern int kiri_setHDDErrLED(IntPtr handle, KIRI_HDD_LOCATION slot_no, KIRI_HDD_ERR_LED hdd_err_led);

        /// <summary>
        /// Takes a raw uint instead of an enum; the SYSAlarmLED_ constants below are the values
        /// defined for it.
        /// </summary>
        [DllImport("KIRIAPI.dll", EntryPoint = "kiri_setSYSAlarmLED")]
        private static extern int kiri_setSYSAlarmLED(IntPtr handle, uint sys_alarm_led);
        [DllImport("KIRIAPI.dll", EntryPoint = "kiri_setPowerLED")]
        private static extern int kiri_setPowerLED(IntPtr handle, KIRI_SYS_POWER_LED sys_power_led);

        /// <summary>
        /// The status arrives through the ref argument while the return value carries the error
        /// code, as with every import here.
        /// </summary>
        [DllImport("KIRIAPI.dll", EntryPoint = "kiri_getPSUStatus")]
        private static extern int kiri_getPSUStatus(IntPtr handle, ref KIRI_PSU_STATUS pPSU_status);

        [DllImport("KIRIAPI.dll", EntryPoint = "kiri_getTemperatureInformation")]
        private static extern int kiri_getTemperatureInformation(IntPtr handle, KIRI_TEMP_LOCATION temp_loc, IntPtr tiBuf, int tempbuff_size);

        [DllImport("KIRIAPI.dll", EntryPoint = "kiri_getBoardID")]
        private static extern int kiri_getBoardID(IntPtr handle, ref KIRI_HW_PLATFORM pPlatform_id);
        #endregion

        #region Constant Declaration
        //error code -->
        public const int OP_SUCCESS = 1; 
        /// <summary>
        /// Every native call returns one of these codes; OP_SUCCESS is 1 and OP_FAILURE is 0, so a
        /// zero return means failure.
        /// </summary>
        public const int OP_FAILURE = 0;
        public const int INVALID_HW_PLATFORM = 11; 
        public const int INVALID_HANDLE = 12;
        public const int BUFFER_UNDERFLOW = 13;
        public const int INVALID_LOCATION = 14;
        public const int INVALID_SPEED = 15; 
        public const int INVALID_HDD_POWER_VALUE = 16;
        public const int INVALID_SYS_ALARM_LED_VALUE = 17;
        public const int INVALID_SYS_POWER_LED_VALUE = 18;
        public const int INVALID_HDD_ERR_LED_VALUE = 19;
        public const int INVALID_FREQUENCY = 20; 
        public const int INVALID_BUZZER_PATTERN = 21; 
        public const int INVALID_BUZZER_OPERATION = 22; 
        public const int INVALID_ACPOWER_VALUE = 23;
        public const int INVALID_WOL_VALUE = 24;
        public const int NO_BASE_ADDRESS_FOR_IT8721 = 25;
        public const int NO_BASE_ADDRESS_FOR_PCH_GPIO = 26;
        public const int NO_BASE_ADDRESS_FOR_G751 = 27;
        public const int NO_BASE_ADDRESS_FOR_PCA9505 = 28;
        /// <summary>
        /// The wrappers treat INITIATE_LSI_STORELIB_FAILED from kiri_open as a usable handle that
        /// is used and then closed.
        /// </summary>
        public const int INITIATE_LSI_STORELIB_FAILED = 29;
        /// <summary>
        /// getHddInformation accepts INVALID_LSI_MEGARAID_CONTROLLER as a usable result and reports
        /// it as OP_SUCCESS.
        /// </summary>
        public const int INVALID_LSI_MEGARAID_CONTROLLER = 30;
        public const int LSI_ERR_ACCESS_DENIED = 31; 
        public const int LSI_STP_PASSTHRU_COMMAND_FAILED = 32;
        public const int UN_INITIATE_LSI_STORELIB_FAILED = 33;

        /// <summary>
        /// Entry counts for the bulk reads; each buffer is the count times the marshalled struct
        /// size, and each count equals the number of non-ALL locations in the matching enum.
        /// </summary>
        public const int TEMP_ARRAY_COUNT = 5;
        public const int FAN_ARRAY_COUNT = 3;
        public const int HDD_ARRAY_COUNT = 12;

        /// <summary>
        /// Values for setSYSAlarmLED, which forwards them unchanged; nothing checks that a caller
        /// passes one of these three.
        /// </summary>
        public const uint SYSAlarmLED_STATIC_ON = 0x00000000;
        public const uint SYSAlarmLED_STATIC_OFF = 0x00000100;
        public const uint SYSAlarmLED_HW_BLINKING = 0x00000200;
        #endregion //constant

        /// <summary>
        /// Cached board ID, -1 until getBoardId succeeds once; setFanSpeed reads it but never fills
        /// it.
        /// </summary>
        int m_board_id;
        /// <summary>
        /// Platform passed to every kiri_open; set only in the constructor, so it stays KIRI even
        /// when the board ID read back names another model.
        /// </summary>
        KIRI_HW_PLATFORM hw_platform;

        public KiriWrapper()
        {
            hw_platform = KIRI_HW_PLATFORM.KIRI;
            m_board_id = -1;
        }

        /// <summary>
        /// Returns the cached ID when known; otherwise opens a handle, reads the ID, caches it and
        /// closes the handle.
        /// </summary>
        public int getBoardId(ref int _id)
        {
            // Set first so that a failed open leaves the caller holding -1.
            _id = -1;
            int r = 0;
            if (m_board_id != -1)
            {
                _id = m_board_id;
                return OP_SUCCESS;
            }

           
            IntPtr pHandle = new IntPtr();
            r = kiri_open(hw_platform, ref pHandle);
            // Both OP_SUCCESS and INITIATE_LSI_STORELIB_FAILED count as an open handle; any other
            // code is treated as a failed open and the handle is neither used nor closed.
            switch (r)
            {
                case OP_SUCCESS:
                case INITIATE_LSI_STORELIB_FAILED:
                    KIRI_HW_PLATFORM kiri_id = KIRI_HW_PLATFORM.KIRI_UNKNOW;
                    // Its return value isn't checked: if the platform isn't written, kiri_id stays
                    // KIRI_UNKNOW, 0 is cached, and later calls return 0 without asking the
                    // hardware again.
                    kiri_getBoardID(pHandle, ref kiri_id);
                    m_board_id = (int)kiri_id;
                    _id = m_board_id;
                    kiri_close(pHandle);
                    // Reports OP_SUCCESS even when the open returned INITIATE_LSI_STORELIB_FAILED.
                    r = OP_SUCCESS;
                    break;
                default:
                    // r keeps the code from kiri_open and m_board_id stays -1, so the next call
                    // tries again.
                    Logger.Error("getBoardId kiri_open failed(" + r.ToString() + ")");
                    break;
            }
            return r;
        }


        /// <summary>
        /// Reads every temperature sensor in one native call into an unmanaged buffer and copies
        /// the entries into a new array assigned to _tiBuf; when the open or the read fails, _tiBuf
        /// keeps whatever the caller passed.
        /// </summary>
        public int getTemperatureInformation(ref KIRI_TEMP_INFORMATION[] _tiBuf)
        {
            int r = 0;
            IntPtr pHandle = new IntPtr();
            r = kiri_open(hw_platform, ref pHandle);
            switch (r)
            {
                case OP_SUCCESS:
                case INITIATE_LSI_STORELIB_FAILED:
                    int size = Marshal.SizeOf(typeof(KIRI_TEMP_INFORMATION));
                    // With the 8-byte struct this is 8 × 5 = 40 bytes, and the same figure is
                    // passed to the native call as the buffer size.
                    int buffSize = size * TEMP_ARRAY_COUNT;
                    // Allocated before the try so that finally can free it on every path after a
                    // successful open.
                    IntPtr pbuffer = Marshal.AllocCoTaskMem(size * TEMP_ARRAY_COUNT);
                    try
                    {
                        KIRI_TEMP_LOCATION loc = KIRI_TEMP_LOCATION.TEMP_ALL;
                        r = kiri_getTemperatureInformation(pHandle, loc, pbuffer, buffSize);
                        if (r == OP_SUCCESS)
                        {
                            // A new array replaces the caller's, so after success its length is
                            // always TEMP_ARRAY_COUNT.
                            _tiBuf = new KIRI_TEMP_INFORMATION[TEMP_ARRAY_COUNT];
                            IntPtr pcurrent = pbuffer;
                            for (int idx = 0; idx < TEMP_ARRAY_COUNT; idx++)
                            {
                                _tiBuf[idx] = (KIRI_TEMP_INFORMATION)(Marshal.PtrToStructure(pcurrent, typeof(KIRI_TEMP_INFORMATION)));
                                // Steps by the marshalled size, so entry idx is read from byte
                                // offset idx × 8.
                                pcurrent = pcurrent + size;
                            }
                            r = OP_SUCCESS;
                        }
                        else
                        {
                            Logger.Error("getTemperatureInformation kiri_getTemperatureInformation failed(" + r.ToString() + ")");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged and swallowed; r then holds the last code assigned
                        // before the throw.
                        Logger.ExceptionError(ex);
                    }
                    finally
                    {
                        // The buffer is freed before the handle is closed; neither step runs when
                        // kiri_open fails, because that branch never allocates.
                        Marshal.FreeCoTaskMem(pbuffer);
                        kiri_close(pHandle);
                    }
                    break;
                default:
                    Logger.Error("getTemperatureInformation kiri_open failed(" + r.ToString() + ")");
                    break;
            }
            return r;
        }

        /// <summary>
        /// Same open, allocate, read-all, copy, free and close sequence as
        /// getTemperatureInformation, with three 8-byte entries and a 24-byte buffer.
        /// </summary>
        public int getFanInformation(ref KIRI_FAN_SPD_INFORMATION[] _fiBuf)
        {
            int r = 0;
            IntPtr pHandle = new IntPtr();
            r = kiri_open(hw_platform, ref pHandle);
            switch (r)
            {
                case OP_SUCCESS:
                case INITIATE_LSI_STORELIB_FAILED:
                    int size = Marshal.SizeOf(typeof(KIRI_FAN_SPD_INFORMATION));
                    int buffSize = size * FAN_ARRAY_COUNT;
                    IntPtr pbuffer = Marshal.AllocCoTaskMem(size * FAN_ARRAY_COUNT);
                    try
                    {
                        KIRI_FAN_SPD_LOCATION loc = KIRI_FAN_SPD_LOCATION.FAN_SPD_ALL;
                        r = kiri_getFanInformation(pHandle, loc, pbuffer, buffSize);
                        if (r == OP_SUCCESS)
                        {
                            _fiBuf = new KIRI_FAN_SPD_INFORMATION[FAN_ARRAY_COUNT];
                            IntPtr pcurrent = pbuffer;
                            for (int idx = 0; idx < FAN_ARRAY_COUNT; idx++)
                            {
                                _fiBuf[idx] = (KIRI_FAN_SPD_INFORMATION)(Marshal.PtrToStructure(pcurrent, typeof(KIRI_FAN_SPD_INFORMATION)));
                                pcurrent = pcurrent + size;
                            }
                            r = OP_SUCCESS;
                        }
                        else
                        {
                            Logger.Error("getFanInformation kiri_getFanInformation failed(" + r.ToString() + ")");
                        }
                    }
                    catch(Exception ex)
                    {
                        Logger.ExceptionError(ex);
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(pbuffer);
                        kiri_close(pHandle);
                    }
                    break;
                default:
                    Logger.Error("getFanInformation kiri_open failed(" + r.ToString() + ")");
                    break;
            }
            return r;
        }


        /// <summary>
        /// Applies one speed to all three PWM channels and returns OP_SUCCESS only if all three
        /// calls succeed, otherwise the code of the first channel that failed.
        /// </summary>
        public int setFanSpeed(KIRI_FAN_SPEED _fan_speed)
        {
            int r = 0;
            IntPtr pHandle = new IntPtr();
            r = kiri_open(hw_platform, ref pHandle);
            switch (r)
            {
                case OP_SUCCESS:
                case INITIATE_LSI_STORELIB_FAILED:
                    // Uses the ID cached by getBoardId without reading the board here; on a fresh
                    // instance it is -1.
                    int board_id = m_board_id;
                    try
                    {
                        int r1 = 0;
                        int r2 = 0;
                        int r3 = 0;
                        // Only KIRI_1U4BAY (1) and KIRI_2U12BAY (2) set any fan; for -1,
                        // KIRI_UNKNOW or KIRI (3) no case matches, r1 stays 0, and the method logs
                        // and returns 0 (OP_FAILURE).
                        switch (board_id)
                        {
                            case (int)KIRI_HW_PLATFORM.KIRI_1U4BAY:
                                r1 = kiri_setFanSpeed(pHandle, KIRI_FAN_PWM_LOCATION.FAN_PWM_SYSTEM_1, _fan_speed);
                                r2 = kiri_setFanSpeed(pHandle, KIRI_FAN_PWM_LOCATION.FAN_PWM_SYSTEM_2, _fan_speed);
                                r3 = kiri_setFanSpeed(pHandle, KIRI_FAN_PWM_LOCATION.FAN_PWM_SYSTEM_3, _fan_speed);
                                break;

                            case (int)KIRI_HW_PLATFORM.KIRI_2U12BAY:
                                r1 = kiri_setFanSpeed(pHandle, KIRI_FAN_PWM_LOCATION.FAN_PWM_SYSTEM_1, _fan_speed);
                                r2 = kiri_setFanSpeed(pHandle, KIRI_FAN_PWM_LOCATION.FAN_PWM_SYSTEM_2, _fan_speed);
                                r3 = kiri_setFanSpeed(pHandle, KIRI_FAN_PWM_LOCATION.FAN_PWM_SYSTEM_3, _fan_speed);
                                break;

                        }
                        if (r1 ==  OP_SUCCESS && r2 ==  OP_SUCCESS && r3 == OP_SUCCESS)
                        {
                            r = OP_SUCCESS;
                        }
                        else
                        {
                            // Picks the first failure in channel order: r1 = 1, r2 = 15, r3 = 0
                            // returns 15 (INVALID_SPEED).
                            if (r1 != OP_SUCCESS)
                            {
                                r = r1;
                            }
                            else if (r2 != OP_SUCCESS)
                            {
                                r = r2;
                            }
                            else if (r3 != OP_SUCCESS)
                            {
                                r = r3;
                            }
                            Logger.Error("setFanSpeed kiri_setFanSpeed failed(" + r.ToString() + ")");
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.ExceptionError(ex);
                    }
                    finally
                    {
                        // No buffer is allocated here, so finally only closes the handle.
                        kiri_close(pHandle);
                    }
                    break;
                default:
                    Logger.Error("setFanSpeed kiri_open failed(" + r.ToString() + ")");
                    break;
            }
            return r;
        }

        /// <summary>
        /// Bulk read of all twelve slots into the 1776-byte buffer, copied into a new array
        /// assigned to _hiBuf; the caller's array is left untouched when the open or the read
        /// fails.
        /// </summary>
        public int getHddInformation(ref KIRI_HDD_INFORMATION[] _hiBuf)
        {
            int r = 0;
            IntPtr pHandle = new IntPtr();
            r = kiri_open(hw_platform, ref pHandle);
            switch (r)
            {
                case OP_SUCCESS:
                case INITIATE_LSI_STORELIB_FAILED:
                    int size = Marshal.SizeOf(typeof(KIRI_HDD_INFORMATION));
                    int buffSize = size * HDD_ARRAY_COUNT;
                    IntPtr pbuffer = Marshal.AllocCoTaskMem(size * HDD_ARRAY_COUNT);
                    try
                    {
                        KIRI_HDD_LOCATION loc = KIRI_HDD_LOCATION.HDD_ALL;
                        r = kiri_getHDDInformation(pHandle, loc, pbuffer, buffSize);
                        // With INVALID_LSI_MEGARAID_CONTROLLER the buffer is still unpacked and r
                        // becomes OP_SUCCESS, so callers see OP_SUCCESS in both cases.
                        if (r == OP_SUCCESS || r == INVALID_LSI_MEGARAID_CONTROLLER)
                        {
                            _hiBuf = new KIRI_HDD_INFORMATION[HDD_ARRAY_COUNT];
                            IntPtr pcurrent = pbuffer;
                            for (int idx = 0; idx < HDD_ARRAY_COUNT; idx++)
                            {
                                // PtrToStructure builds a managed string from each fixed
                                // 64-character name field as it copies the entry.
                                _hiBuf[idx] = (KIRI_HDD_INFORMATION)(Marshal.PtrToStructure(pcurrent, typeof(KIRI_HDD_INFORMATION)));
                                pcurrent = pcurrent + size;
                            }
                            r = OP_SUCCESS;
                        }
                        else
                        {
                            Logger.Error("getHddInformation kiri_getHDDInformation failed(" + r.ToString() + ")");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.ExceptionError(ex);
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(pbuffer);
                        kiri_close(pHandle);
                    }
                    break;
                default:
                    Logger.Error("getHddInformation kiri_open failed(" + r.ToString() + ")");
                    break;
            }
            return r;
        }
        /// <summary>
        /// Forwards one slot and power state to the native call and returns its code; the
        /// OP_SUCCESS branch leaves r as it was.
        /// </summary>
        public int setHddPower(KIRI_HDD_LOCATION _loc, KIRI_HDD_POWER _state)
        {
            int r = 0;
            IntPtr pHandle = new IntPtr();
            r = kiri_open(hw_platform, ref pHandle);
            switch (r)
            {
                case OP_SUCCESS:
                case INITIATE_LSI_STORELIB_FAILED:
                    try
                    {
                        r = kiri_setHDDPower(pHandle, _loc, _state);
                        if (r == OP_SUCCESS)
                        {
                            
                            r = OP_SUCCESS;
                        }
                        else
                        {
                            Logger.Error("setHddPower kiri_setHDDPower failed(" + r.ToString() + ")");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.ExceptionError(ex);
                    }
                    finally
                    {
                        kiri_close(pHandle);
                    }
                    break;
                default:
                    Logger.Error("setHddPower kiri_open failed(" + r.ToString() + ")");
                    break;
            }
            return r;
        }
        /// <summary>
        /// Same single-call pattern as setHddPower, applied to the slot's error LED.
        /// </summary>
        public int setHddErrLed(KIRI_HDD_LOCATION _loc, KIRI_HDD_ERR_LED _state)
        {
            int r = 0;
            IntPtr pHandle = new IntPtr();
            r = kiri_open(hw_platform, ref pHandle);
            switch (r)
            {
                case OP_SUCCESS:
                case INITIATE_LSI_STORELIB_FAILED:
                    try
                    {
                        r = kiri_setHDDErrLED(pHandle, _loc, _state);
                        if (r == OP_SUCCESS)
                        {
                            r = OP_SUCCESS;
                        }
                        else
                        {
                            Logger.Error("setHddErrLed kiri_setHDDErrLED failed(" + r.ToString() + ")");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.ExceptionError(ex);
                    }
                    finally
                    {
                        kiri_close(pHandle);
                    }
                    break;
                default:
                    Logger.Error("setHddErrLed kiri_open failed(" + r.ToString() + ")");
                    break;
            }
            return r;
        }

        /// <summary>
        /// _status is passed by ref straight to the native call, so the caller's variable is
        /// written there; when the open fails it keeps its previous value.
        /// </summary>
        public int getPsuStatus(ref KIRI_PSU_STATUS _status)
        {
            int r = 0;
            IntPtr pHandle = new IntPtr();
            r = kiri_open(hw_platform, ref pHandle);
            switch (r)
            {
                case OP_SUCCESS:
                case INITIATE_LSI_STORELIB_FAILED:
                    try
                    {
                        r = kiri_getPSUStatus(pHandle, ref _status);
                        if (r == OP_SUCCESS)
                        {
                            r = OP_SUCCESS;
                        }
                        else
                        {
                            Logger.Error("getPsuStatus kiri_getPSUStatus failed(" + r.ToString() + ")");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.ExceptionError(ex);
                    }
                    finally
                    {
                        kiri_close(pHandle);
                    }
                    break;
                default:
                    Logger.Error("getPsuStatus kiri_open failed(" + r.ToString() + ")");
                    break;
            }
            return r;
        }



        /// <summary>
        /// _state is forwarded without checking; the SYSAlarmLED_ constants are the values defined
        /// for it.
        /// </summary>
        public int setSYSAlarmLED(uint _state)
        {
            int r = 0;
            IntPtr pHandle = new IntPtr();
            r = kiri_open(hw_platform, ref pHandle);
            switch (r)
            {
                case OP_SUCCESS:
                case INITIATE_LSI_STORELIB_FAILED:
                    try
                    {
                        r = kiri_setSYSAlarmLED(pHandle, _state);
                        if (r == OP_SUCCESS)
                        {
                            r = OP_SUCCESS;
                        }
                        else
                        {
                            Logger.Error("setSYSAlarmLED kiri_setSYSAlarmLED failed(" + r.ToString() + ")");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.ExceptionError(ex);
                    }
                    finally
                    {
                        kiri_close(pHandle);
                    }
                    break;
                default:
                    Logger.Error("setSYSAlarmLED kiri_open failed(" + r.ToString() + ")");
                    break;
            }
            return r;
        }


        /// <summary>
        /// Like the other setters this opens and closes a handle on each call, so every LED change
        /// costs a full open and close.
        /// </summary>
        public int setPowerLED(KIRI_SYS_POWER_LED _state)
        {
            int r = 0;
            IntPtr pHandle = new IntPtr();
            r = kiri_open(hw_platform, ref pHandle);
            switch (r)
            {
                case OP_SUCCESS:
                case INITIATE_LSI_STORELIB_FAILED:
                    try
                    {
                        r = kiri_setPowerLED(pHandle, _state);
                        if (r == OP_SUCCESS)
                        {
                            r = OP_SUCCESS;
                        }
                        else
                        {
                            Logger.Error("setPowerLED  kiri_setPowerLED failed(" + r.ToString() + ")");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.ExceptionError(ex);
                    }
                    finally
                    {
                        kiri_close(pHandle);
                    }
                    break;
                default:
                    Logger.Error("setPowerLED kiri_open failed(" + r.ToString() + ")");
                    break;
            }
            return r;
        }
    }
}
