/*
 * Checks the window's state right after opening without an update server, and checks that Clear
 * Logs empties the log.
 */
using System.Windows.Forms;
using Xunit;

namespace ArduinoUpdater.Tests
{
    public class StartTests
    {
        [Fact]
        public void WindowOpensWaitingForADevice()
        {
            Form1 form = Ui.Open();

            Assert.Equal("921600", Ui.Get<ComboBox>(form, "comboBox2").Text);
            Assert.Equal(0, Ui.Get<ComboBox>(form, "comboBox3").SelectedIndex);
            Assert.False(Ui.Get<Button>(form, "button1").Enabled);
            Assert.False(Ui.Get<Button>(form, "button3").Enabled);
            Assert.Equal("Connect to Device First!", Ui.Get<Label>(form, "label2").Text);
            // Opened with no update server URL, the form logs that it cannot check for updates.
            Assert.Contains("Can't check for Updates", Ui.Log(form));
            form.Close();
        }

        [Fact]
        public void ClearLogsEmptiesTheLog()
        {
            Form1 form = Ui.Open();

            // button4 clears the log.
            Ui.Click(form, "button4");

            Assert.Equal("", Ui.Log(form));
            form.Close();
        }
    }
}
