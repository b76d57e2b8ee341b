/*
 * Exercises the whole program through its real entry point, with a device stub standing in for
 * each serial port. Unit launches a bash script for a port path and collects every line it prints,
 * which the tests treat as the commands sent to the device. RunProgram runs Main, and once the
 * loop is idle it hands the open FRM to a test script. A timer closes every other window and
 * records its text in boxes. Press and Commands then pump messages until that text or enough
 * device lines appear.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SDPat.Tests
{
    public class FormTests
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly List<string> boxes = new List<string>();

        private sealed class Unit : IDisposable
        {
            /// <summary>
            /// Five directory levels up from the test output folder.
            /// </summary>
            private static readonly string Script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/serial-device/unit.sh"));
            private readonly Process socat;
            private readonly List<string> received = new List<string>();
            public readonly string Port;

            public Unit(string port)
            {
                Port = port;
                socat = new Process { StartInfo = new ProcessStartInfo("bash", "\"" + Script + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true } };
                socat.OutputDataReceived += (sender, e) => { lock (received) if (e.Data != null) received.Add(e.Data); };
                socat.Start();
                socat.BeginOutputReadLine();
                // Waits up to 100 × 50 ms = 5 s for the port path to appear; it goes on silently
                // if it never does.
                for (int i = 0; i < 100 && !File.Exists(port); i++)
                    Thread.Sleep(50);
            }

            public string[] Received
            {
                get { lock (received) return received.ToArray(); }
            }

            public void Dispose()
            {
                // Kills only the bash process, then deletes the port path so a later run can reuse
                // the name.
                socat.Kill();
                socat.WaitForExit();
                File.Delete(Port);
            }
        }

        /// <summary>
        /// Blocks until the message loop ends. Any exception from the script is rethrown afterwards
        /// with its original stack trace.
        /// </summary>
        private void RunProgram(Action<FRM> script)
        {
            Exception failure = null;
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                // Runs every 50 ms, also inside a modal box's own loop. Each window other than FRM
                // has its private msgbox_text read before it is closed, so boxes holds the
                // messages in the order they were shown.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => !(form is FRM)).ToList())
                {
                    boxes.Add((string)box.GetType().GetField("msgbox_text", Hidden).GetValue(box));
                    box.Close();
                }
            };
            EventHandler idle = null;
            idle = (sender, e) =>
            {
                // Unsubscribes first because the script pumps messages, and each pump can raise
                // Idle again.
                Application.Idle -= idle;
                FRM form = (FRM)Application.OpenForms[0];
                timer.Start();
                try
                {
                    script(form);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                timer.Dispose();
                // Closing the main form ends Application.Run, so the entry-point call below
                // returns.
                form.Close();
            };
            Application.Idle += idle;
            // Main takes no parameters, hence the null argument list.
            typeof(FRM).Assembly.EntryPoint.Invoke(null, null);
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>
        /// Stops after 5 s without throwing, so callers must assert the result themselves.
        /// </summary>
        private static void Pump(Func<bool> until)
        {
            DateTime deadline = DateTime.Now.AddSeconds(5);
            while (!until() && DateTime.Now < deadline)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private void Press(FRM form, string button)
        {
            int before = boxes.Count;
            ((Button)form.Controls[button]).PerformClick();
            // Waits for a new "Done!" message. The assertion below fails if none arrives before
            // the deadline.
            Pump(() => boxes.Count > before && boxes[boxes.Count - 1] == "Done!");
            Assert.Equal("Done!", boxes[boxes.Count - 1]);
        }

        private static SerialPort PortOf(FRM form)
        {
            return (SerialPort)typeof(FRM).GetField("SERIALPORT", Hidden).GetValue(form);
        }

        private static void Choose(FRM form, string port)
        {
            ComboBox list = (ComboBox)form.Controls["portCBO"];
            // Adding a missing name lets a test select a port that does not exist.
            if (!list.Items.Contains(port))
                list.Items.Add(port);
            list.SelectedItem = port;
        }

        private static string[] Commands(Unit unit, int count)
        {
            Pump(() => unit.Received.Length >= count);
            // The extra 200 ms catches any lines beyond count, so an exact comparison also fails
            // on surplus commands. With count 0, only this wait applies.
            Thread.Sleep(200);
            return unit.Received;
        }

        [Fact]
        public void ProgramOpensTheWindowWithItsIconAndControls()
        {
            RunProgram(form =>
            {
                Assert.Equal("PC", form.Text);
                // Compares references with a fresh Form's icon, so only a default icon instance
                // would fail.
                Assert.NotSame(new Form().Icon, form.Icon);
                foreach (string name in new[] { "portCBO", "spBTN", "dpBTN", "rebootCHK" })
                    Assert.NotNull(form.Controls[name]);
            });
        }

        [Fact]
        public void PortListHoldsTheUnitAndIsRenewedOnClick()
        {
            using (var unit = new Unit("/dev/ttyUSB61"))
            {
                RunProgram(form =>
                {
                    ComboBox list = (ComboBox)form.Controls["portCBO"];
                    Assert.Contains(unit.Port, list.Items.Cast<string>());
                    Choose(form, unit.Port);
                    using (var later = new Unit("/dev/ttyUSB62"))
                    {
                        Assert.DoesNotContain(later.Port, list.Items.Cast<string>());
                        // ComboBox has no public click method, so the protected OnClick is called
                        // to trigger the list refresh.
                        typeof(Control).GetMethod("OnClick", Hidden).Invoke(list, new object[] { EventArgs.Empty });
                        Assert.Contains(later.Port, list.Items.Cast<string>());
                        Assert.Equal(unit.Port, list.SelectedItem);
                        Assert.True(PortOf(form).IsOpen);
                    }
                });
            }
        }

        [Fact]
        public void ChoosingAPortThatCannotOpenShowsTheErrorAndSendsNothing()
        {
            using (var unit = new Unit("/dev/ttyUSB63"))
            {
                RunProgram(form =>
                {
                    Choose(form, unit.Port);
                    Choose(form, "/dev/ttyUSB69");
                    // boxes is read without pumping, so the error box must already have been shown
                    // and closed by the timer before Choose returns.
                    Assert.Contains("IOException", boxes[0]);
                    Press(form, "spBTN");
                    Assert.Empty(Commands(unit, 0));
                });
            }
        }

        [Fact]
        public void SinglePatternSendsItsCommands()
        {
            using (var unit = new Unit("/dev/ttyUSB64"))
            {
                RunProgram(form =>
                {
                    Choose(form, unit.Port);
                    Press(form, "spBTN");
                    // Exact order matters. Commands fails on extra lines as well as on missing
                    // ones.
                    Assert.Equal(new[] { "pSN2", "GW", "pSP16000", "GW" }, Commands(unit, 4));
                });
            }
        }

        [Fact]
        public void DoublePatternWithRebootSendsItsCommands()
        {
            using (var unit = new Unit("/dev/ttyUSB65"))
            {
                RunProgram(form =>
                {
                    Choose(form, unit.Port);
                    ((CheckBox)form.Controls["rebootCHK"]).Checked = true;
                    Press(form, "dpBTN");
                    Assert.Equal(new[] { "pSN3", "GW", "sysreset", "pSP14550", "pSP27050", "GW" }, Commands(unit, 6));
                });
            }
        }

        [Fact]
        public void ClosingTheWindowClosesThePort()
        {
            FRM closed = null;
            using (var unit = new Unit("/dev/ttyUSB66"))
            {
                RunProgram(form =>
                {
                    Choose(form, unit.Port);
                    Assert.True(PortOf(form).IsOpen);
                    closed = form;
                });
            }
            // Checked after RunProgram has returned, that is, after the window has closed.
            Assert.False(PortOf(closed).IsOpen);
        }
    }
}
