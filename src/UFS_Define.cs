/*
 * Holds the callback signatures and int-backed enums used with the native scanner wrapper. The
 * enums cover encryption block modes, quality modes, parameter ids, scanner models, status codes
 * and template formats. Each member's number, not its name, is what crosses the native boundary:
 * for example, a UFS_STATUS is passed straight to UFS_GetErrorString. Renumbering a member
 * therefore silently changes what the library receives.
 */
using System;

namespace Brirono
{
    /*
     * 2. UFScanner definitions
     */

    // Capture callback.
    public delegate Int32 UFS_CAPTURE_PROC(object sender, UFScannerCaptureEventArgs e);

    // Scanner insertion/removing callback.
    public delegate void UFS_SCANNER_PROC(object sender, UFScannerManagerScannerEventArgs e);

    // Encryption block mode.
    public enum UFS_ENC_MODE : int
    {
        /// <summary>
        /// The int backing lets a member be cast directly to the Int32 block-mode argument of
        /// UFS_SetEncryptionKeyEx.
        /// </summary>
        DEFAULT = 0,
        AES_ECB = 1,
        AES_CBC = 2,
        AES_PCBC = 3,
        AES_CTR = 4,
        AES_OFB = 5,
        AES_CFB = 6,
    }

    // Fingerprint quality mode.
    public enum UFS_NQS_MODE : int
    {
        /// <summary>
        /// Members run 0 to 3 without gaps, and DEFAULT is 0, so a zero-initialised field of this
        /// type reads as DEFAULT.
        /// </summary>
        DEFAULT = 0,
        PERCENTILE = 1,
        NFIQ = 2,
        NFIQ2 = 3,
    }

    // Scanner parameters.
    internal enum UFS_PARAM : int
    {
        /// <summary>
        /// Ids are not contiguous and fall in bands (201–250, 301–321, 401–450, 501–502, 600–601).
        /// Each one stands for the Int32 nParam of UFS_GetParameter and UFS_SetParameter, whose
        /// pValue type differs per parameter.
        /// </summary>
        TIMEOUT = 201,
        BRIGHTNESS = 202,
        SENSITIVITY = 203,
        SERIAL = 204,
        VERSION = 210,
        COPYRIGHT = 211,
        NORMAL_EXPOSURE = 212,
        SCANNING_MODE = 220,
        POWERSAVING_MODE = 221,
        CERTIFICATION_MODE = 230,
        FINGER_CHECK = 240,
        IMAGE_ROTATION_180 = 241,
        IMAGE_ROTATION_180_DEV = 242,
        USE_GPU = 250,
        DETECT_CORE = 301,
        TEMPLATE_SIZE = 302,
        TEMPLATE_MODE_384 = 303,
        USE_SIF = 311,
        DETECT_FAKE = 312,
        LFD_TYPE = 313,
        LFD_FILE = 314,
        LFD_LEVEL = 315,
        LFD_LEVEL_DEV = 316,
        LFD_SCORE = 317,
        LFD_SCORE_DEV = 318,
        TEMPLATE_SIZE_DEV = 319,
        CHECK_ENROLL_QUALITY = 321,
        LANGUAGE = 401,
        FPQUALITY_MODE = 402,
        LOGLEVEL = 403,
        LOGFILE = 404,
        ENCRYPTION_MODE = 405,
        NFIQ2_FILE = 406,
        TPQUALITY_MODE = 407,
        DIRTY_CHECK_LEVEL = 408,
        EXTERNAL_TRIGGER = 409,
        SECURITY_LEVEL_DEV = 410,
        RESET_PARAMETERS_DEV = 450,
        SECURE_DATA_MODE = 501,
        ENCRYPT_BUFFER_MODE = 502,
        DEVICE_FIRMWARE_VER = 600,
        DEVICE_FACTORY_MODE = 601,
    }

    // Scanner types.
    public enum UFS_SCANNER_TYPE : int
    {
        /// <summary>
        /// These match the integers UFS_GetScannerType writes out, and 1009 has no member. Casting
        /// an unlisted integer such as 1009 to this enum does not throw; it yields an unnamed value
        /// that a switch must handle in its default case.
        /// </summary>
        SFR200 = 1001,
        SFR300 = 1002,
        SFR300v2 = 1003,
        SFR500 = 1004,
        SFR600 = 1005,
        SFR410 = 1006,
        SFR550 = 1007,
        SFR700 = 1008,
        BMSS = 1010,
        BMS2S = 1011,
        BMS3 = 1012,
        BMS2WH = 1013,
    }

    // Return values.
    public enum UFS_STATUS : int
    {
        /// <summary>
        /// OK is the only non-negative status and every failure is negative, so a caller can test
        /// for success with result == 0.
        /// </summary>
        OK = 0,
        ERROR = -1,
        ERR_DEVICE_NOT_RESPOND = -10,
        ERR_CAPTURE_TIMEOUT = -11,
        ERR_USB_TIMEOUT = -12,
        ERR_NO_LICENSE = -101,
        ERR_LICENSE_NOT_MATCH = -102,
        ERR_LICENSE_EXPIRED = -103,
        ERR_NOT_SUPPORTED = -111,
        ERR_INVALID_PARAMETERS = -112,
        ERR_UNKNOWN_TEMPLATE_FORMAT = -120,
        ERR_INVALID_ENCRYPTION = -121,
        ERR_INVALID_MODE = -122,
        ERR_SENSOR_DIRTY = -123,
        ERR_ALREADY_INITIALIZED = -201,
        ERR_NOT_INITIALIZED = -202,
        ERR_DEVICE_NUMBER_EXCEED = -203,
        ERR_LOAD_SCANNER_LIBRAY = -204,
        ERR_CAPTURE_RUNNING = -211,
        ERR_CAPTURE_FAILED = -212,
        ERR_FAKE_FINGER = -221,
        ERR_FINGER_ON_SENSOR = -231,
        ERR_TIMEOUT = -241,
        ERR_NOT_GOOD_IMAGE = -301,
        ERR_EXTRACTION_FAILED = -302,
        /// <summary>
        /// The core-position codes from -352 to -359 go clockwise, starting at left and ending at
        /// left-bottom.
        /// </summary>
        ERR_CORE_NOT_DETECTED = -351,
        ERR_CORE_TO_LEFT = -352,
        ERR_CORE_TO_LEFT_TOP = -353,
        ERR_CORE_TO_TOP = -354,
        ERR_CORE_TO_RIGHT_TOP = -355,
        ERR_CORE_TO_RIGHT = -356,
        ERR_CORE_TO_RIGHT_BOTTOM = -357,
        ERR_CORE_TO_BOTTOM = -358,
        ERR_CORE_TO_LEFT_BOTTOM = -359,
        ERR_FINGER_TOO_RIGHT = -401,
        ERR_FINGER_TOO_LEFT = -402,
        ERR_FINGER_TOO_TOP = -403,
        ERR_FINGER_TOO_BOTTOM = -404,
        ERR_FINGER_TIP = -405,
        ERR_ID_NOT_FOUND = -500,
        ERR_NO_MATCH_FOUND = -501,
        ERR_NOT_IDENTICAL = -502,
        ERR_CANNOT_ENROLL = -510,
        ERR_NO_DATA = -511,
        ERR_NOT_AUTHORIZED = -520,
        ERR_DEVICE_BUFFER_NOT_READY = -530,
        ERR_DEVICE_BUSY = -540,
        ERR_NOT_SUPPORT_SECURE_MODE = -600,
    }

    // Template types.
    public enum UFS_TEMPLATE_TYPE : int
    {
        /// <summary>
        /// Formats 2001–2006 correspond to the Int32 nTemplateType taken by UFS_SetTemplateType and
        /// UFS_SetDeviceTemplateType.
        /// </summary>
        UFS_TEMPLATE_TYPE_BRIRONO = 2001,
        UFS_TEMPLATE_TYPE_ISO19794_2 = 2002,
        UFS_TEMPLATE_TYPE_ANSI378 = 2003,
        UFS_TEMPLATE_TYPE_ISO_CARD_COMPACT = 2004,
        UFS_TEMPLATE_TYPE_ISO_CARD_NORMAL = 2005,
        UFS_TEMPLATE_TYPE_ISO19794_2_2011 = 2006,
    }
}
