using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace DemoTests
{
    /// <summary>
    /// Runs src/demo's demo.exe under mono as a user does: a FIFO made with mkfifo is the port, the
    /// port prompts are answered on standard input, and what the program prints is read back.
    /// </summary>
    sealed class DemoSession : IDisposable
    {
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        readonly Process _process;
        readonly StringBuilder _output = new StringBuilder();
        int _cursor;

        /// <summary>The FIFO given as the port; the port name must fit in 32 bytes.</summary>
        public string Port { get; } = "/tmp/scanner-" + Path.GetRandomFileName();

        /// <summary>All printed up to the menu's last line.</summary>
        public string Startup { get; }

        /// <param name="fifo">false takes the default port, COM3, by pressing Enter at the prompt</param>
        public DemoSession(bool fifo = true)
        {
            if (fifo)
                Process.Start("mkfifo", Port)!.WaitForExit();
            var start = new ProcessStartInfo("mono", ExePath())
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = Path.GetTempPath(),
            };
            _process = Process.Start(start)!;
            _process.OutputDataReceived += (_, e) =>
            {
                lock (_output)
                {
                    _output.Append('\n').Append(e.Data); // so "\nX" finds a line that begins with X
                    Monitor.PulseAll(_output);
                }
            };
            _process.BeginOutputReadLine();
            // Port name, then Enter for baud rate, data bits, stop bits, parity and flow control.
            Type(fifo ? Port : "", "", "", "", "", "");
            Startup = WaitFor("q:quit");
        }

        static string ExePath()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var exe = Path.Combine(dir.FullName, "src", "demo", "bin", "Debug", "net48", "demo.exe");
                if (File.Exists(exe))
                    return exe;
            }
            throw new FileNotFoundException("demo.exe not built: see README");
        }

        /// <summary>Types each text as one line.</summary>
        public void Type(params string[] lines)
        {
            foreach (var line in lines)
                _process.StandardInput.Write(line + "\n");
            _process.StandardInput.Flush();
        }

        /// <summary>Writes one line into the port, as the scanner does when it reads a code.</summary>
        public void Scan(string code)
        {
            using var port = new FileStream(Port, FileMode.Open, FileAccess.Write);
            var bytes = Encoding.ASCII.GetBytes(code + "\n");
            port.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Waits for text printed after the last text waited for, and returns all printed up to the
        /// end of it since then.
        /// </summary>
        public string WaitFor(string text)
        {
            var deadline = DateTime.UtcNow + Timeout;
            lock (_output)
            {
                while (true)
                {
                    var all = _output.ToString();
                    var at = all.IndexOf(text, _cursor, StringComparison.Ordinal);
                    if (at >= 0)
                    {
                        var seen = all.Substring(_cursor, at + text.Length - _cursor);
                        _cursor = at + text.Length;
                        return seen;
                    }
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        throw new TimeoutException($"'{text}' not printed; printed since the last wait:\n{all.Substring(_cursor)}");
                    Monitor.Wait(_output, left);
                }
            }
        }

        /// <summary>Types q and returns the program's exit code.</summary>
        public int Quit()
        {
            Type("q");
            if (!_process.WaitForExit((int)Timeout.TotalMilliseconds))
                throw new TimeoutException("the program did not end after q");
            return _process.ExitCode;
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill();
            _process.Dispose();
            File.Delete(Port);
        }
    }
}
