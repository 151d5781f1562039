/*
 * Declares the constants and P/Invoke entry points for the native Didapi.dll library, plus three
 * helpers that turn its short return codes into managed results. The constants fall into groups:
 * x-ray modes, pixel formats, parameter indexes and operations for DIDAPI_get_set_params,
 * intraoral bit masks, return codes, per-parameter value codes, and numbered tags read through
 * DIDAPI_get_Dparam and DIDAPI_get_Sparam. CheckDidapiReturn throws for any code other than
 * DIDAPI_OK. TryGetDParam and TryGetSParam call the tag getters and return the value on success.
 * For three tolerated codes they return 0.0 or an empty string, and they pass every other code to
 * CheckDidapiReturn. The class holds no fields, so every member is static and callers share no
 * state.
 */
using System;
using System.Runtime.InteropServices;

namespace Acquisition_Agent.Wrappers.Planmeca
{
    public static class Didapi
    {
        /// <summary>
        /// Zero is not success for this API, because DIDAPI_OK is 1, so a native return of 0 must
        /// not be read as OK.
        /// </summary>
        public const int FALSE = 0;

        //Bells and whistles
        public const string _DIDAPI_H_ = "";

        //X-Ray Modes
        public const int DIDAPI_XRAY_PAN = 1;    // base_continuous
        public const int DIDAPI_XRAY_CEPH = 2;   // base_continuous
        public const int DIDAPI_XRAY_INTRA = 3;  // base_pulsing
        public const int DIDAPI_XRAY_NONE = 100;   // base_none

        //Frame positions
        public const int DIDAPI_FM_LEFT = 1;
        /// <summary>
        /// Frame positions run 1 to 4 with no zero value, so a zero-initialised variable matches
        /// none of them.
        /// </summary>
        public const int DIDAPI_FM_RIGHT = 2;
        public const int DIDAPI_FM_TOP = 3;
        public const int DIDAPI_FM_BOTTOM = 4;

        //Pixel formats
        public const int DIDAPI_RAW = 1;
        /// <summary>
        /// The pixel-format values skip 5 and 6, so don't validate a format as a contiguous range
        /// 1..8.
        /// </summary>
        public const int DIDAPI_RAW8B = 2;
        public const int DIDAPI_TIFF = 3;
        public const int DIDAPI_TIFF16B = 4;
        public const int DIDAPI_JPEG_8 = 7;
        public const int DIDAPI_JPEG_12 = 8;

        //Parameter operations
        public const int DIDAPI_INQUIRE_PARAM = 1;
        /// <summary>
        /// The operation codes 1 to 4 are plain values, not bit flags, so they are passed one at a
        /// time and never OR-ed together.
        /// </summary>
        public const int DIDAPI_GET_PARAM = 2;
        public const int DIDAPI_SET_PARAM = 3;
        public const int DIDAPI_LAST_PARAM = 4;
        /// <summary>
        /// The legacy parameter indexes declared below top out at 28, which stays under this limit
        /// of 30.
        /// </summary>
        public const int DIDAPI_MAX_PARAM = 30;
        /// <summary>
        /// -32767 fits in a short, which lets TryGetDParam and TryGetSParam use it directly as a
        /// case label against their short return codes.
        /// </summary>
        public const int DIDAPI_VALUE_NOT_USED = -32767;

        //Generic tags (Lower values)
        public const int DIDAPI_PARAM_COUNT = 0; //no longer used (param count is gotten by calling DIDAPI_get_max_param)
        public const int DIDAPI_PARAM_MODE = 1;
        public const int DIDAPI_PARAM_PROG = 2;

        //Pan mode
        public const int DIDAPI_PARAM_MAGNIFICATION = 2;
        public const int DIDAPI_PARAM_VOLTAGE = 3;
        public const int DIDAPI_PARAM_CURRENT = 4;
        public const int DIDAPI_PARAM_TIME = 5;
        public const int DIDAPI_PARAM_XPOSITION = 6;
        public const int DIDAPI_PARAM_YPOSITION = 7;
        public const int DIDAPI_PARAM_ZPOSITION = 8;
        public const int DIDAPI_PARAM_PHI_ANGLE = 9;
        public const int DIDAPI_PARAM_THETA_ANGLE = 10;
        public const int DIDAPI_PARAM_RHO_ANGLE = 11;
        public const int DIDAPI_PARAM_COLLIMATOR_NUMBER = 12;

        //Ceph mode
        public const int DIDAPI_PARAM_CEPH_PROGRAM = 13;
        /// <summary>
        /// These share 13 and 14 with the pan and intraoral entries, so a switch over all index
        /// constants at once would have duplicate case labels and would not build.
        /// </summary>
        public const int DIDAPI_PARAM_CEPH_FLAGS = 14;

        //Pan mode
        public const int DIDAPI_PARAM_PAN_PROGRAM = 13;
        public const int DIDAPI_PARAM_PAN_CHILDMODE = 14;
        public const int DIDAPI_PARAM_PAN_JAW_FORM = 15;
        public const int DIDAPI_PARAM_PAN_JAW_WIDTH = 16;
        public const int DIDAPI_PARAM_PAN_EXP_COUNTER = 17;
        public const int DIDAPI_PARAM_PAN_PROGRAM_PARAM = 18;
        public const int DIDAPI_PARAM_PAN_TMJ_LEFT_ANGLE = 19;
        public const int DIDAPI_PARAM_PAN_TMJ_RIGHT_ANGLE = 20;
        public const int DIDAPI_PARAM_PAN_PA_RULER = 21;

        //Intraoral mode
        public const int DIDAPI_PARAM_INTRA_FLAGS = 14;
        public const int DIDAPI_PARAM_SEND_KEY_CMD = 15;

        //Generic to all modes
        public const int DIDAPI_PARAM_DIXI_SENSOR_TYPE = 22;
        /// <summary>
        /// The serial number is split across two 16-bit indexes. To rebuild a 32-bit value use (hi
        /// &lt;&lt; 16) | (lo &amp; 0xFFFF); the mask stops a negative short low half from
        /// sign-extending. For example, hi 1 and lo -1 give 0x0001FFFF.
        /// </summary>
        public const int DIDAPI_PARAM_SENSOR_SERNUM_LOWORD = 23;
        public const int DIDAPI_PARAM_SENSOR_SERNUM_HIWORD = 24;

        //14-bit only params
        public const int DIDAPI_PARAM_12BIT_CLIP_LEVEL_HIGH_FIXED = 25;
        public const int DIDAPI_PARAM_12BIT_CLIP_LEVEL_HIGH_USED = 26;
        public const int DIDAPI_PARAM_12BIT_CLIP_LEVEL_LOW_FIXED = 27;
        public const int DIDAPI_PARAM_12BIT_CLIP_LEVEL_LOW_USED = 28;

        //Specific masks
        public const int DIDAPI_CEPH_FLAG_SOFTTISSUE_NEEDED = 0x0001;

        //Intraoral mode masks
        public const int DIDAPI_INTRA_FLAG_INTRA_CONNECTED = 0x0001;
        /// <summary>
        /// Bits 0x0001 to 0x0080 are independent single-bit flags in the intraoral flags word. Each
        /// is tested with a bitwise AND.
        /// </summary>
        public const int DIDAPI_INTRA_FLAG_kV_AND_EXPTIME_FROM_PC = 0x0002;
        public const int DIDAPI_INTRA_FLAG_mA_FROM_PC = 0x0004;
        public const int DIDAPI_INTRA_FLAG_KEY_CMD_FROM_PC = 0x0008;
        public const int DIDAPI_INTRA_FLAG_CHILD_MODE = 0x0010;
        public const int DIDAPI_INTRA_FLAG_ADULT_MODE = 0x0020;
        public const int DIDAPI_INTRA_FLAG_READY_LED = 0x0040;
        public const int DIDAPI_INTRA_FLAG_EXPOSURE_LED = 0x0080;
        /// <summary>
        /// PRESET_SETTING (0x0F00) and PRESET_MODE (0x3000) are multi-bit fields, not flags. For
        /// example, flags 0x1341 give (0x1341 &amp; 0x0F00) &gt;&gt; 8 = 3 for the setting, and
        /// 0x1341 &amp; 0x3000 = 0x1000 for the mode.
        /// </summary>
        public const int DIDAPI_INTRA_FLAG_PRESET_SETTING = 0x0F00;
        public const int DIDAPI_INTRA_FLAG_PRESET_MODE = 0x3000;
        /// <summary>
        /// FILM, DIGI and PHOSPHOR are values inside the PRESET_MODE field and are compared after
        /// masking: (flags &amp; DIDAPI_INTRA_FLAG_PRESET_MODE) == DIDAPI_INTRA_MODE_DIGI. FILM is
        /// 0x0000, so a zero field reads as film mode.
        /// </summary>
        public const int DIDAPI_INTRA_MODE_FILM = 0x0000;
        public const int DIDAPI_INTRA_MODE_DIGI = 0x1000;
        public const int DIDAPI_INTRA_MODE_PHOSPHOR = 0x2000;
        /// <summary>
        /// Key commands 1 to 13 are sequential codes, not bits, so only one is sent at a time and
        /// they can't be OR-ed into a single value.
        /// </summary>
        public const int DIDAPI_INTRA_KEY_CMD_PRESET_TOP_LEFT = 1;
        public const int DIDAPI_INTRA_KEY_CMD_PRESET_MIDDLE_LEFT = 2;
        public const int DIDAPI_INTRA_KEY_CMD_PRESET_BOTTOM_LEFT = 3;
        public const int DIDAPI_INTRA_KEY_CMD_PRESET_TOP_RIGHT = 4;
        public const int DIDAPI_INTRA_KEY_CMD_PRESET_MIDDLE_RIGHT = 5;
        public const int DIDAPI_INTRA_KEY_CMD_PRESET_BOTTOM_RIGHT = 6;
        public const int DIDAPI_INTRA_KEY_CMD_MODE_KEY = 7;
        public const int DIDAPI_INTRA_KEY_CMD_SELECT_KEY = 8;
        public const int DIDAPI_INTRA_KEY_CMD_DOWN_ARROW = 9;
        public const int DIDAPI_INTRA_KEY_CMD_UP_ARROW = 10;
        public const int DIDAPI_INTRA_KEY_CMD_SET_FILM_MODE = 11;
        public const int DIDAPI_INTRA_KEY_CMD_SET_DIGI_MODE = 12;
        public const int DIDAPI_INTRA_KEY_CMD_SET_PHOSPHOR_MODE = 13;

        //Error codes returned from the API
        public const int DIDAPI_OK = 1;
        public const int DIDAPI_DEV_NOT_PRESENT = 2;
        public const int DIDAPI_NOT_INITIALIZED = 3;
        public const int DIDAPI_OS_ERROR = 4;
        public const int DIDAPI_GRAB_TIMEOUT = 5;
        public const int DIDAPI_TRANSFER_ERROR = 6;
        public const int DIDAPI_GRAB_NOT_READY = 7;
        public const int DIDAPI_GRAB_BUSY = 8;
        /// <summary>
        /// This is still a non-OK code, so passing it to CheckDidapiReturn raises an exception.
        /// </summary>
        public const int DIDAPI_GRAB_DONE = 9;
        public const int DIDAPI_BAD_PARAM_INDEX = 10;
        /// <summary>
        /// This sits between DIDAPI_BAD_PARAM_INDEX and DIDAPI_BAD_PARAM_OPERATION. Read the number only
        /// in the context of a return code.
        /// </summary>
        public const int DIDAPI_BAD_PARAM_VALUE = 11;
        public const int DIDAPI_BAD_PARAM_OPERATION = 12;
        public const int DIDAPI_ROI_OUT_OF_BOUNDS = 13;
        public const int DIDAPI_DEV_NOT_CALIBRATED = 14;
        public const int DIDAPI_CALIB_FAILURE = 15;
        public const int DIDAPI_FILE_NOT_OPENED = 16;
        public const int DIDAPI_FILE_WRITE_FAILURE = 17;
        public const int DIDAPI_HW_NOT_PRESENT = 18;
        public const int DIDAPI_BAD_MODE = 19;
        public const int DIDAPI_BAD_PROG = 20;
        public const int DIDAPI_IMAGE_UNFINISHED = 21;
        public const int DIDAPI_OUT_OF_MEMORY = 22;
        public const int DIDAPI_MISSING_TEMP_DIR = 23;
        public const int DIDAPI_NO_IMAGE_DATA = 24;
        /// <summary>
        /// This warning is also outside DIDAPI_OK and so throws if it reaches CheckDidapiReturn.
        /// </summary>
        public const int DIDAPI_WARNING_OLD_CAL_FILE = 25;
        public const int DIDAPI_INCORRECT_PASSWORD = 26;
        public const int DIDAPI_PAN_SENSOR_NOT_CONNECTED = 27;
        public const int DIDAPI_CEPH_SENSOR_NOT_CONNECTED = 28;
        public const int DIDAPI_XRAY_BUSY = 29;
        public const int DIDAPI_PC_COMM_DISABLED_IN_XRAY = 30;
        public const int DIDAPI_UNABLE_TO_RESOLVE_HOST_NAME = 31;
        public const int DIDAPI_UNABLE_TO_MAKE_TCP_CONNECTION = 32;
        public const int DIDAPI_CONNECTION_TO_SENSOR_IS_BAD = 33;
        public const int DIDAPI_BUFFER_TOO_SMALL_PARAMS = 34;
        public const int DIDAPI_BUFFER_TOO_SMALL_STRINGDATA = 35;
        /// <summary>
        /// TryGetDParam and TryGetSParam treat this code, DIDAPI_INVALID_PARAMETER_VALUE and
        /// DIDAPI_VALUE_NOT_USED as non-fatal.
        /// </summary>
        public const int DIDAPI_VALUE_NOT_AVAILABLE = 36;
        public const int DIDAPI_CANNOT_SET_PARAMETER = 37;
        public const int DIDAPI_DEVICE_NOT_SELECTED = 38;
        public const int DIDAPI_INVALID_PARAMETER_VALUE = 39;
        public const int DIDAPI_X_RAY_NOT_WORKING_PROPERLY = 40;
        public const int DIDAPI_REMOVE_3D_SENSOR = 41;
        public const int DIDAPI_TOO_OLD_DEVICE_SW = 42;

        //=============================================
        //    Ceph / Pan params
        //=============================================

        // DIDAPI_PARAM_PAN_MODE  2 parameter
        public const int DIDAPI_PAN_MODE_NORMAL_RESOLUTION = 4;
        public const int DIDAPI_PAN_MODE_MEDIUM_RESOLUTION = 3;
        public const int DIDAPI_PAN_MODE_HIGH_RESOLUTION = 2;

        // DIDAPI_PARAM_PAN_JAW_WIDTH
        public const int DIDAPI_PAN_JAW_WIDTH_NORMAL = 0;
        public const int DIDAPI_PAN_JAW_WIDTH_LARGE = 1;
        public const int DIDAPI_PAN_JAW_WIDTH_NARROW = 2;

        // DIDAPI_PARAM_PAN_JAW_FORM
        public const int DIDAPI_PAN_JAW_FORM_NORMAL = 0;
        public const int DIDAPI_PAN_JAW_FORM_SQUARE = 1;
        public const int DIDAPI_PAN_JAW_FORM_PROTRUSIVE = 2;

        //=============================================
        //    Tomo params
        //=============================================

        // DIDAPI_PTAG_F1_JAW()
        public const int DIDAPI_TOMO_JAW_BOTH = 2;
        public const int DIDAPI_TOMO_JAW_UPPER = 1;
        public const int DIDAPI_TOMO_JAW_LOWER = 0;

        // DIDAPI_PTAG_F1_SIDE()
        public const int DIDAPI_TOMO_JAW_SIDE_LEFT = 0;
        public const int DIDAPI_TOMO_JAW_SIDE_RIGHT = 1;

        // DIDAPI_PTAG_TOMO_TYPE
        public const int DIDAPI_TOMO_IMAGE_SIZE_STD = 0;
        public const int DIDAPI_TOMO_IMAGE_SIZE_FULL = 1;

        //=============================================
        //    Ceph params
        //=============================================
        // DIDAPI_PTAG_CEPH_ORIENTATION
        public const int DIDAPI_ORIENTATION_UNKNOWN = 0;

        /// <summary>
        /// LEFT_ANTERIOR is 1 + 1 = 2 and LEFT_POSTERIOR is 1 + 2 = 3. Changing
        /// DIDAPI_ORIENTATION_LEFT shifts both of them.
        /// </summary>
        public const int DIDAPI_ORIENTATION_LEFT = 1;
        public const int DIDAPI_ORIENTATION_LEFT_ANTERIOR = DIDAPI_ORIENTATION_LEFT + 1;
        public const int DIDAPI_ORIENTATION_LEFT_POSTERIOR = DIDAPI_ORIENTATION_LEFT + 2;

        /// <summary>
        /// This evaluates to 0 + 4 = 4, so it rests on UNKNOWN staying 0. The values from 4 to 7
        /// are written out directly and do not move with LEFT.
        /// </summary>
        public const int DIDAPI_ORIENTATION_ANTERIOR_LEFT = DIDAPI_ORIENTATION_UNKNOWN + 4;
        public const int DIDAPI_ORIENTATION_POSTERIOR_LEFT = 5;

        public const int DIDAPI_ORIENTATION_POSTERIOR = 6;
        public const int DIDAPI_ORIENTATION_ANTERIOR = 7;

        // DIDAPI_PAN_CEPH_TYPE
        public const int DIDAPI_CEPH_LATERAL = 1;
        public const int DIDAPI_CEPH_PA_OR_AP = 2;

        //=============================================
        //    IntraOral params
        //=============================================
        // DIDAPI_PTAG_INTRA_MODE
        public const int DIDAPI_INTRA_MODE_NORMAL_RESOLUTION = 2;
        public const int DIDAPI_INTRA_MODE_HIGH_RESOLUTION = 1;

        /// <summary>
        /// These depths are bit counts, 8 and 16. Bytes per pixel is the value divided by 8, so a
        /// 16-bit 100 x 50 region takes 100 * 50 * 2 = 10000 bytes.
        /// </summary>
        public const int DIDAPI_DEPTH_BYTE = 8;
        public const int DIDAPI_DEPTH_WORD = 16;

        /// <summary>
        /// These three are the only value-type codes declared, numbered 0 to 2.
        /// </summary>
        public const int DIDAPI_VALUE_TYPE_DOUBLE = 0;
        public const int DIDAPI_VALUE_TYPE_UNICODE_STRING = 1;
        public const int DIDAPI_VALUE_TYPE_NOT_DEFINED = 2;

        // NOTE modify this list only by list file didapi_tags.lis
        // used with order: didapi_tags.pl 4 < didapi_tags.lis > Eduapi/Eduapi/include/didapi_tags_definitions.h
        // perl <script directory>\didapi_tags.pl 4 < <script directory>\didapi_tags.lis > <script directory>\didapi_tags_definitions.h
        public const int DIDAPI_PTAG_ALL_PARAMETERS = 0;  /* NOTE: DONT use this value. Is used in a special way in internally only */
        /// <summary>
        /// These are int tags for the Dparam/Sparam calls, a separate numbering from the short
        /// legacy indexes above, which run from 0 to 28.
        /// </summary>
        public const int DIDAPI_PTAG_KV = 100;
        public const int DIDAPI_PTAG_MA = 101;
        public const int DIDAPI_PTAG_EXPTIME = 102;
        public const int DIDAPI_PTAG_MAGNIFICATION = 106;  /* not used now */
        public const int DIDAPI_PTAG_DAP = 107;
        public const int DIDAPI_PTAG_BINNING = 108;
        /// <summary>
        /// The tags marked as tagged strings are the natural inputs for TryGetSParam. Unmarked tags
        /// such as the kV, mA and exposure-time tags are read with TryGetDParam.
        /// </summary>
        public const int DIDAPI_PTAG_X_RAY_DEVICE_ID = 109;  /* tagged string */
        public const int DIDAPI_PTAG_X_RAY_DEVICE_NAME = 110;  /* tagged string */
        public const int DIDAPI_PTAG_X_RAY_DEVICE_SW_VERSION = 111;
        public const int DIDAPI_PTAG_ORIENTATION = 112;

        public const int DIDAPI_PTAG_SENSOR_TYPE = 200;
        public const int DIDAPI_PTAG_PM_INTRA_CONNECTED = 201;
        public const int DIDAPI_PTAG_INTRA_ACCEPTS_KV_AND_S = 202;
        public const int DIDAPI_PTAG_INTRA_ACCEPTS_MA = 203;
        public const int DIDAPI_PTAG_INTRA_ACCEPTS_KEYCMD = 204;
        public const int DIDAPI_PTAG_INTRA_ADULT_MODE = 205;
        public const int DIDAPI_PTAG_INTRA_CHILD_MODE = 206;
        public const int DIDAPI_PTAG_INTRA_READY_LED = 207;
        public const int DIDAPI_PTAG_INTRA_EXPOSURE_LED = 208;
        public const int DIDAPI_PTAG_INTRA_PRESET_SETTING = 209;
        public const int DIDAPI_PTAG_INTRA_MODE = 210;
        public const int DIDAPI_PTAG_INTRA_KEYCMD = 211;
        public const int DIDAPI_PTAG_INTRA_IMAGE_FMH_FILTERED = 212;
        public const int DIDAPI_PTAG_INTRA_CONE_INDEX = 213;

        public const int DIDAPI_PTAG_CEPH_PROG = 300;
        public const int DIDAPI_PTAG_CEPH_SIZE_X = 301;
        public const int DIDAPI_PTAG_CEPH_SIZE_Y = 302;
        public const int DIDAPI_PTAG_CEPH_STF_NEEDED = 303;
        public const int DIDAPI_PTAG_CEPH_ORIENTATION = 304;

        /// <summary>
        /// Patient, room, office, operator and doctor names come back through TryGetSParam. That
        /// call returns at most 256 UTF-16 units, so longer text is cut off.
        /// </summary>
        public const int DIDAPI_PTAG_PATIENT_NAME = 400; /* tagged string */
        public const int DIDAPI_PTAG_X_RAY_ROOM_NAME = 401; /* tagged string */
        public const int DIDAPI_PTAG_OFFICE_NAME = 402; /* tagged string */
        public const int DIDAPI_PTAG_OPERATORS_NAME = 403; /* tagged string */
        public const int DIDAPI_PTAG_DOCTORS_NAME = 404; /* tagged string */
        /// <summary>
        /// The scheduled date and time tags are not marked as strings, so read them with the double
        /// getter.
        /// </summary>
        public const int DIDAPI_PTAG_SCHEDULED_DATE = 405;
        public const int DIDAPI_PTAG_SCHEDULED_TIME = 406;
        public const int DIDAPI_PTAG_SCHEDULED_PROG = 407;  /* tagged string */

        public const int DIDAPI_PTAG_SENSOR_SERIALNUMBER = 500;
        public const int DIDAPI_PTAG_GAMMA_USED = 501;
        public const int DIDAPI_PTAG_CLIP_HIGH_LEVEL = 502;
        public const int DIDAPI_PTAG_CLIP_LOW_LEVEL = 503;
        public const int DIDAPI_PTAG_HIGHEST_VALUE = 504;
        public const int DIDAPI_PTAG_LOG_USED = 505;
        public const int DIDAPI_PTAG_S_CURVE_AFTER_LOG = 506;
        public const int DIDAPI_PTAG_LUT_SHIFT = 507;
        public const int DIDAPI_PTAG_EQN = 508;
        public const int DIDAPI_PTAG_SENSITIVITY = 509;
        public const int DIDAPI_PTAG_D = 510;
        public const int DIDAPI_PTAG_DICE_USED = 511;

        /// <summary>
        /// The 1000 block describes the program as a whole. The per-frame values follow in blocks
        /// of their own.
        /// </summary>
        public const int DIDAPI_PTAG_PROGRAM = 1000;
        public const int DIDAPI_PTAG_PROG_MAIN_NAME = 1001;  /* tagged string */
        public const int DIDAPI_PTAG_PROG_SUB_NAME = 1002;  /* tagged string */
        public const int DIDAPI_PTAG_NUMBER_OF_FRAMES = 1003;
        public const int DIDAPI_PTAG_JAW_SHAPE = 1004;
        public const int DIDAPI_PTAG_JAW_SIZE = 1005;
        public const int DIDAPI_PTAG_CHILD_MODE = 1006;
        public const int DIDAPI_PTAG_SEGMENTATION_MASK_X = 1007;
        public const int DIDAPI_PTAG_SEGMENTATION_MASK_Y = 1008;
        public const int DIDAPI_PTAG_TOMO_TYPE = 1009;
        public const int DIDAPI_PTAG_LAYER_POSITION = 1010;
        public const int DIDAPI_PTAG_KV_BEFORE_AEC = 1011;
        public const int DIDAPI_PTAG_MA_BEFORE_AEC = 1013;
        public const int DIDAPI_PTAG_PA_RULER = 1015;/* "PAN scale ruler resolution "*/
        public const int DIDAPI_PTAG_TMJ_LEFT_ANGLE = 1016;
        public const int DIDAPI_PTAG_TMJ_RIGHT_ANGLE = 1017;

        //// FRAME f1
        public const int DIDAPI_PTAG_F1_KV = 1100;
        public const int DIDAPI_PTAG_F1_MA = 1101;
        public const int DIDAPI_PTAG_F1_EXPTIME = 1102;
        public const int DIDAPI_PTAG_F1_X = 1103;
        public const int DIDAPI_PTAG_F1_Y = 1104;
        public const int DIDAPI_PTAG_F1_Z = 1105;
        public const int DIDAPI_PTAG_F1_LAYER_THICKNESS = 1106;
        public const int DIDAPI_PTAG_F1_TMJ_LEFT_ANGLE = 1107;
        public const int DIDAPI_PTAG_F1_TMJ_RIGHT_ANGLE = 1108;
        public const int DIDAPI_PTAG_F1_TMJ_LEFT_POS = 1109;
        public const int DIDAPI_PTAG_F1_TMJ_RIGHT_POS = 1110;
        public const int DIDAPI_PTAG_F1_JAW_SHAPE = 1111;
        public const int DIDAPI_PTAG_F1_JAW_SIZE = 1112;
        public const int DIDAPI_PTAG_F1_CHILD_MODE = 1113;
        public const int DIDAPI_PTAG_F1_TARGET = 1114;
        public const int DIDAPI_PTAG_F1_JAW = 1115;
        public const int DIDAPI_PTAG_F1_SIDE = 1116;
        public const int DIDAPI_PTAG_F1_DISTANCE = 1117;
        public const int DIDAPI_PTAG_F1_TOMO_ANGLE = 1118;
        public const int DIDAPI_PTAG_F1_TOMO_SIZE = 1119;

        // FRAME f2
        public const int DIDAPI_PTAG_F2_KV = 1200;
        public const int DIDAPI_PTAG_F2_MA = 1201;
        public const int DIDAPI_PTAG_F2_EXPTIME = 1202;
        public const int DIDAPI_PTAG_F2_X = 1203;
        public const int DIDAPI_PTAG_F2_Y = 1204;
        public const int DIDAPI_PTAG_F2_Z = 1205;
        public const int DIDAPI_PTAG_F2_LAYER_THICKNESS = 1206;
        public const int DIDAPI_PTAG_F2_TMJ_LEFT_ANGLE = 1207;
        public const int DIDAPI_PTAG_F2_TMJ_RIGHT_ANGLE = 1208;
        public const int DIDAPI_PTAG_F2_TMJ_LEFT_POS = 1209;
        public const int DIDAPI_PTAG_F2_TMJ_RIGHT_POS = 1210;
        public const int DIDAPI_PTAG_F2_JAW_SHAPE = 1211;
        public const int DIDAPI_PTAG_F2_JAW_SIZE = 1212;
        public const int DIDAPI_PTAG_F2_CHILD_MODE = 1213;
        public const int DIDAPI_PTAG_F2_TARGET = 1214;
        public const int DIDAPI_PTAG_F2_JAW = 1215;
        public const int DIDAPI_PTAG_F2_SIDE = 1216;
        public const int DIDAPI_PTAG_F2_DISTANCE = 1217;
        public const int DIDAPI_PTAG_F2_TOMO_ANGLE = 1218;
        public const int DIDAPI_PTAG_F2_TOMO_SIZE = 1219;

        // FRAME f3
        public const int DIDAPI_PTAG_F3_KV = 1300;
        public const int DIDAPI_PTAG_F3_MA = 1301;
        public const int DIDAPI_PTAG_F3_EXPTIME = 1302;
        public const int DIDAPI_PTAG_F3_X = 1303;
        public const int DIDAPI_PTAG_F3_Y = 1304;
        public const int DIDAPI_PTAG_F3_Z = 1305;
        public const int DIDAPI_PTAG_F3_LAYER_THICKNESS = 1306;
        public const int DIDAPI_PTAG_F3_TMJ_LEFT_ANGLE = 1307;
        public const int DIDAPI_PTAG_F3_TMJ_RIGHT_ANGLE = 1308;
        public const int DIDAPI_PTAG_F3_TMJ_LEFT_POS = 1309;
        public const int DIDAPI_PTAG_F3_TMJ_RIGHT_POS = 1310;
        public const int DIDAPI_PTAG_F3_JAW_SHAPE = 1311;
        public const int DIDAPI_PTAG_F3_JAW_SIZE = 1312;
        public const int DIDAPI_PTAG_F3_CHILD_MODE = 1313;
        public const int DIDAPI_PTAG_F3_TARGET = 1314;
        public const int DIDAPI_PTAG_F3_JAW = 1315;
        public const int DIDAPI_PTAG_F3_SIDE = 1316;
        public const int DIDAPI_PTAG_F3_DISTANCE = 1317;
        public const int DIDAPI_PTAG_F3_TOMO_ANGLE = 1318;
        public const int DIDAPI_PTAG_F3_TOMO_SIZE = 1319;

        // FRAME f4
        public const int DIDAPI_PTAG_F4_KV = 1400;
        public const int DIDAPI_PTAG_F4_MA = 1401;
        public const int DIDAPI_PTAG_F4_EXPTIME = 1402;
        public const int DIDAPI_PTAG_F4_X = 1403;
        public const int DIDAPI_PTAG_F4_Y = 1404;
        public const int DIDAPI_PTAG_F4_Z = 1405;
        public const int DIDAPI_PTAG_F4_LAYER_THICKNESS = 1406;
        public const int DIDAPI_PTAG_F4_TMJ_LEFT_ANGLE = 1407;
        public const int DIDAPI_PTAG_F4_TMJ_RIGHT_ANGLE = 1408;
        public const int DIDAPI_PTAG_F4_TMJ_LEFT_POS = 1409;
        public const int DIDAPI_PTAG_F4_TMJ_RIGHT_POS = 1410;
        public const int DIDAPI_PTAG_F4_JAW_SHAPE = 1411;
        public const int DIDAPI_PTAG_F4_JAW_SIZE = 1412;
        public const int DIDAPI_PTAG_F4_CHILD_MODE = 1413;
        public const int DIDAPI_PTAG_F4_TARGET = 1414;
        public const int DIDAPI_PTAG_F4_JAW = 1415;
        public const int DIDAPI_PTAG_F4_SIDE = 1416;
        public const int DIDAPI_PTAG_F4_DISTANCE = 1417;
        public const int DIDAPI_PTAG_F4_TOMO_ANGLE = 1418;
        public const int DIDAPI_PTAG_F4_TOMO_SIZE = 1419;

        /// <summary>
        /// The JPEG quality tag stands alone in the 2000 block. It follows the JPEG_8 and JPEG_12
        /// pixel formats by name.
        /// </summary>
        public const int DIDAPI_PTAG_JPEG_QUALITY = 2000;

        //////////////////////////////////////////
        //// didapi_tags.lis
        //// dixi device types (PTAG_X_RAY_DEVICE_ID)
        public const int DIDAPI_DEVICE_DIXI1_ISA = 1;
        /// <summary>
        /// The device IDs skip 6 to 9 between the two families, so don't treat them as a contiguous
        /// range.
        /// </summary>
        public const int DIDAPI_DEVICE_DIXI1_PCI = 2;
        public const int DIDAPI_DEVICE_DIXI2_PCI = 3;
        public const int DIDAPI_DEVICE_DIXI2_USB = 4;
        public const int DIDAPI_DEVICE_DIXI2_ETHERNET = 5;
        public const int DIDAPI_DEVICE_PROLINE_DIMAX1 = 10;
        public const int DIDAPI_DEVICE_PROLINE_DIMAX2_PCI = 11;
        public const int DIDAPI_DEVICE_PROLINE_DIMAX2_ETH = 12;
        public const int DIDAPI_DEVICE_PROMAX_DIMAX2_PCI1 = 13;
        public const int DIDAPI_DEVICE_PROMAX_DIMAX2_PCI2 = 14;
        public const int DIDAPI_DEVICE_PROMAX_DIMAX2_ETH = 15;
        public const int DIDAPI_DEVICE_PROONE = 16;

        /// <summary>
        /// The tomo type values are 0/1, and the cone values below run 0 to 5 without gaps.
        /// </summary>
        public const int DIDAPI_TOMO_TYPE_NARROW_BEAM = 0;
        public const int DIDAPI_TOMO_TYPE_TRANSTOMO = 1;

        public const int DIDAPI_INTRA_SHORT_CONE_SSD_20CM = 0;
        public const int DIDAPI_INTRA_LONG_ROUND_CONE_SSD_30CM = 1;
        public const int DIDAPI_INTRA_RECTANGULAR_B0_SSD_31_2CM = 2;
        public const int DIDAPI_INTRA_RECTANGULAR_B1_SSD_31_2CM = 3;
        public const int DIDAPI_INTRA_RECTANGULAR_B2_SSD_31_2CM = 4;
        public const int DIDAPI_INTRA_RECTANGULAR_CONE_SSD_35CM = 5;

        /// <summary>
        /// All imports share the library name Didapi.dll and the Cdecl convention. The library
        /// loads on the first call, and if it can't be found that first call raises
        /// DllNotFoundException. Each ref short parameter passes the address of the caller's 16-bit
        /// variable for the native side to read or write.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short DIDAPI_initialize(ref short versnr);

        /// <summary>
        /// typeID is a raw pointer, so the caller allocates and frees any memory behind it. The
        /// other five values return through ref shorts.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short DIDAPI_inquire_devices(short devIndex, IntPtr typeID, ref short devType, ref short HWrevision,
                                                          ref short SWrevision, ref short maxMode, ref short maxProg);

        /// <summary>
        /// devIndex is a short. The return code is the same short family checked against DIDAPI_OK.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short DIDAPI_select_device(short devIndex);

        /// <summary>
        /// All seven outputs come back through ref shorts. The caller must pass real variables, and
        /// any value the native call does not write keeps what the caller had.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short DIDAPI_inquire_image(short mode, short prog, short enableCalibration, ref short imageWidth,
                                                        ref short imageHeight, ref short pixelSizeH, ref short pixelSizeV,
                                                        ref short pixelDepth, ref short scanDir);

        /// <summary>
        /// enableCalibration is passed as a short, matching how DIDAPI_inquire_image takes the same
        /// argument.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short DIDAPI_init_grabbing(short enableCalibration);

        /// <summary>
        /// This takes no arguments. It returns the short status, which can be passed to
        /// CheckDidapiReturn.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short DIDAPI_finish_grabbing();

        /// <summary>
        /// The status comes back as the return value and a length arrives through scanLen. Check
        /// the return code before trusting scanLen.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short DIDAPI_get_device_status(ref short scanLen);

        /// <summary>
        /// The file name is marshalled as LPStr, a single-byte ANSI string, so characters outside
        /// the system code page may not survive. An operating-system error code arrives in OSerror.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short DIDAPI_save_image([MarshalAs(UnmanagedType.LPStr)] string filename, ref short OSerror, short format);

        /// <summary>
        /// buffer is a raw pointer that the caller must allocate large enough for the requested w x
        /// h region at the chosen depth, and must free afterwards.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short DIDAPI_get_image(IntPtr buffer, short depth, short skipFactor, short x, short y, short w, short h);

        /// <summary>
        /// paramData is a ref short. Passing ref to element 0 of a short array hands the native
        /// side a pointer to the whole array, which is how a block of indexed parameters can be
        /// exchanged.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short DIDAPI_get_set_params(short operation, ref short paramData);

        /// <summary>
        /// result is passed by ref, so TryGetDParam starts it at 0.0 and the native call may
        /// overwrite it.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short DIDAPI_get_Dparam(int tag, ref double value);

        /// <summary>
        /// The buffer and its length are supplied by the caller. TryGetSParam sizes both from one
        /// BufferSize constant.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short DIDAPI_get_Sparam(int tag, IntPtr buffer, int length);

        /// <summary>
        /// This returns an int rather than the short status the other calls return.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DIDAPI_get_param_type(int tag);

        /// <summary>
        /// The setters take a tag, as the getters do. A string is passed as a pointer plus a
        /// length, so the caller must marshal and free it.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short DIDAPI_set_Dparam(int tag, double value);

        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short DIDAPI_set_Sparam(int tag, IntPtr value, int length);

        /// <summary>
        /// This returns an int count. The DIDAPI_PARAM_COUNT index above is marked as no longer
        /// used.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DIDAPI_get_max_param();

        /// <summary>
        /// The flag arrives through a ref short, and the short return is a status code.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short DIDAPI_get_ready_request(ref short flag);

        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short DIDAPI_patient_selected(short flag);

        /// <summary>
        /// This returns void, so no status can be checked after it.
        /// </summary>
        [DllImport("Didapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DIDAPI_exit();

        /// <summary>
        /// Turns any status other than DIDAPI_OK into a System.Exception whose message names the
        /// call. For example, ("DIDAPI_select_device", 2) throws "DIDAPI_select_device returned an
        /// error. Code 2."
        /// </summary>
        public static void CheckDidapiReturn(string functionCall, short returnCode)
        {
            if (returnCode != DIDAPI_OK)
            {
                throw new Exception(String.Format("{0} returned an error. Code {1}.", functionCall, returnCode));
            }
        }

        /// <summary>
        /// Reads a double-valued tag and returns it, or returns 0.0 for three tolerated codes. Any
        /// other failure throws, so a caller cannot tell a stored 0.0 apart from those three codes.
        /// </summary>
        public static double TryGetDParam(int tag)
        {
            // This must be initialised because it is passed by ref. 0.0 is what survives if the
            // native call doesn't write it.
            double result = 0.0;
            short returnCode = DIDAPI_get_Dparam(tag, ref result);
            switch (returnCode)
            {
                // Case labels are int constants compared against a short. Every value used here,
                // including -32767, fits in a short, so each label can match.
                case DIDAPI_OK:
                    return result;

                case DIDAPI_VALUE_NOT_USED:
                // No break on purpose
                case DIDAPI_VALUE_NOT_AVAILABLE:
                // No break on purpose
                case DIDAPI_INVALID_PARAMETER_VALUE:
                    // These are benign errors that can happen even though a parameter was otherwise supported. Respond by returning zero since
                    // 1. We can't send a special code
                    // 2. Acquisition Agent doesn't use these parameters at all and needs to move along
                    return 0.0;
            }

            // Only non-OK codes reach this line, because OK returned above, so the call always
            // throws here.
            CheckDidapiReturn("DIDAPI_get_Dparam", returnCode);
            // This line is reached only if the call above returns, which it doesn't for a non-OK
            // code. It is here so that every path returns a value.
            return 0.0;
        }

        public static string TryGetSParam(int tag)
        {
            // One constant sizes the allocation, the length passed to the native call, and the
            // length read back, so all three stay equal. Changing it changes the longest string
            // that can come back.
            const int BufferSize = 256;

            // The block is 256 * 2 = 512 bytes of unmanaged memory, one UTF-16 unit per char. It
            // is not managed by the garbage collector, which is why the finally block frees it.
            var buffer = Marshal.AllocHGlobal(BufferSize * sizeof(char));
            // The try/finally frees the buffer on every exit: a normal return, a tolerated-code
            // return, or the exception from CheckDidapiReturn.
            try
            {
                // The length passed is BufferSize (256), not the byte size (512).
                short returnCode = DIDAPI_get_Sparam(tag, buffer, BufferSize);
                switch (returnCode)
                {
                    case DIDAPI_OK:
                        // This reads a fixed 256 UTF-16 units from the buffer, which is 512 bytes,
                        // and then cuts the text at the first terminator.
                        var stringResult = Marshal.PtrToStringUni(buffer, BufferSize);
                        // If the native text is "AB" followed by a terminator, IndexOf returns 2
                        // and the result is "AB". With no terminator, all 256 units are returned.
                        var terminatorIndex = stringResult.IndexOf('\0');
                        if (terminatorIndex >= 0)
                        {
                            stringResult = stringResult.Substring(0, terminatorIndex);
                        }
                        return stringResult;

                    // These codes mirror the double getter, with an empty string in place of 0.0,
                    // so a real empty value and a tolerated failure look the same to the caller.
                    case DIDAPI_VALUE_NOT_USED:
                    // No break on purpose
                    case DIDAPI_VALUE_NOT_AVAILABLE:
                    // No break on purpose
                    case DIDAPI_INVALID_PARAMETER_VALUE:
                        // These are benign errors that can happen even though a parameter was otherwise supported. Respond by returning an empty string since
                        // 1. We can't send a special code
                        // 2. Acquisition Agent doesn't use these parameters at all and needs to move along    
                        return String.Empty;
                }

                // OK and the tolerated codes have already returned, so any code here throws, and
                // the finally block still frees the buffer.
                CheckDidapiReturn("DIDAPI_get_Sparam", returnCode);
                // This line is reached only if the check above returns, which it doesn't for a
                // non-OK code. It is here so that every path returns a value.
                return string.Empty;
            }
            finally
            {
                // The free runs exactly once for the one AllocHGlobal above. Freeing here and in
                // another place would free the same block twice.
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
