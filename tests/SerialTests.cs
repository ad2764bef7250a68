/*
 * Drives Form1's connect, firmware selection, upload and online version check against a Python
 * board script that creates the serial port. Each test gets a fresh temporary firmware folder.
 * Connect starts the script, opens the form, fills and selects the port list and presses Connect,
 * so every test calls it before touching the form. The form's log, labels, buttons and title are
 * then read to see what it concluded about the board. Dispose closes the form and removes the port
 * file, server and folder that the test left behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ArduinoUpdater.Tests
{
    // The serial jobs against the board's stand-in on a pseudo-terminal.
    public class SerialTests : IDisposable
    {
        const string Port = "/dev/ttyUSB42";
        /// <summary>
        /// Each test instance gets a new folder under the temp path, since xUnit builds one
        /// instance per test, and Dispose deletes the folder with its contents.
        /// </summary>
        readonly string firmwares = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        Process board;
        Process server;
        Form1 form;

        void Connect(string boardArguments, string updateServer = null)
        {
            // A port file left from an earlier run is removed first, so the File.Exists check
            // handed to Ui.Start can only pass once the newly started script has created the port.
            File.Delete(Port);
            board = Ui.Start("python3", "stubs/board.py " + Port + " " + boardArguments, () => File.Exists(Port));
            form = Ui.Open(updateServer);
            form.FirmwareFolder = firmwares;
            ComboBox ports = Ui.Get<ComboBox>(form, "comboBox1");
            // OnMouseClick is protected, so it is called through reflection to raise the combo
            // box's MouseClick as a real click would. The port must be in the list by then,
            // because setting SelectedItem below only selects an item the list already holds.
            typeof(Control).GetMethod("OnMouseClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(ports, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
            ports.SelectedItem = Port;
            // button2 toggles the connection: here it connects, and the first test presses it
            // again to disconnect.
            Ui.Click(form, "button2");
        }

        public void Dispose()
        {
            form?.Close();
            // Killing a process that has already exited throws, and the unplugged-board test kills
            // the script itself.
            if (!board.HasExited)
                board.Kill();
            File.Delete(Port);
            // Only the online-check tests start a server, hence the null check.
            server?.Kill();
            Directory.Delete(firmwares, true);
        }

        [Fact]
        public void ConnectFindsTheBoardAndPicksItsFirmwareAndDisconnectClosesThePort()
        {
            // The file name joins the board name, firmware 2.3 written as 23, and the 921600 baud
            // rate, the same pattern the missing-file message in the 9600 test shows.
            string firmware = firmwares + "\\BMBurner_23_921600.bfw";
            File.WriteAllBytes(firmware, new byte[10]);

            Connect("");

            Assert.Contains("BMBurner (firmware:V2.3)  Detected!", Ui.Log(form));
            Assert.Contains("This BMBurner can be used with BMTune/ElraRen Products!", Ui.Log(form));
            Assert.Equal(firmware, Ui.Get<Label>(form, "label2").Text);
            Assert.True(Ui.Get<Button>(form, "button3").Enabled);
            Assert.False(Ui.Get<Label>(form, "label4").Visible);
            // The title may change only once queued UI messages run, so messages are pumped until
            // the title names the connected port.
            Ui.Pump(() => form.Text.EndsWith(Port + " Connected"));
            Assert.EndsWith(Port + " Connected", form.Text);

            Ui.Click(form, "button2");
            Ui.Pump(() => Ui.Get<Button>(form, "button2").Text == "Connect Device");

            Assert.False(form.serial.IsOpen);
            Assert.Equal("Connect Device", Ui.Get<Button>(form, "button2").Text);
        }

        [Fact]
        public void BoardAt9600IsFoundAfterRetriesAndOtherSoftwareIsWarnedOf()
        {
            // The script answers only at 9600 and reports the other software. The first try at
            // 921600 therefore fails, and the retry's rate and software index 1 end up in the
            // combo boxes.
            Connect("--baud 9600 --software 2");

            Assert.Contains("Device NOT RECONIZED on " + Port + ":921600", Ui.Log(form));
            Assert.Contains("Retrying on " + Port + ":9600", Ui.Log(form));
            Assert.Contains("This BMBurner can be used with Moates Flash&Burn!", Ui.Log(form));
            Assert.Equal("9600", Ui.Get<ComboBox>(form, "comboBox2").Text);
            Assert.Equal(1, Ui.Get<ComboBox>(form, "comboBox3").SelectedIndex);
            // No 9600 file exists, so the reported name is built from version 23 and rate 9600.
            Assert.Contains("Missing firmware file '" + firmwares + "\\BMBurner_23_9600.bfw'!", Ui.Log(form));

            File.WriteAllBytes(Path.Combine(firmwares, "BMBurner_23_921600.bfw"), new byte[10]);
            // After the 921600 file is written, setting the software choice back to index 0 shows
            // label4 and enables the update button.
            Ui.Get<ComboBox>(form, "comboBox3").SelectedIndex = 0;

            Assert.True(Ui.Get<Label>(form, "label4").Visible);
            Assert.True(Ui.Get<Button>(form, "button3").Enabled);
        }

        [Fact]
        public void BoardWithFirmwareBelow2IsRefused()
        {
            // A board reporting firmware 1.5 is refused and left disconnected.
            Connect("--firmware 1.5");

            Assert.Contains("Cannot update the firmware on this BMBurner Version", Ui.Log(form));
            Assert.False(form.SerialConnected);
            Assert.False(Ui.Get<Button>(form, "button3").Enabled);
        }

        [Fact]
        public void PortWhereNothingAnswersIsNotRecognised()
        {
            // Nothing answers at the rates the form tries, and the log names 115200 as one of
            // them.
            Connect("--baud 4800");

            Assert.Contains("Device NOT RECONIZED on " + Port + ":115200", Ui.Log(form));
            Assert.False(form.SerialConnected);
        }

        [Fact]
        public void OpenFirmwareTakesTheChosenFile()
        {
            string chosen = Path.Combine(firmwares, "Chosen.bfw");
            File.WriteAllBytes(chosen, new byte[10]);
            Connect("");

            // Queues the file dialog's answer before button1 opens it.
            Ui.Answer("Open=" + chosen);
            Ui.Click(form, "button1");

            Assert.Equal(chosen, Ui.Get<Label>(form, "label2").Text);
            Assert.True(Ui.Get<Button>(form, "button3").Enabled);
        }

        [Theory]
        [InlineData("", 0)]
        [InlineData("--glitch 2", 1)]
        public void UpdateFirmwareUploadsVerifiesAndReconnects(string boardArguments, int misreads)
        {
            byte[] code = new byte[300];
            // Seed 1 makes the 300 firmware bytes the same on every run.
            new Random(1).NextBytes(code);
            File.WriteAllBytes(Path.Combine(firmwares, "BMBurner_23_921600.bfw"), code);
            Connect(boardArguments);

            Ui.Click(form, "button3");

            Assert.Contains("Passed Verify Firmware Data#2", Ui.Log(form));
            Assert.Contains("Firmware Uploaded!", Ui.Log(form));
            // Counts "Error" in the log. Splitting on it yields one more piece than there are
            // occurrences, so two pieces mean a count of 1.
            Assert.Equal(misreads, Ui.Log(form).Split(new[] { "Error" }, StringSplitOptions.None).Length - 1);
            Assert.True(form.SerialConnected);
            // The log ending in the detection lines shows that the form reconnected to the board
            // after the upload.
            Assert.EndsWith("Detected!" + Environment.NewLine + "This BMBurner can be used with BMTune/ElraRen Products!" + Environment.NewLine
                + "----------------------------" + Environment.NewLine, Ui.Log(form));
        }

        [Fact]
        public void UpdateFirmwareOfAnUnpluggedBoardLogsTheFailingStep()
        {
            File.WriteAllBytes(Path.Combine(firmwares, "BMBurner_23_921600.bfw"), new byte[10]);
            Connect("");
            board.Kill();
            // Waits until the script has really exited, so the port no longer answers.
            Ui.Pump(() => board.HasExited);

            Ui.Click(form, "button3");

            // The first step, switching to 115200, is the one that fails, and nothing is uploaded
            // after it.
            Assert.Contains("Changing Baudrate to 115200" + Environment.NewLine + "Serial Error: ", Ui.Log(form));
            Assert.DoesNotContain("Initiate Firmware Upload", Ui.Log(form));
        }

        [Theory]
        [InlineData(null, "BMBurner Firmware V2.3 is Updated")]
        [InlineData("2, 4", "BMBurner Firmware V2.3 is OUTDATED")]
        public void ConnectChecksTheBurnerFirmwareOnline(string otherVersionLine, string logged)
        {
            string served = "stubs/updates";
            // Without a version line, the stock update folder is served and its burner version
            // matches the board. Otherwise a temp folder is served whose Burner.ino holds the
            // given FirmwareVersionBytes, so "2, 4" makes the board's 2.3 outdated.
            if (otherVersionLine != null)
            {
                served = firmwares;
                Directory.CreateDirectory(firmwares + "/burner-sketch");
                File.WriteAllText(firmwares + "/burner-sketch/Burner.ino", "const byte FirmwareVersionBytes[] = {\n" + otherVersionLine + "\n};\n");
            }
            string url;
            server = Ui.Serve(served, out url);

            Connect("", url);

            Assert.Contains(logged, Ui.Log(form));
        }
    }
}
