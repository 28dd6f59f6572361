/*
 * Gives names to fixed integers so callers pass enum members instead of raw numbers. The groups
 * are counter selectors, drawer numbers, result codes, an open type and pulse steps. Each member
 * is an int, so a cast in either direction keeps the number unchanged.
 */
namespace NorreTec
{
    /// <summary>
    /// The values are written in hex and are not consecutive, so a loop from the lowest to the
    /// highest value would pass through unnamed numbers. Use Enum.GetValues to visit only the four
    /// members.
    /// </summary>
    public enum CounterIndex
    {
        ROLL_FEED_LINES = 0x14, 
        ROLL_HEAD_CHARGE = 0x15,
        PAPER_CUT = 0x32,
        OPERATION_TIME = 0x46
    }

    /// <summary>
    /// Numbering starts at 1, so default(Drawer), which is 0, matches no member.
    /// </summary>
    public enum Drawer
    {
        ALVIRIO_RP_DRAWER_1 = 1, 
        ALVIRIO_RP_DRAWER_2 = 2
    }

    /// <summary>
    /// SUCCESS is 0 and every other member is negative, so a result can be split by sign. For
    /// example, (ErrorCode)(-70) gives ERR_TIMEOUT, and any value below 0 is an error.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// Casting an int that is not listed here still yields an ErrorCode. Check it with
        /// Enum.IsDefined before relying on its name.
        /// </summary>
        ERR_NOT_READY = -1110,
        ERR_UNKNOWN_FEATURE = -1100,
        ERR_BAD_ENVIRONMENT = -1090,
        ERR_INVALID_PRINTER_STATE = -1080,
        ERR_UNKNOWN_PORT = -1070,
        ERR_PRINTER_HAS_JOBS_QUEUED = -1060,
        ERR_CANCELLED = -1050,
        ERR_WRITE_FAULT = -1040,
        ERR_READ_FAULT = -1030,
        ERR_INVALID_DATA = -1020,
        ERR_UNLOCKED = -1010,
        ERR_LOCKED = -1000,
        ERR_NOT_EXEC = -470,
        ERR_LINE_OVERFLOW = -460,
        ERR_SCAN = -450,
        ERR_MICR = -440,
        ERR_ABORT = -430,
        ERR_THREAD = -420,
        ERR_RESET = -400,
        ERR_SPL_PAUSED = -370,
        ERR_SPL_NOT_EXIST = -350,
        ERR_SS_NOT_EXIST = -340,
        ERR_PH_NOT_EXIST = -340,
        ERR_EXEC_SCAN = -330,
        ERR_EXEC_MICR = -320,
        ERR_EXEC_FUNCTION = -310,
        ERR_PAPERINSERT_TIMEOUT = -300,
        ERR_IMAGE_FILEREAD = -290,
        ERR_WORKAREA_FAILED = -280,
        ERR_WORKAREA_UNKNOWNFORMAT = -270,
        ERR_WORKAREA_NO_MEMORY = -260,
        ERR_IMAGE_FAILED = -250,
        ERR_IMAGE_UNKNOWNFORMAT = -240,
        ERR_IMAGE_FILEOPEN = -230,
        ERR_NOT_FOUND = -220,
        ERR_EXIST = -210,
        ERR_CROPAREAID = -200,
        ERR_ENTRY_OVER = -190,
        ERR_NO_IMAGE = -180,
        ERR_DISK_FULL = -170,
        ERR_ENABLE = -160,
        ERR_REGISTRY = -150,
        ERR_BUFFER_OVER_FLOW = -140,
        ERR_WITHOUT_CB = -130,
        ERR_NOT_ALVIRIO = -120,
        ERR_OFFLINE = -110,
        ERR_NOT_SUPPORT = -100,
        ERR_PARAM = -90,
        ERR_ACCESS = -80,
        ERR_TIMEOUT = -70,
        ERR_HANDLE = -60,
        ERR_NO_MEMORY = -50,
        ERR_NO_TARGET = -40,
        ERR_NO_PRINTER = -30,
        ERR_OPENED = -20,
        ERR_TYPE = -10,
        SUCCESS = 0
    }

    /// <summary>
    /// There is one member, with the value 2, so default(OpenType), which is 0, matches no member.
    /// </summary>
    public enum OpenType
    {
        TYPE_PRINTER = 2
    }

    /// <summary>
    /// Each member's number times 100 matches the number in its name, e.g. 3 gives
    /// ALVIRIO_RP_PULSE_300.
    /// </summary>
    public enum Pulse
    {
        /// <summary>
        /// Values run from 1 to 8 with no 0 member, so default(Pulse) is unnamed.
        /// </summary>
        ALVIRIO_RP_PULSE_100 = 1,
        ALVIRIO_RP_PULSE_200 = 2,
        ALVIRIO_RP_PULSE_300 = 3,
        ALVIRIO_RP_PULSE_400 = 4,
        ALVIRIO_RP_PULSE_500 = 5,
        ALVIRIO_RP_PULSE_600 = 6,
        ALVIRIO_RP_PULSE_700 = 7,
        ALVIRIO_RP_PULSE_800 = 8
    }
}
