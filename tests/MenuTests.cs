/*
 * Tests each menu job of the demo program through its own DemoSession, typing menu keys and values
 * on standard input, writing codes into the FIFO port and waiting for the lines that prove the
 * result. WaitFor only searches text printed after the previous wait, so waits must follow the
 * order the program prints. A test fails either by timeout, when an expected line never shows, or
 * by an assertion on the text a wait returns.
 */
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace DemoTests
{
    /// <summary>One test a menu job, through demo.exe under mono with the stand-in library.</summary>
    public class MenuTests
    {
        /// <summary>
        /// Writes a code while decoding is off, then decodes with c: the next code delivered must be
        /// number <paramref name="count"/>, and the dropped one must not show.
        /// </summary>
        static void AssertDroppedThenNext(DemoSession s, string dropped, int count)
        {
            // Decoding is off at this point, so the program's reader takes this code without
            // printing it.
            s.Scan(dropped);
            Thread.Sleep(300); // a dropped code prints nothing: give the port's reader time to take it
            s.Type("c");
            // Waiting here moves the cursor past the start line, so the next wait sees only what
            // is printed after decoding resumed.
            s.WaitFor("no time start");
            s.Scan("999");
            var seen = s.WaitFor("data:999");
            // The number counts only delivered codes. For example, in the one-code start test
            // 6901234567892 is [1], the 111 written while decoding is off is not counted, and 999
            // is [2].
            Assert.Contains($"[{count}][0]len:3,data:999", seen);
            // seen runs from the no time start line to 999, so the dropped code showing anywhere
            // after decoding resumed fails here.
            Assert.DoesNotContain(dropped, seen);
        }

        [Fact]
        public void Start_ShowsLibraryVersionAndOpensThePort()
        {
            using var s = new DemoSession();
            // \S demands at least one visible character after ver:, so an empty version string
            // fails.
            Assert.Matches(@"windows c# uart demo ver:\S", s.Startup);
            Assert.Contains("scanner comm state:1", s.Startup);
            Assert.DoesNotContain("fail!!!", s.Startup);
        }

        [Fact]
        public void Start_DefaultCom3FailsToOpenAndDeviceCommandsFail()
        {
            // With no FIFO, Enter at the port prompt picks COM3, so every device command below
            // reports failure.
            using var s = new DemoSession(fifo: false);
            Assert.Contains("tx_scanner_uart_open fail!!!", s.Startup);
            s.Type("a");
            s.WaitFor("tx_scanner_decode_start fail!!!");
            s.Type("g");
            s.WaitFor("tx_scanner_get_trigger_mode:-1");
        }

        [Fact]
        public void StartDecode_DeliversOneCodeThenEnds()
        {
            using var s = new DemoSession();
            s.Type("a");
            // Each output line is stored after a newline, so "\nstart" matches a line beginning
            // with start and not "no time start".
            s.WaitFor("\nstart");
            s.Scan("6901234567892");
            s.WaitFor("[1][0]len:13,data:6901234567892");
            AssertDroppedThenNext(s, "111", 2);
        }

        [Fact]
        public void StartDecode_EndsWithNoneAfterOnceScanTime()
        {
            using var s = new DemoSession();
            // The program echoes the two values as 100,0; the wait makes sure the setting was
            // taken before decoding starts.
            s.Type("u", "100", "0");
            s.WaitFor("100,0");
            s.Type("a");
            s.WaitFor("\nstart");
            Thread.Sleep(300); // lets the 100 ms once scan time pass with no code
            // The count is 1 because the start decode ended with no code delivered.
            AssertDroppedThenNext(s, "111", 1);
        }

        [Fact]
        public void NoTimeDecode_DeliversEveryCodeUntilStop()
        {
            using var s = new DemoSession();
            s.Type("c");
            s.WaitFor("no time start");
            s.Scan("111");
            s.WaitFor("[1][0]len:3,data:111");
            s.Scan("222");
            s.WaitFor("[2][0]len:3,data:222");
            s.Type("b");
            s.WaitFor("\nstop");
            // 111 and 222 were codes 1 and 2, so once the dropped 333 is skipped, 999 is code 3.
            AssertDroppedThenNext(s, "333", 3);
        }

        [Fact]
        public void VersionAndProductInfo_AnswerAndNameThePort()
        {
            using var s = new DemoSession();
            s.Type("d", "e");
            // The port name ends the product line, so the wait stops right after it.
            var seen = s.WaitFor(s.Port);
            Assert.DoesNotContain("fail!!!", seen);
            // The version line, then the product line that ends with the port.
            Assert.Matches(@"\n[^\n*]+\n[^\n]*" + Regex.Escape(s.Port) + "$", seen);
        }

        [Theory]
        [InlineData(new[] { "f", "21" }, "g", "tx_scanner_get_trigger_mode:2")]
        [InlineData(new[] { "h", "21" }, "i", "ts_scanner_get_light_state:2")]
        [InlineData(new[] { "s", "11" }, "t", "tx_scanner_get_focus_state:1")]
        [InlineData(new[] { "j", "11" }, "k", "tx_scanner_get_en_prefix:1")]
        [InlineData(new[] { "n", "11" }, "o", "tx_scanner_get_en_suffix:1")]
        [InlineData(new[] { "u", "1234", "1" }, "v", "tx_scanner_get_once_scan_time:1234")]
        [InlineData(new[] { "w", "70", "1" }, "x", "tx_scanner_get_beep_volume:70")]
        [InlineData(new[] { "2", "21" }, "3", "tx_scanner_get_heartbeat_type:2")]
        [InlineData(new[] { "4", "7000", "1" }, "5", "tx_scanner_get_heartbeat_gap_time:7000")]
        [InlineData(new[] { "6", "2500", "1" }, "7", "tx_scanner_get_heartbeat_wait_ack_time:2500")]
        // The setcode switch has no getter: g only marks the point by which a fail line would show.
        [InlineData(new[] { "1", "11" }, "g", "tx_scanner_get_trigger_mode:0")]
        // The command and its digits or value on one line, as in the menu's examples.
        [InlineData(new[] { "f21" }, "g", "tx_scanner_get_trigger_mode:2")]
        [InlineData(new[] { "u1234", "1" }, "v", "tx_scanner_get_once_scan_time:1234")]
        public void Setting_SetThenGet(string[] set, string get, string expected)
        {
            using var s = new DemoSession();
            s.Type(set);
            s.Type(get);
            // WaitFor returns everything printed since startup, so a fail line from the set keys
            // is caught as well as one from the get.
            Assert.DoesNotContain("fail!!!", s.WaitFor(expected));
        }

        [Fact]
        public void PrefixAndSuffix_AreSetAndWrapDecodedCodes()
        {
            using var s = new DemoSession();
            s.Type("l", "0", "m");
            s.WaitFor("tx_scanner_get_prefix:3");
            s.Type("p", "0", "r");
            s.WaitFor("tx_scanner_get_suffix:3");
            s.Type("j", "10", "n", "10", "c");
            Assert.DoesNotContain("fail!!!", s.WaitFor("no time start"));
            s.Scan("6901234567892");
            // Length 19 is the 3-character prefix, plus the 13 digits, plus the 3-character
            // suffix.
            s.WaitFor("[1][0]len:19,data:ABC6901234567892CBA");
        }

        [Fact]
        public void Reset_DropsUnsavedChangesAndKeepsSavedOnes()
        {
            using var s = new DemoSession();
            // f 20 and h 21 differ only in the last digit. After reset, the trigger mode reads
            // back 0 and the light state stays 2, so the 21 setting survives the reset.
            s.Type("f", "20", "h", "21", "y");
            s.WaitFor("\nreset");
            s.Type("g", "i");
            s.WaitFor("tx_scanner_get_trigger_mode:0");
            s.WaitFor("ts_scanner_get_light_state:2");
        }

        [Fact]
        public void ScanSwitch_OffRefusesDecodeUntilOn()
        {
            using var s = new DemoSession();
            // z 0 turns scanning off, so the a that follows must fail.
            s.Type("z", "0", "a");
            s.WaitFor("tx_scanner_decode_start fail!!!");
            s.Type("z", "1", "a");
            Assert.DoesNotContain("fail!!!", s.WaitFor("\nstart"));
        }

        [Fact]
        public void Quit_EndsWithExitCodeZero()
        {
            using var s = new DemoSession();
            Assert.Equal(0, s.Quit());
        }

        [Fact]
        public void Setting_BadValueFailsAndChangesNothing()
        {
            using var s = new DemoSession();
            s.Type("w", "150", "1");
            s.WaitFor("tx_scanner_set_beep_volume fail!!!");
            s.Type("x");
            // 50 is the volume from before the refused 150.
            s.WaitFor("tx_scanner_get_beep_volume:50");
            s.Type("u", "", "1"); // Enter with no value
            s.WaitFor("tx_scanner_set_suffix_state fail!!!");
            s.Type("v");
            // 3000 shows the once scan time kept its value after the empty entry.
            s.WaitFor("tx_scanner_get_once_scan_time:3000");
        }
    }
}
