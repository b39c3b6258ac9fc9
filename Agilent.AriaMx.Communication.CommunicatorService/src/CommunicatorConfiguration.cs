/*
 * Defines the byte codes of the instrument message protocol as public constants. A private static
 * table pairs each request code that expects an answer with its response code. GetResponseID looks
 * a request up in that table, GetRequestID searches it in reverse from a response, and GetCodeName
 * uses reflection to map a byte back to a constant name. The table is built once when the class is
 * first used and is only read afterwards, so all three lookups are stateless. Several constants
 * share a value, which makes the reverse lookups ambiguous for those values.
 */
using System.Collections.Generic;
using System.Linq;

using System.Reflection;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// Static class to store constant properties for communication.
    /// </summary>
    public static class CommunicatorConfiguration
    {
        /// <summary>
        /// Message identifiers. MSGID_NULL (0) also serves as the "no response expected" and "not
        /// found" result of the lookups below.
        /// </summary>
        public const byte MSGID_NULL = 0;
        public const byte MSGID_RTS_CODE = 240;
        public const byte MSGID_RTS_OK_CODE = 241;
        public const byte MSGID_ACK_CODE = 204;
        public const byte MSGID_ACK_CHECKSUM_MATCH = 170;
        public const byte MSGID_ACK_CHECKSUM_MISMATCH = 187;
        public const byte MSGID_STOP_ID = 255;
        public const byte MSGID_EQUIPMENT_STATUS = 6;
        public const byte MSGID_MOP_EQUIPMENT_STATUS = 5;
        public const byte MSGID_EXPERIMENT_DEFINITION = 16;
        public const byte MSGID_ASSAY_INFORMATION = 17;
        public const byte MSGID_SEND_CONFIGURATION = 18;
        public const byte MSGID_RUN_TIME_STATUS = 32;
        public const byte MSGID_REQUEST_EXPERIMENT_DATA_PACKET = 49;
        public const byte MSGID_RESPONSE_EXPERIMENT_DATA_PACKET = 50;
        public const byte MSGID_EXPERIMENT_DATA_PACKET_NEW = 48;
        public const byte MSGID_INSTRUMENT_ERROR_NOTIFICATION = 224;
        public const byte MSGID_EXPERIMENT_COMPLETE_ABORT_NOTIFICATION = 225;
        public const byte MSGID_INSTRUMENT_SETTINGS_CHANGED_NOTIFICATION = 226;
        public const byte MSGID_INSTRUMENT_SAVE_COMPLETED_NOTIFICATION = 227;
        /// <summary>
        /// Shares the value 6 with MSGID_EQUIPMENT_STATUS, so GetCodeName(6) may return either
        /// name.
        /// </summary>
        public const byte MSGID_ALIVE_REQUEST = 6;
        public const byte MSGID_ALIVE_RESPONSE = 159;
        public const byte MSGID_USER_LOGIN_REQUEST = 144;
        public const byte MSGID_USER_LOGIN_RESPONSE = 145;
        public const byte MSGID_CFR_USER_LOGIN_REQUEST = 146;
        public const byte MSGID_CFR_USER_LOGIN_RESPONSE = 147;
        public const byte MSGID_INSTRUMENT_CAPTURE = 148;
        public const byte MSGID_INSTRUMENT_RELEASE = 149;
        public const byte MSGID_INSTRUMENT_CAPTURE_RELEASE_CONFIRMATION = 150;
        public const byte MSGID_ASSAY_OWNER_REQUEST = 151;
        public const byte MSGID_COPY_DELETE_FILE = 152;
        public const byte MSGID_COPY_DELETE_FILE_RESPONSE = 153;
        public const byte MSGID_DELETE_COMPLETED_EXPERIMENT = 154;
        public const byte MSGID_DELETE_COMPLETED_EXPERIMENT_CONFIRMATION = 155;
        public const byte MSGID_FTP_ENABLED_REQUEST = 156;
        public const byte MSGID_FTP_ENABLED_RESPONSE = 157;
        public const byte MSGID_TCP_REQUEST = 158;
        /// <summary>
        /// Shares 159 with MSGID_ALIVE_RESPONSE. Neither is a value in m_messageDictionary, so
        /// GetRequestID(159) returns MSGID_NULL.
        /// </summary>
        public const byte MSGID_TCP_RESPONSE = 159;
        
        /// <summary>
        /// Request codes answered by the RESPONSE_ constants below. REQUEST_EQUIPMENT_STATUS equals
        /// MSGID_COMMAND_LOCK_DATA (67), and the table maps 67 to MSGID_NULL, so
        /// GetResponseID(REQUEST_EQUIPMENT_STATUS) returns 0 rather than RESPONSE_EQUIPMENT_STATUS.
        /// </summary>
        public const byte REQUEST_EQUIPMENT_STATUS = 67;
        public const byte REQUEST_RUN_TIME_STATUS = 97;
        public const byte REQUEST_FIRMWARE_STATUS = 98;
        public const byte REQUEST_DYE_CONFIGURATION_STATUS = 99;
        public const byte REQUEST_INSTRUMENT_AVAILABLE_STATUS = 100;
        public const byte REQUEST_INSTRUMENT_IDENTIFICATION = 101;
        public const byte REQUEST_THERMAL_VERIFICATION_STATUS = 102;
        public const byte REQUEST_INSTRUMENT_USE_STATUS = 103;
        public const byte REQUEST_ESTIMATED_RUN_TIME = 104;
        public const byte REQUEST_INSTRUMENT_CONNECTION_STATUS = 105;
        public const byte REQUEST_WELLS_TYPE = 106;
        public const byte REQUEST_PRIMED_USER = 107;
        public const byte REQUEST_FTP_FILE = 108;
        public const byte REQUEST_RUNNING_FILENAME = 109;
        public const byte REQUEST_MONITORED_USER = 110;

        /// <summary>
        /// These are static readonly arrays, not constants, so GetCodeName, which only considers
        /// literal fields, never reports them.
        /// </summary>
        public readonly static byte[] AUTHENTICATION_DISCOVERY_REQUEST_CODE = { 0xA5, 0xC3, 0x5B };
        public readonly static byte[] AUTHENTICATION_DISCOVERY_REPLY_CODE = { 0x5B, 0x3C, 0xA5 };

        public readonly static byte[] AUTHENTICATION_PENDINGFILES_REQUEST_CODE = { 0xA5, 0xC3, 0x5D };
        public readonly static byte[] AUTHENTICATION_PENDINGFILES_REPLY_CODE = { 0x5D, 0x3C, 0xA5 };

        /// <summary>
        /// From run-time status onward, each response code is its request plus 16 (97 → 113, 110 →
        /// 126). The code never computes this; pairs are resolved only through m_messageDictionary.
        /// </summary>
        public const byte RESPONSE_EQUIPMENT_STATUS = 112;
        public const byte RESPONSE_RUN_TIME_STATUS = 113;
        public const byte RESPONSE_FIRMWARE_STATUS = 114;
        public const byte RESPONSE_DYE_CONFIGURATION_STATUS = 115;
        public const byte RESPONSE_INSTRUMENT_AVAILABLE_STATUS = 116;
        public const byte RESPONSE_INSTRUMENT_IDENTIFICATION = 117;
        public const byte RESPONSE_THERMAL_VERIFICATION_STATUS = 118;
        public const byte RESPONSE_INSTRUMENT_USE_STATUS = 119;
        public const byte RESPONSE_ESTIMATED_RUN_TIME = 120;
        public const byte RESPONSE_INSTRUMENT_CONNECTION_STATUS = 121;
        public const byte RESPONSE_WELLS_TYPE = 122;
        public const byte RESPONSE_PRIMED_USER = 123;
        public const byte RESPONSE_FTP_FILE = 124;
        public const byte RESPONSE_RUNNING_FILENAME = 125;
        public const byte RESPONSE_MONITORED_USER = 126;

        /// <summary>
        /// Command codes. Those registered in m_messageDictionary map to MSGID_NULL, meaning no
        /// response ID is expected.
        /// </summary>
        public const byte MSGID_COMMAND_RUN = 64;
        public const byte MSGID_COMMAND_STOP = 65;
        public const byte MSGID_COMMAND_PAUSE = 66;
        public const byte MSGID_COMMAND_LOCK_DATA = 67;
        public const byte MSGID_COMMAND_UNLOCK_DATA = 68;
        public const byte MSGID_COMMAND_LOAD_UNLOAD = 69;
        public const byte MSGID_COMMAND_RESET_ERROR = 70;
        public const byte MSGID_COMMAND_THERMAL_STATUS_REPORTING_ON_OFF = 71;
        public const byte MSGID_COMMAND_SERVICE = 72;
        public const byte MSGID_COMMAND_DISCONNECT = 73;

        /// <summary>
        /// Same value as REQUEST_RUN_TIME_STATUS (97), so GetCodeName(97) may return either name.
        /// </summary>
        public const byte RUN_TIME_STATUS_REQUEST_CODE = 97;

        /// <summary>
        /// Its boxed value is a ushort, so GetCodeName's byte test excludes it.
        /// </summary>
        public const ushort DISCOVERY_TIMEOUT = 3000;


        /// <summary>
        /// Request-to-response table. Keys must be unique: the initializer calls Add, so a repeated
        /// key throws while the type initializes, and every later use of the class then fails with
        /// TypeInitializationException. A request missing from the table, such as
        /// REQUEST_RUNNING_FILENAME or REQUEST_MONITORED_USER, behaves the same as one mapped to
        /// MSGID_NULL. Values are not unique, since many keys map to MSGID_NULL.
        /// </summary>
        private static Dictionary<byte, byte> m_messageDictionary = new Dictionary<byte, byte>()
        {
            { CommunicatorConfiguration.REQUEST_RUN_TIME_STATUS, CommunicatorConfiguration.RESPONSE_RUN_TIME_STATUS },
            { CommunicatorConfiguration.REQUEST_FIRMWARE_STATUS, CommunicatorConfiguration.RESPONSE_FIRMWARE_STATUS },
            { CommunicatorConfiguration.REQUEST_DYE_CONFIGURATION_STATUS, CommunicatorConfiguration.RESPONSE_DYE_CONFIGURATION_STATUS },
            { CommunicatorConfiguration.REQUEST_INSTRUMENT_AVAILABLE_STATUS, CommunicatorConfiguration.RESPONSE_INSTRUMENT_AVAILABLE_STATUS },
            { CommunicatorConfiguration.REQUEST_INSTRUMENT_IDENTIFICATION, CommunicatorConfiguration.RESPONSE_INSTRUMENT_IDENTIFICATION },
            { CommunicatorConfiguration.REQUEST_THERMAL_VERIFICATION_STATUS, CommunicatorConfiguration.RESPONSE_THERMAL_VERIFICATION_STATUS },
            { CommunicatorConfiguration.REQUEST_INSTRUMENT_USE_STATUS, CommunicatorConfiguration.RESPONSE_INSTRUMENT_USE_STATUS },
            { CommunicatorConfiguration.REQUEST_ESTIMATED_RUN_TIME, CommunicatorConfiguration.RESPONSE_ESTIMATED_RUN_TIME },
            { CommunicatorConfiguration.REQUEST_INSTRUMENT_CONNECTION_STATUS, CommunicatorConfiguration.RESPONSE_INSTRUMENT_CONNECTION_STATUS },
            { CommunicatorConfiguration.REQUEST_WELLS_TYPE, CommunicatorConfiguration.RESPONSE_WELLS_TYPE },
            { CommunicatorConfiguration.REQUEST_PRIMED_USER, CommunicatorConfiguration.RESPONSE_PRIMED_USER },
            { CommunicatorConfiguration.REQUEST_FTP_FILE, CommunicatorConfiguration.RESPONSE_FTP_FILE },
            { CommunicatorConfiguration.MSGID_FTP_ENABLED_REQUEST, CommunicatorConfiguration.MSGID_FTP_ENABLED_RESPONSE },
            { CommunicatorConfiguration.MSGID_USER_LOGIN_REQUEST, CommunicatorConfiguration.MSGID_USER_LOGIN_RESPONSE },
            { CommunicatorConfiguration.MSGID_CFR_USER_LOGIN_REQUEST, CommunicatorConfiguration.MSGID_CFR_USER_LOGIN_RESPONSE },
            { CommunicatorConfiguration.MSGID_INSTRUMENT_CAPTURE, CommunicatorConfiguration.MSGID_INSTRUMENT_CAPTURE_RELEASE_CONFIRMATION },
            { CommunicatorConfiguration.MSGID_SEND_CONFIGURATION, CommunicatorConfiguration.MSGID_NULL},
            { CommunicatorConfiguration.MSGID_COMMAND_STOP, CommunicatorConfiguration.MSGID_NULL},
            { CommunicatorConfiguration.MSGID_COMMAND_DISCONNECT, CommunicatorConfiguration.MSGID_NULL},
            { CommunicatorConfiguration.MSGID_COMMAND_RUN, CommunicatorConfiguration.MSGID_NULL},
            { CommunicatorConfiguration.MSGID_COMMAND_PAUSE, CommunicatorConfiguration.MSGID_NULL},
            { CommunicatorConfiguration.MSGID_COMMAND_LOCK_DATA, CommunicatorConfiguration.MSGID_NULL},
            { CommunicatorConfiguration.MSGID_COMMAND_UNLOCK_DATA, CommunicatorConfiguration.MSGID_NULL},
            { CommunicatorConfiguration.MSGID_COMMAND_LOAD_UNLOAD, CommunicatorConfiguration.MSGID_NULL},
            { CommunicatorConfiguration.MSGID_COMMAND_RESET_ERROR, CommunicatorConfiguration.MSGID_NULL},
            { CommunicatorConfiguration.MSGID_COMMAND_THERMAL_STATUS_REPORTING_ON_OFF, CommunicatorConfiguration.MSGID_NULL},
            { CommunicatorConfiguration.MSGID_COMMAND_SERVICE, CommunicatorConfiguration.MSGID_NULL},
            { CommunicatorConfiguration.MSGID_COPY_DELETE_FILE, CommunicatorConfiguration.MSGID_COPY_DELETE_FILE_RESPONSE }
        };

        /// <summary>
        /// Returns the name of a public constant whose value equals code, or null when none
        /// matches.
        /// </summary>
        public static string GetCodeName(byte code)
        {
            var fields = typeof(CommunicatorConfiguration).GetFields(BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Static);
            // IsLiteral keeps only const fields. The "is byte" test drops constants of other types
            // before the unboxing cast, which would otherwise throw. For a value shared by several
            // constants, the name returned depends on the order in which reflection lists the
            // fields. Example: GetCodeName(241) returns "MSGID_RTS_OK_CODE", and GetCodeName(1)
            // returns null.
            return fields.Where(c => c.IsLiteral).Where(c => c.GetValue(null) is byte && (byte)c.GetValue(null) == code).Select(c => c.Name).FirstOrDefault();
        }

        /// <summary>
        /// Example: GetResponseID(98) returns 114 (RESPONSE_FIRMWARE_STATUS). GetResponseID(64)
        /// returns 0 because MSGID_COMMAND_RUN maps to MSGID_NULL, and an unregistered code such as
        /// 109 also returns 0, so callers cannot tell the two cases apart.
        /// </summary>
        public static byte GetResponseID(byte requestId)
        {
            if (m_messageDictionary.ContainsKey(requestId))
            {
                return m_messageDictionary[requestId];
            }
            return MSGID_NULL;
        }

        /// <summary>
        /// Reverse lookup by a linear scan over the table, returning the first key in enumeration
        /// order whose value matches. Example: GetRequestID(150) returns 148
        /// (MSGID_INSTRUMENT_CAPTURE), since MSGID_INSTRUMENT_RELEASE is not registered.
        /// GetRequestID(0) returns one of the many commands mapped to MSGID_NULL rather than
        /// signalling "not found".
        /// </summary>
        public static byte GetRequestID(byte responseID)
        {
            foreach (KeyValuePair<byte, byte> pair in m_messageDictionary)
            {
                if (pair.Value == responseID)
                {
                    return pair.Key;
                }
            }
            // Reached when no entry has this response as its value.
            return MSGID_NULL;
        }
    }
}
