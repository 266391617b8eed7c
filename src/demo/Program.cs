/*
 * Runs a console test menu for a barcode scanner reached through a native UART library. Main reads
 * the library version, registers two callbacks, reads the port settings line by line with
 * defaults, and then initialises the library and opens the port. A loop then reads one command per
 * line and calls one library function per command. MenuInput, installed as the console input,
 * makes the characters typed after the command key the first input that command reads. Data
 * reaching the decode callback is printed with a running count, and q or the end of input closes
 * the port and releases the library.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace demo
{
    /// <summary>
    /// Everything here is static: the native entry points, the two callback delegates and the
    /// fields that hold them, the decode counter, and the menu in Main.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Cdecl delegate type for the decode callback. Because of SizeConst, the callback receives
        /// an 8192-byte managed array whatever uiBufLen is, so uiBufLen is what tells the real data
        /// apart from the padding.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int tx_scanner_decode_data_cb_fun(Byte ucCodeType,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 1024 * 8)]
            Byte[] pBuf, int uiBufLen);
        /// <summary>
        /// Counts decode callbacks for the whole life of the process. It is never reset, so the
        /// numbering keeps going across decode start and stop commands.
        /// </summary>
        private static int s_uiDecodeCnt = 0;
        /// <summary>
        /// Decode callback the library calls with a code type byte, the data buffer and its length.
        /// It turns the data into a string and prints one numbered line per call.
        /// </summary>
        private static int tx_scanner_sdk_decode_data_cb(Byte ucCodeType, Byte[] pBuf, int uiBufLen)
        {
            // Decodes only the uiBufLen reported bytes, not the rest of the 8192-byte marshalled
            // buffer, with the system ANSI code page, so non-ASCII barcode content is shown
            // according to the local Windows settings.
            string buf = Encoding.Default.GetString(pBuf, 0, uiBufLen);

            // The pre-increment makes the first printed number 1. Each line shows the count, the
            // raw code type byte, the length and the text, for example [1][3]len:5,data:12345.
            Console.WriteLine("[{0}][{1}]len:{2},data:{3}", ++s_uiDecodeCnt, ucCodeType, uiBufLen, buf);
            // The value returned to the library is always 0.
            return 0;
        }

        /// <summary>
        /// Cdecl delegate type for the communication state callback, which takes a single state
        /// byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void tx_scanner_comm_state_cb_fun(Byte ucState);
        /// <summary>
        /// Prints the raw state byte exactly as the library passes it, with no mapping to names.
        /// </summary>
        private static void tx_scanner_sdk_comm_state_cb(Byte ucState)
        {           
            // The value is written as a plain number. Its meaning depends on the library's state
            // codes, which this code does not interpret.
            Console.WriteLine("scanner comm state:{0}", ucState);
        }

        /// <summary>
        /// The delegate is held in a static field so that it stays reachable for as long as the
        /// process runs. If the garbage collector reclaimed it, the function pointer held by the
        /// native library would no longer point at valid code.
        /// </summary>
        private static tx_scanner_decode_data_cb_fun s_fDecodeDataCb;
        /// <summary>
        /// Held static for the same reason as the decode delegate: the native side keeps the
        /// pointer it was given at registration.
        /// </summary>
        private static tx_scanner_comm_state_cb_fun s_fCommStateCb;
        //1.初始化底层相关资源
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_init", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_init();
        
        //反初始化底层相关资源
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_deinit", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_deinit();
        
        //打开uart通信接口
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_uart_open", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_uart_open(AssemblyInfo.TS_UART_T tUart);

        //关闭uart通信接口
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_uart_close", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_uart_close();

        //获取SDK版本信息
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_get_version", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_get_version(Byte [] pVer, Byte ucVerLen);

        //注册译码数据回调函数
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_decode_data_fun_register", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_decode_data_fun_register(tx_scanner_decode_data_cb_fun fDataFun);

        //注册通信状态回调函数
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_comm_state_fun_register", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_comm_state_fun_register(tx_scanner_comm_state_cb_fun fStateFun);

        //获取扫描器版本信息
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_get_version_info", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_get_version_info(byte[] pVerInfo, int iVerInfoLen);

        //获取扫描器产品信息
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_get_all_product_info", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_get_all_product_info(byte[] pProInfo, int iProInfoLen);

        //开始译码
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_decode_start", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_decode_start();

        //终止译码
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_decode_stop", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_decode_stop();

        //无超时时间译码
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_no_time_decode_start", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_no_time_decode_start();

        //设置扫描器触发模式
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_set_trigger_mode", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_set_trigger_mode(AssemblyInfo.DB_TRIGGER_MODE_E eMode, Byte isSaveParam);

        //获取扫描器触发模式
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_get_trigger_mode", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_get_trigger_mode();

        //设置灯光状态
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_set_light_state", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_set_light_state(AssemblyInfo.DB_LED_STATE_E eLedState, Byte isSaveParam);

        //获取灯光状态
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_get_light_state", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_get_light_state();

        //设置前缀使能状态
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_set_en_prefix", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_set_en_prefix(Byte ucEnable, Byte isSaveParam);

        //获取前缀使能状态
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_get_en_prefix", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_get_en_prefix();

        //设置前缀
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_set_prefix", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_set_prefix(byte[] pData, byte ucDataLen, Byte isSaveParam);

        //获取前缀
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_get_prefix", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_get_prefix(byte[] pData, byte ucDataLen);

        //设置后缀使能状态
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_set_en_suffix", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_set_en_suffix(Byte ucEnable, Byte isSaveParam);

        //获取后缀使能状态
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_get_en_suffix", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_get_en_suffix();

        //设置后缀
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_set_suffix", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_set_suffix(byte[] pData, byte ucDataLen, Byte isSaveParam);

        //获取后缀
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_get_suffix", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_get_suffix(byte[] pData, byte ucDataLen);

        //设置对焦状态
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_set_focus_state", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_set_focus_state(AssemblyInfo.DB_LED_STATE_E eLedState, Byte isSaveParam);

        //获取对焦状态
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_get_focus_state", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_get_focus_state();

        //设置单次扫描时间
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_set_once_scan_time", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_set_once_scan_time(int usTimeMs, Byte isSaveParam);

        //获取单次扫描时间
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_get_once_scan_time", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_get_once_scan_time();

        //设置蜂鸣器音量大小
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_set_beep_volume", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_set_beep_volume(Byte ucVol, Byte isSaveParam);

        //获取蜂鸣器音量大小
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_get_beep_volume", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_get_beep_volume();

        //设置心跳类型
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_set_heartbeat_type", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_set_heartbeat_type(AssemblyInfo.DB_HEARTBEAT_TYPE_E eType, Byte isSaveParam);

        //获取心跳类型
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_get_heartbeat_type", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_get_heartbeat_type();

        //复位
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_reset", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_reset();

        //控制扫描器开关
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_scan_sw", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_scan_sw(Byte ucEnable);

        //设置码制开关
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_cmd_setcode_sw", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_cmd_setcode_sw(Byte ucEnable, Byte isSaveParam);

        //设置心跳间隔
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_set_heartbeat_gap_time", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_set_heartbeat_gap_time(int uiTimeMs, Byte isSaveParam);

        //获取心跳间隔值
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_get_heartbeat_gap_time", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_get_heartbeat_gap_time();

        //设置心跳应答等待时间
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_set_heartbeat_wait_ack_time", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_set_heartbeat_wait_ack_time(int uiTimeMs, Byte isSaveParam);

        //获取心跳应答等待时间
        [DllImport(@"..\..\..\..\..\lib\tx_windows_uart.dll", EntryPoint = "tx_scanner_get_heartbeat_wait_ack_time", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tx_scanner_get_heartbeat_wait_ack_time();

        /// <summary>
        /// The menu's console input. What followed the command key on its line is read first, so a
        /// command and its digits on one line (f01, u1000) read as the key alone followed by them.
        /// </summary>
        private sealed class MenuInput : TextReader
        {
            /// <summary>
            /// The reader this one wraps, which Main sets to the original Console.In before it
            /// installs the wrapper.
            /// </summary>
            private readonly TextReader m_input;
            /// <summary>
            /// Characters still pending from the current command line. The menu loop sets this
            /// field, and Read and ReadLine use it up before they touch m_input.
            /// </summary>
            public string strRest = "";

            /// <summary>
            /// Only stores the wrapped reader. strRest starts empty, so the wrapper reads straight
            /// through until the loop fills it.
            /// </summary>
            public MenuInput(TextReader input)
            {
                // The wrapper does not own this reader and never disposes of it.
                m_input = input;
            }

            /// <summary>
            /// Returns the next pending character, or the next console character when nothing is
            /// pending. With strRest "01", two calls return '0' and '1', leave strRest empty, and
            /// the next call goes to the console.
            /// </summary>
            public override int Read()
            {
                // When nothing is pending, the result of the wrapped reader, including its
                // end-of-input value, is passed through unchanged.
                if (strRest.Length == 0)
                    return m_input.Read();
                // The char widens to its UTF-16 code, which matches what TextReader.Read returns
                // for the same character.
                int c = strRest[0];
                // Dropping the consumed character lets the next Read or ReadLine continue from the
                // following one.
                strRest = strRest.Substring(1);
                return c;
            }

            /// <summary>
            /// Returns all pending characters as one line and empties strRest, or reads a real
            /// console line when nothing is pending. After "u1000" this returns "1000" without
            /// waiting for the user.
            /// </summary>
            public override string ReadLine()
            {
                // A console line is read only when nothing is pending. Pending text and console
                // input are therefore never joined into one line.
                if (strRest.Length == 0)
                    return m_input.ReadLine();
                // The pending text is returned even if it is a single character, because the line
                // end was already removed when the command line was read.
                string line = strRest;
                // Clearing strRest makes the next read go to the console, where a command's save
                // flag typed on a separate line is found.
                strRest = "";
                return line;
            }
        }

        /// <summary>
        /// Reads the port settings, initialises the library, opens the port, then runs a
        /// one-command-per-line menu until q is entered or the input ends.
        /// </summary>
        static void Main(string[] args)
        {
            // Holds each library call's result. In this menu a negative value is reported as a
            // failure, and non-negative values from the get calls are printed as they are.
            int ret;

            // Two parameters of the current command, each taken from a digit character by
            // subtracting the code of '0'.
            byte ucValue, isSave;

            // Numeric parameter of the u, 4 and 6 commands, parsed from the rest of the command
            // line.
            uint uiValue;
            
            // Receives the library version text. Its length is passed to the library as a byte,
            // and 128 fits in that byte.
            byte[] pVersion = new byte[128];
            // Receives the scanner version text for command d. It is reused on every d command
            // without being cleared, and only the first ret bytes are decoded.
            byte[] appVersion = new byte[128];
            // Receives the product information for command e. Only the first ret bytes are turned
            // into text.
            byte[] pProduct = new byte[512];
            // Scratch buffer shared by the get prefix and get suffix commands. It is cleared
            // before each of those calls.
            byte[] pTmpAddStr = new byte[128];
            string inputStr;

            // Stays null when the library reports no version bytes, so the banner then prints an
            // empty version.
            string version = null;
            int i = 0;
            // Serial settings sent to the library by tx_scanner_uart_open. Each field below is set
            // to a default first and then replaced if the user enters a value.
            AssemblyInfo.TS_UART_T tUart = new AssemblyInfo.TS_UART_T();
            // The return value is taken as the number of version bytes written. For example, ret =
            // 5 decodes bytes 0 to 4 of pVersion.
            ret = tx_scanner_get_version(pVersion, (byte)pVersion.Length);
            // When ret is 0 or negative nothing is decoded, so a failed call and an empty version
            // look the same in the banner.
            if (ret > 0)
                version = Encoding.Default.GetString(pVersion, 0, ret);
            Console.WriteLine("windows c# uart demo ver:{0}", version);

            //注册译码数据回调函数
            s_fDecodeDataCb = tx_scanner_sdk_decode_data_cb;
            // Registration happens before tx_scanner_init and before the port is opened. The
            // registration results are not checked.
            tx_scanner_decode_data_fun_register(s_fDecodeDataCb);

            //注册通信状态回调函数
            s_fCommStateCb = tx_scanner_sdk_comm_state_cb;
            // The state callback is registered the same way and its result is likewise ignored.
            tx_scanner_comm_state_fun_register(s_fCommStateCb);

            //打开串口: 初始化为Com3,115200,(8-bit),(1-bit),(NONE)
            tUart.ucCom = new byte[32];
            // Only the first four bytes are set. The other 28 bytes of the new array stay zero, so
            // "COM3" is followed by zero bytes.
            tUart.ucCom[0] = (byte)'C';
            tUart.ucCom[1] = (byte)'O';
            tUart.ucCom[2] = (byte)'M';
            // These four writes are the default port name, which is used when the next input line
            // is empty.
            tUart.ucCom[3] = (byte)'3';

            Console.WriteLine("Enter the configuration parameters. By default, press Enter");
            Console.WriteLine("Please enter serial port number(default:COM3)");

            // This and each later prompt reads exactly one line. The answers must be entered in
            // prompt order: port, baud rate, data bits, stop bits, parity, flow control.
            inputStr = Console.ReadLine();
            // An empty line keeps the COM3 default. A null line at the end of input is treated the
            // same way.
            if (!string.IsNullOrEmpty(inputStr))
            {
                // A fresh zeroed array replaces the default, so no characters of "COM3" remain
                // after a shorter name.
                tUart.ucCom = new byte[32];
                // Each character is copied as its low byte. "COM12" fills bytes 0 to 4, and byte 5
                // onwards stays zero.
                for (i=0; i< inputStr.Length;i++)
                {
                    tUart.ucCom[i] = (byte)inputStr[i];
                }
            }

            // The default is set before the prompt so that an empty answer keeps 115200, which the
            // list below shows as index 10.
            tUart.eBaudrate = AssemblyInfo.TS_UART_BAUDRATE_E.TS_BAUD_115200;
            Console.WriteLine("Please enter baud rate 0-13(default 10:115200)");
            Console.WriteLine("0:300");
            Console.WriteLine("1:600");
            Console.WriteLine("2:1200");
            Console.WriteLine("3:2400");
            Console.WriteLine("4:4800");
            Console.WriteLine("5:9600");
            Console.WriteLine("6:14400");
            Console.WriteLine("7:19200");
            Console.WriteLine("8:38400");
            Console.WriteLine("9:57600");
            Console.WriteLine("10:115200");
            Console.WriteLine("11:128000");
            Console.WriteLine("12:192000");
            Console.WriteLine("13:256000");
            inputStr = Console.ReadLine();
            // Any non-empty line is parsed. The entered number is cast straight to the enum, so
            // the index shown in the list is the value passed to the library.
            if (!string.IsNullOrEmpty(inputStr) && !inputStr.Contains(Environment.NewLine))
            {
                int tmpValue;
                // If parsing fails, tmpValue becomes 0, and the cast then gives the value listed
                // as 0, which is 300.
                int.TryParse(inputStr, out tmpValue);
                // For example, input "9" gives the enum value 9, which the list shows as 57600.
                tUart.eBaudrate = (AssemblyInfo.TS_UART_BAUDRATE_E)tmpValue;
            }

            // The default of 8 bits is kept on an empty answer. Input "2" selects the value listed
            // as 7-bit.
            tUart.eDataBits = AssemblyInfo.TS_UART_DATA_BITS_E.TS_DATA_BITS_8;
            Console.WriteLine("Please enter data bits 0-3(default 3:8-bit),(0:5-bit)(1:6-bit)(2:7-bit)(3:8-bit)");
            inputStr = Console.ReadLine();
            if (!string.IsNullOrEmpty(inputStr) && !inputStr.Contains(Environment.NewLine))
            {
                int tmpValue;
                int.TryParse(inputStr, out tmpValue);
                // The number is cast without any range check, the same as for the baud rate.
                tUart.eDataBits = (AssemblyInfo.TS_UART_DATA_BITS_E)tmpValue;
            }
            // The default of one stop bit is kept on an empty answer. The prompt lists 0, 1 and 2.
            tUart.eStopBits = AssemblyInfo.TS_UART_STOP_BITS_E.TS_STOP_BITS_1;
            Console.WriteLine("Please enter the stop bit 0-2(default 0:1-bit),(0:1-bit)(1:1.5-bit)(2:2-bit)");
            inputStr = Console.ReadLine();
            if (!string.IsNullOrEmpty(inputStr) && !inputStr.Contains(Environment.NewLine))
            {
                int tmpValue;
                int.TryParse(inputStr, out tmpValue);
                tUart.eStopBits = (AssemblyInfo.TS_UART_STOP_BITS_E)tmpValue;
            }
            // The default of no parity is kept on an empty answer. The prompt text offers values
            // from 0 to 4.
            tUart.eParityBits = AssemblyInfo.TS_UART_PARITY_BITS_E.TS_PARITY_BITS_NONE;
            Console.WriteLine("Please enter a check digit 0-3(default 0:NONE),(0:NONE)(1:ODD)(2:EVEN)(3:MARK)(4:SPACE)");
            inputStr = Console.ReadLine();
            if (!string.IsNullOrEmpty(inputStr) && !inputStr.Contains(Environment.NewLine))
            {
                int tmpValue;
                int.TryParse(inputStr, out tmpValue);
                // Text that does not parse becomes 0, which the prompt lists as NONE.
                tUart.eParityBits = (AssemblyInfo.TS_UART_PARITY_BITS_E)tmpValue;
            }
            // This default is overwritten below whatever the input is, because the parse result is
            // always assigned.
            tUart.eFlowCtl = AssemblyInfo.TS_UART_FLOW_CTL_E.TS_FW_NONE;
            Console.WriteLine("Please enter a control flow 0-2(default 0:FW_NONE)(0:FW_NONE,1:HARDWARE,2:SOFTWARE)");
            inputStr = Console.ReadLine();
            int flowCtlValue;
            // An empty line, a null line or non-numeric text makes TryParse return false and
            // leaves 0, which the prompt lists as FW_NONE. So the default holds even though no
            // empty check is made here.
            int.TryParse(inputStr, out flowCtlValue);
            // For example, input "1" selects the value listed as HARDWARE.
            tUart.eFlowCtl = (AssemblyInfo.TS_UART_FLOW_CTL_E)flowCtlValue;

            Console.WriteLine("******************************************************");
            // A failed init is only reported. The port open and the menu still run afterwards.
            ret = tx_scanner_init();
            if (ret < 0)
            {
                Console.Write("tx_scanner_init fail!!!\r\n");
            }

            // The settings structure is passed as it was built above. A failed open is reported,
            // and the menu is shown anyway.
            ret = tx_scanner_uart_open(tUart);
            if (ret < 0)
            {
                Console.Write("tx_scanner_uart_open fail!!!\r\n");
            }

            // The menu text below is help only. The switch in the loop is what decides which keys
            // work.
            Console.Write("******************************************************\r\n");
            Console.Write("a:start decode\r\n");
            Console.Write("b:stop decode\r\n");
            Console.Write("c:no time decode start\r\n");
            Console.Write("d:get version info\r\n");
            Console.Write("e:get product info\r\n");
            // Examples such as f01 work because MenuInput hands the "01" after the key to the two
            // Console.Read calls of that command.
            Console.Write("f:set trigger mode; 0:LEVEL,1:PULSE,2:CONTINUOUS,3:AUTOSENS; save:0:no,1:yes.(eg:f01)\r\n");
            Console.Write("g:get trigger mode\r\n");
            Console.Write("h:set light LED; 0:working light,1:always off,2:always on; save:0:no,1:yes.(eg:h01)\r\n");
            Console.Write("i:get light LED\r\n");
            Console.Write("j:set prefix state; 0:OFF prefix,1:ON prefix; save:0:no,1:yes.(eg:j01)\r\n");
            Console.Write("k:get prefix state\r\n");
            Console.Write("l:set prefix parm;prefix by default:ABC(eg:l0)\r\n");
            Console.Write("m:get prefix\r\n");
            Console.Write("n:set suffix state; 0:OFF suffix,1:ON suffix; save:0:no,1:yes.(eg:n01)\r\n");
            Console.Write("o:get suffix state\r\n");
            Console.Write("p:set suffix parm;suffix by default:CBA(eg:p0)\r\n");
            Console.Write("r:get suffix\r\n");
            Console.Write("s:set light focus; 0:working light,1:always off,2:always on; save:0:no,1:yes.(eg:s01)\r\n");
            Console.Write("t:get light focus\r\n");
            // The number goes on the command line, and the save digit is read from the next
            // console input, as in u1000 then 1.
            Console.Write("u:set once scan time; from 0 to 65535ms; 0 indicates that there is no time limit; save:0:no,1:yes.(eg:u1000)+Enter+(eg:1)\r\n");
            Console.Write("v:get once scan time\r\n");
            Console.Write("w:set beep volume; from 0 to 100, 0: Silent; save:0:no,1:yes.(eg:w50)+Enter+(eg:1)\r\n");
            Console.Write("x:get beep volume\r\n");
            Console.Write("y:reset\r\n");
            Console.Write("z:scan switch; 0:OFF, 1:ON\r\n");          
            Console.Write("1:setcode switch; 0:OFF, 1:ON; save:0:no,1:yes.(eg:101)\r\n");      
            Console.Write("2:set heartbeat; 0:Default,1:No need for ACK,2:need for ACK; save:0:no,1:yes.(eg:201)\r\n");          
            Console.Write("3:get heartbeat\r\n");
            // As with u, the value follows the key on the same line, and the save digit comes on
            // the next input.
            Console.Write("4:set heartbeat gap time; from 0 to 2147483648ms; save:0:no,1:yes.(eg:41000)+Enter+(eg:1)\r\n");
            Console.Write("5:get heartbeat gap time\r\n");
            Console.Write("6:set heartbeat wait ack time; from 0 to 2147483648ms; save:0:no,1:yes.(eg:61000)+Enter+(eg:1)\r\n");
            Console.Write("7:get heartbeat wait ack time\r\n");                        
            Console.Write("q:quit\r\n");
            Console.Write("******************************************************\r\n");
            // Wraps the current console input so that text left over from a command line is read
            // before any new console input.
            MenuInput menuInput = new MenuInput(Console.In);
            // From here on, Console.Read and Console.ReadLine in the loop go through menuInput.
            Console.SetIn(menuInput);
            // The loop has only one exit, the return in the q and null case.
            while (true)
            {
                // Each command is read as a whole line, and its first character picks the case;
                // the rest of the line is what the command reads first. Upper and lower case
                // letters share a branch. An empty line or an unknown key falls through and the
                // loop waits for the next line. The end of input quits, as q does.
                menuInput.strRest = "";
                // strRest was just cleared, so this reads a fresh console line. Leftover
                // characters such as the "2" of "f012" are dropped here instead of being read as
                // input.
                inputStr = Console.ReadLine();
                // A line of one character leaves strRest empty. Its parameters then come from the
                // console as new input.
                if (inputStr != null && inputStr.Length > 1)
                {
                    // For "f01", strRest becomes "01" and inputStr becomes "f".
                    menuInput.strRest = inputStr.Substring(1);
                    // Only the first character selects the case. For example, "ab" runs command a,
                    // and the "b" left in strRest is then discarded by the next pass of the loop.
                    inputStr = inputStr.Substring(0, 1);
                }
                // Both letter cases share a case. A null line at the end of input reaches the quit
                // case, and an empty line matches nothing.
                switch(inputStr)
                {
                    case "A":
                    case "a":
                        // Each command without parameters makes one library call and prints either
                        // a failure or a short confirmation.
                        ret = tx_scanner_decode_start();
                        if (ret < 0)
                            Console.Write("tx_scanner_decode_start fail!!!\r\n");
                        else
                            Console.Write("start\r\n");
                        break;
                   case "B":
                   case "b":
                        ret = tx_scanner_decode_stop();
                        if (ret < 0)
                            Console.Write("tx_scanner_decode_stop fail!!!\r\n");
                        else
                            Console.Write("stop\r\n");
                        break;
                    case "C":
                    case "c":
                        ret =  tx_scanner_no_time_decode_start();
                        if (ret < 0)
                            Console.Write("tx_scanner_no_time_decode_start fail!!!\r\n");
                        else
                            Console.Write("no time start\r\n");
                        break;
                    case "D":
                    case "d":
                        // The result is taken as the number of bytes written into appVersion. A
                        // negative result prints the failure text instead.
                        ret = tx_scanner_get_version_info(appVersion, appVersion.Length);
                        if (ret < 0)
                        {
                            Console.Write("tx_scanner_get_version_info fail!!!\r\n");
                        }
                        else
                        {
                            // The same version variable as the banner is reused here. Only the
                            // first ret bytes are decoded.
                            version = Encoding.Default.GetString(appVersion, 0, ret);
                            Console.Write("{0}\r\n", version);
                        }
                        break;
                   case "E":
                   case "e":
                        // Works like d but uses the 512-byte product buffer.
                        ret = tx_scanner_get_all_product_info(pProduct, pProduct.Length);
                        if (ret < 0)
                        {
                            Console.Write("tx_scanner_get_all_product_info fail!!!\r\n");
                        }
                        else
                        {
                            version = Encoding.Default.GetString(pProduct, 0, ret);
                            Console.Write("{0}\r\n", version);
                        }
                        break;
                    case "F":
                    case "f":
                        // The two parameter characters are taken from the rest of the command line,
                        // or else from the console input that follows it, one character per Read.
                        // From the console, the line end after them stays buffered and is picked
                        // up by the next ReadLine as an empty line.
                        ucValue = (byte)Console.Read();/*读取key值*/
                        // The second digit is the save flag. It is passed to the library as the
                        // number 0 or 1, not as a character.
                        isSave = (byte)Console.Read();/*读取key值*/
                        // Subtracting 0x30, the code of '0', turns the digit '0' into 0 and the
                        // digit '3' into 3.
                        ucValue = (byte)(ucValue - 0x30);
                        isSave = (byte)(isSave - 0x30);
                        Console.Write("{0},{1}\r\n",ucValue, isSave);
                        // The digit is cast straight to the trigger mode enum. For f21, the value
                        // 2 is passed, which the menu lists as CONTINUOUS, with save 1.
                        ret = tx_scanner_set_trigger_mode((AssemblyInfo.DB_TRIGGER_MODE_E)(ucValue), isSave);
                        if (ret < 0)
                            Console.Write("tx_scanner_set_trigger_mode fail!!!\r\n");
                        break;
                    case "G":
                    case "g":
                        // The getter's return value is printed as it is, so a failure code and a
                        // valid mode are shown the same way.
                        ret = tx_scanner_get_trigger_mode();
                        Console.Write("tx_scanner_get_trigger_mode:{0}\r\n", ret);
                        break;
                    case "H":
                    case "h":
                        // Works like f. For h21, the light state value is 2, which the menu lists
                        // as always on, and save is 1.
                        ucValue = (byte)Console.Read();/*读取key值*/
                        isSave = (byte)Console.Read();/*读取key值*/
                        ucValue = (byte)(ucValue - 0x30);
                        isSave = (byte)(isSave - 0x30);
                        Console.Write("{0},{1}\r\n", ucValue, isSave);
                        // The digit is cast to the LED state enum without a range check.
                        ret = tx_scanner_set_light_state((AssemblyInfo.DB_LED_STATE_E)(ucValue), isSave);
                        if (ret < 0)
                            Console.Write("ts_scanner_set_light_state fail!!!\r\n");
                        break;
                    case "I":
                    case "i":
                        ret = tx_scanner_get_light_state();
                        Console.Write("ts_scanner_get_light_state:{0}\r\n", ret);
                        break;
                    case "J":
                    case "j":
                        // The enable digit and the save digit are passed as plain bytes. For j11,
                        // enable is 1 and save is 1.
                        ucValue = (byte)Console.Read();/*读取key值*/
                        isSave = (byte)Console.Read();/*读取key值*/
                        ucValue = (byte)(ucValue - 0x30);
                        isSave = (byte)(isSave - 0x30);
                        Console.Write("{0},{1}\r\n", ucValue, isSave);
                        ret = tx_scanner_set_en_prefix(ucValue, isSave);
                        if (ret < 0)
                            Console.Write("tx_scanner_set_prefix_state fail!!!\r\n");
                        break;
                    case "K":
                    case "k":
                        ret = tx_scanner_get_en_prefix();
                        Console.Write("tx_scanner_get_en_prefix:{0}\r\n", ret);
                        break;
                    case "L":
                    case "l":
                        // Only one digit is read here, and it is used as the save flag. For l1,
                        // the fixed prefix is set and saved.
                        ucValue = (byte)Console.Read();/*读取key值*/
                        ucValue = (byte)(ucValue - 0x30);
                        Console.Write("{0}\r\n", ucValue);
                        string strPrefix = "ABC";
                        // The ASCII encoding gives one byte per character, so strPrefix.Length
                        // equals the number of bytes passed.
                        byte[] pPrefix = System.Text.Encoding.ASCII.GetBytes(strPrefix);
                        // The length argument is 3, one byte for each of A, B and C.
                        ret = tx_scanner_set_prefix(pPrefix, (byte)strPrefix.Length, ucValue);
                        if (ret < 0)
                            Console.Write("tx_scanner_set_prefix fail!!!\r\n");
                        break;
                    case "M":
                    case "m":
                        // Clearing the buffer removes bytes left by an earlier get prefix or get
                        // suffix call that used it.
                        Array.Clear(pTmpAddStr, 0, pTmpAddStr.Length);
                        // The read length is the buffer size. Only ret is printed, not the buffer
                        // contents.
                        ret = tx_scanner_get_prefix(pTmpAddStr, (byte)pTmpAddStr.Length);                        
                        Console.Write("tx_scanner_get_prefix:{0}\r\n", ret);
                        break;
                    case "N":
                    case "n":
                        // Works like j but for the suffix enable flag. For n01, the suffix is
                        // turned off and the change is saved.
                        ucValue = (byte)Console.Read();/*读取key值*/
                        isSave = (byte)Console.Read();/*读取key值*/
                        ucValue = (byte)(ucValue - 0x30);
                        isSave = (byte)(isSave - 0x30);
                        Console.Write("{0},{1}\r\n", ucValue, isSave);
                        ret = tx_scanner_set_en_suffix(ucValue, isSave);
                        if (ret < 0)
                            Console.Write("tx_scanner_set_en_suffix fail!!!\r\n");
                        break;
                    case "O":
                    case "o":
                        ret = tx_scanner_get_en_suffix();
                        Console.Write("tx_scanner_get_en_suffix:{0}\r\n", ret);
                        break;
                    case "P":
                    case "p":
                        // As with l, the single digit is used only as the save flag.
                        ucValue = (byte)Console.Read();/*读取key值*/
                        ucValue = (byte)(ucValue - 0x30);
                        Console.Write("{0}\r\n", ucValue);
                        // The suffix is fixed to "CBA".
                        string strSuffix = "CBA";
                        byte[] pSuffix = System.Text.Encoding.ASCII.GetBytes(strSuffix);
                        // The length passed is the three ASCII bytes of "CBA".
                        ret = tx_scanner_set_suffix(pSuffix, (byte)strSuffix.Length, ucValue);
                        if (ret < 0)
                            Console.Write("tx_scanner_set_suffix fail!!!\r\n");
                        break;
                    case "R":
                    case "r":
                        // The buffer is shared with command m, so it is cleared first here too.
                        Array.Clear(pTmpAddStr, 0, pTmpAddStr.Length);
                        // Reads up to the buffer size into the cleared buffer. Only the return code
                        // is shown.
                        ret = tx_scanner_get_suffix(pTmpAddStr, (byte)pTmpAddStr.Length);
                        Console.Write("tx_scanner_get_suffix:{0}\r\n", ret);
                        break;
                    case "S":
                    case "s":
                        // Reads the same two digits as h, and the focus state is cast to the same
                        // LED state enum type.
                        ucValue = (byte)Console.Read();/*读取key值*/
                        isSave = (byte)Console.Read();/*读取key值*/
                        ucValue = (byte)(ucValue - 0x30);
                        isSave = (byte)(isSave - 0x30);
                        Console.Write("{0},{1}\r\n", ucValue, isSave);
                        ret = tx_scanner_set_focus_state((AssemblyInfo.DB_LED_STATE_E)(ucValue), isSave);
                        if (ret < 0)
                            Console.Write("tx_scanner_set_focus_state fail!!!\r\n");
                        break;
                    case "T":
                    case "t":
                        ret = tx_scanner_get_focus_state();
                        Console.Write("tx_scanner_get_focus_state:{0}\r\n", ret);
                        break;
                    case "U":
                    case "u":
                        // The text after "u" on the command line is returned as the whole line. If
                        // "u" was entered alone, a new console line is read for the value instead.
                        inputStr = Console.ReadLine();
                        // Empty, non-numeric or negative input is not parsed, and the command fails
                        // after the save flag is read.
                        ret = uint.TryParse(inputStr, out uiValue) ? 0 : -1;/*读取key值*/
                        // Reads the save digit from the console. It is the first character of the
                        // next line typed, and the line end after it stays buffered.
                        isSave = (byte)Console.Read();/*读取key值*/
                        isSave = (byte)(isSave - 0x30);
                        // The value is printed even when parsing failed. In that case TryParse has
                        // already set it to 0.
                        Console.Write("{0},{1}\r\n", uiValue, isSave);
                        if (ret == 0)
                            ret = tx_scanner_set_once_scan_time((ushort)uiValue, isSave);
                        if (ret < 0)
                            Console.Write("tx_scanner_set_suffix_state fail!!!\r\n");
                        break;
                    case "V":
                    case "v":
                        ret = tx_scanner_get_once_scan_time();
                        Console.Write("tx_scanner_get_once_scan_time:{0}\r\n", ret);
                        break;
                    case "W":
                    case "w":
                        // The volume is read as a whole line, in the same way as u reads its time.
                        inputStr = Console.ReadLine();
                        // Anything but a number in 0..255 is not parsed and fails the command. The
                        // menu range is 0..100, with 0 meaning silent.
                        ret = byte.TryParse(inputStr, out ucValue) ? 0 : -1;/*读取key值*/
                        // The save digit comes from the next console input, as in w50 then 1.
                        isSave = (byte)Console.Read();/*读取key值*/
                        isSave = (byte)(isSave - 0x30);
                        Console.Write("{0},{1}\r\n", ucValue, isSave);
                        // The library is called only when the volume parsed as a byte.
                        if (ret == 0)
                            ret = tx_scanner_set_beep_volume(ucValue, isSave);
                        if (ret < 0)
                            Console.Write("tx_scanner_set_beep_volume fail!!!\r\n");
                        break;
                    case "X":
                    case "x":
                        ret = tx_scanner_get_beep_volume();
                        Console.Write("tx_scanner_get_beep_volume:{0}\r\n", ret);
                        break;
                    case "Y":
                    case "y":
                        // No parameters are read for reset. Only the library result is reported.
                        ret = tx_scanner_reset();
                        if (ret < 0)
                            Console.Write("tx_scanner_reset fail!!!\r\n");
                        else
                            Console.Write("reset\r\n");
                        break;
                    case "Z":
                    case "z":
                        // A single digit switches scanning. For z1, the value 1 is passed, which
                        // the menu lists as ON.
                        ucValue = (byte)Console.Read();/*读取key值*/
                        ucValue = (byte)(ucValue - 0x30);
                        Console.Write("{0}\r\n", ucValue);
                        ret = tx_scanner_scan_sw(ucValue);
                        if (ret < 0)
                            Console.Write("tx_scanner_scan_sw fail!!!\r\n");
                        break;
                    case "1":
                        // Works like f with the codes switch: for 101, the switch is on and the
                        // change is saved.
                        ucValue = (byte)Console.Read();/*读取key值*/
                        isSave = (byte)Console.Read();/*读取key值*/
                        ucValue = (byte)(ucValue - 0x30);
                        isSave = (byte)(isSave - 0x30);
                        Console.Write("{0},{1}\r\n", ucValue, isSave);
                        ret = tx_scanner_cmd_setcode_sw(ucValue, isSave);
                        if (ret < 0)
                            Console.Write("tx_scanner_cmd_setcode_sw fail!!!\r\n");
                        break;
                    case "2":
                        // For 221, heartbeat type 2 is passed, which the menu lists as needing an
                        // ACK, with save 1.
                        ucValue = (byte)Console.Read();/*读取key值*/
                        isSave = (byte)Console.Read();/*读取key值*/
                        ucValue = (byte)(ucValue - 0x30);
                        isSave = (byte)(isSave - 0x30);
                        Console.Write("{0},{1}\r\n", ucValue, isSave);
                        ret = tx_scanner_set_heartbeat_type((AssemblyInfo.DB_HEARTBEAT_TYPE_E)(ucValue), isSave);
                        if (ret < 0)
                            Console.Write("tx_scanner_set_heartbeat_type fail!!!\r\n");
                        break;
                    case "3":
                        ret = tx_scanner_get_heartbeat_type();
                        Console.Write("tx_scanner_get_heartbeat_type:{0}\r\n", ret);
                        break;
                    case "4":
                        // For "41000", the key is "4" and this returns "1000". Unlike u and w,
                        // nothing is echoed before the call.
                        inputStr = Console.ReadLine();
                        // The same parse-then-call pattern as u. A failed parse gives -1, which
                        // skips the library call and prints the failure text.
                        ret = uint.TryParse(inputStr, out uiValue) ? 0 : -1;/*读取key值*/
                        isSave = (byte)Console.Read();/*读取key值*/
                        isSave = (byte)(isSave - 0x30);
                        if (ret == 0)
                            ret = tx_scanner_set_heartbeat_gap_time((int)uiValue, isSave);
                        if (ret < 0)
                            Console.Write("tx_scanner_set_heartbeat_gap_time fail!!!\r\n");
                        break;
                    case "5":
                        ret = tx_scanner_get_heartbeat_gap_time();
                        Console.Write("tx_scanner_get_heartbeat_gap_time:{0}\r\n", ret);
                        break;
                    case "6":
                        // Works the same way as command 4, but sets the time to wait for a
                        // heartbeat ACK.
                        inputStr = Console.ReadLine();
                        ret = uint.TryParse(inputStr, out uiValue) ? 0 : -1;/*读取key值*/
                        isSave = (byte)Console.Read();/*读取key值*/
                        isSave = (byte)(isSave - 0x30);
                        if (ret == 0)
                            ret = tx_scanner_set_heartbeat_wait_ack_time((int)uiValue, isSave);
                        if (ret < 0)
                            Console.Write("tx_scanner_set_heartbeat_wait_ack_time fail!!!\r\n");
                        break;
                    case "7":
                        // The result is printed as it is, as with the other getters.
                        ret = tx_scanner_get_heartbeat_wait_ack_time();
                        Console.Write("tx_scanner_get_heartbeat_wait_ack_time:{0}\r\n", ret);
                        break;                    
                    case "Q":
                    case "q":               
                    // ReadLine returns null when the input ends. That path shuts down in the same
                    // way as q, so the loop cannot spin forever on a closed input.
                    case null:
                        // Closes the port and releases the library, then leaves Main.
                        tx_scanner_uart_close();
                        // The port is closed before the library is deinitialised. The results of
                        // both calls are ignored.
                        tx_scanner_deinit();
                        // Leaving Main ends the program. The callback delegates stay referenced by
                        // their static fields until then.
                        return;
                }
            }
        }
    }
}
