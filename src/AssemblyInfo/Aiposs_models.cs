/*
 * Declares LED, trigger, heartbeat and serial-port settings as int-backed enums numbered from
 * zero, plus TS_UART_T, which groups a 32-byte buffer with the five serial settings in a
 * byte-packed layout for marshaling to native code.
 */
using System.Runtime.InteropServices;

namespace AssemblyInfo
{
    public enum DB_LED_STATE_E
    {
        DB_LED_S_NORMAL =   0,
        DB_LED_S_ALWAYS_OFF,
        DB_LED_S_ALWAYS_ON
    }

    public enum DB_TRIGGER_MODE_E
    {
        DB_TRIGGER_M_LEVEL = 0,
        DB_TRIGGER_M_PULSE,       
        DB_TRIGGER_M_CONTINUOUS,
        DB_TRIGGER_M_AUTOSENS
    }

    /// <summary>
    /// Has no access modifier, so it is internal and usable only inside this assembly.
    /// </summary>
    enum DB_HEARTBEAT_TYPE_E
    {
        DB_HEARTBEAT_T_DISABLE = 0,
        DB_HEARTBEAT_T_NOT_ACK,
        DB_HEARTBEAT_T_NEED_ACK
    }
    
    public enum TS_UART_BAUDRATE_E
    {
        TS_BAUD_300 = 0,
        TS_BAUD_600,
        TS_BAUD_1200,
        TS_BAUD_2400,
        TS_BAUD_4800,
        TS_BAUD_9600,
        TS_BAUD_14400,
        TS_BAUD_19200,
        TS_BAUD_38400,
        TS_BAUD_57600,
        TS_BAUD_115200,
        TS_BAUD_128000,
        TS_BAUD_192000,
        TS_BAUD_256000,
        /// <summary>
        /// Each MAX member follows the last real value, so it equals the count of values before it;
        /// here 14.
        /// </summary>
        TS_BAUD_MAX,
    }

    public enum TS_UART_DATA_BITS_E
    {
        TS_DATA_BITS_5 = 0,
        TS_DATA_BITS_6,
        TS_DATA_BITS_7,
        TS_DATA_BITS_8,
        TS_DATA_BITS_MAX,
    };

    public enum TS_UART_STOP_BITS_E
    {
        TS_STOP_BITS_1 = 0,
        TS_STOP_BITS_1_5,
        TS_STOP_BITS_2,
        TS_STOP_BITS_MAX,
    }

    public enum TS_UART_PARITY_BITS_E
    {
        TS_PARITY_BITS_NONE = 0,
        TS_PARITY_BITS_ODD,
        TS_PARITY_BITS_EVEN,
        TS_PARITY_BITS_MARK,
        TS_PARITY_BITS_SPACE,
        TS_PARITY_BITS_MAX,
    }

    public enum TS_UART_FLOW_CTL_E
    {
        TS_FW_NONE = 0,
        TS_FW_HARDWARE,
        TS_FW_SOFTWARE,
        TS_FW_MAX,
    }

    /// <summary>
    /// Sequential layout with Pack=1 keeps fields in declared order with no padding: 32 bytes of
    /// ucCom plus five 4-byte int enums gives a 52-byte native size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TS_UART_T
    {
        /// <summary>
        /// ByValArray stores the array inline as exactly 32 bytes rather than as a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] ucCom;

        /// <summary>
        /// Holds the enum ordinal, not the rate itself: TS_BAUD_9600 is marshaled as 5.
        /// </summary>
        public TS_UART_BAUDRATE_E eBaudrate;
        
        public TS_UART_DATA_BITS_E eDataBits;

        public TS_UART_STOP_BITS_E eStopBits;
        
        public TS_UART_PARITY_BITS_E eParityBits;
        
        public TS_UART_FLOW_CTL_E eFlowCtl;
    };
}
