/*
 * Checks the tool's own update at start against a local server, and the extraction of firmware
 * bytes from a compiled sketch. Each test gets its own temp folder. Dispose closes the form, stops
 * the server, and removes that folder along with any downloaded program and batch file placed
 * beside the assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace ArduinoUpdater.Tests
{
    // The tool update check at start against a local update server, and Extract Firmware.
    public class UpdateTests : IDisposable
    {
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        readonly string program = typeof(Form1).Assembly.Location;
        /// <summary>
        /// This is the assembly path without its extension plus "Update", so
        /// C:\app\ArduinoUpdater.exe becomes C:\app\ArduinoUpdaterUpdate. The .exe and .bat
        /// extensions are added to it.
        /// </summary>
        readonly string updatePath = Path.ChangeExtension(typeof(Form1).Assembly.Location, null) + "Update";
        Process server;
        Form1 form;

        public void Dispose()
        {
            form?.Close();
            server?.Kill();
            Directory.Delete(folder, true);
            File.Delete(updatePath + ".exe");
            File.Delete(updatePath + ".bat");
        }

        [Fact]
        public void SameVersionFindsNoUpdate()
        {
            string url;
            server = Ui.Serve("stubs/updates", out url);

            form = Ui.Open(url);

            // The log holds only the start line, so no update was begun.
            Assert.Equal("Initialized" + Environment.NewLine, Ui.Log(form));
        }

        [Fact]
        public void OtherVersionDownloadsTheNewProgramAndWritesTheBatchThatSwapsIt()
        {
            Directory.CreateDirectory(folder + "/firmware-tool");
            // A version differing from the running program's makes the form download
            // firmware-tool/FirmwareUpdater.exe next to the assembly.
            File.WriteAllText(folder + "/firmware-tool/Version.txt", "V1.1");
            File.WriteAllText(folder + "/firmware-tool/FirmwareUpdater.exe", "new program");
            string url;
            server = Ui.Serve(folder, out url);

            form = Ui.Open(url);

            Assert.Contains("Updating...", Ui.Log(form));
            Assert.Equal("new program", File.ReadAllText(updatePath + ".exe"));
            // The batch moves the downloaded program over the running one.
            Assert.Contains("MOVE \"" + updatePath + ".exe\" \"" + program + "\"", File.ReadAllText(updatePath + ".bat"));
        }

        [Fact]
        public void ExtractFirmwareCutsTheCodeOfTheCompiledSketch()
        {
            // The sketch's build output is looked for under TEMP, so TEMP is pointed at the test
            // folder.
            Environment.SetEnvironmentVariable("TEMP", folder);
            Directory.CreateDirectory(folder + "/build");
            byte[] code = Encoding.ASCII.GetBytes("code bytes of the sketch");
            using (FileStream elf = File.Create(folder + "/build/Sketch.ino.elf"))
            {
                // The ELF holds 148 leading bytes, then the code, then a 16-byte compiler tag. The
                // saved .bfw must equal the code alone, so the cut starts at offset 148 and stops
                // at the tag.
                elf.Write(new byte[148], 0, 148);
                elf.Write(code, 0, code.Length);
                elf.Write(Encoding.ASCII.GetBytes("GCC: (GNU) 7.3.0"), 0, 16);
            }
            File.WriteAllText(folder + "/Sketch.ino", "");
            File.WriteAllText(folder + "/Other.ino", "");
            form = Ui.Open();

            // Answers the confirmation with Yes, then the open and save dialogs, in that order.
            Ui.Answer("Yes", "Open=" + folder + "/Sketch.ino", "Save=" + folder + "/Sketch.bfw");
            Ui.Click(form, "button5");
            // Other.ino has no build output, so no save answer is queued.
            Ui.Answer("Yes", "Open=" + folder + "/Other.ino");
            Ui.Click(form, "button5");

            Assert.Equal(code, File.ReadAllBytes(folder + "/Sketch.bfw"));
            Assert.Contains("Didn't found file matching with 'Other.ino'", Ui.Log(form));
        }
    }
}
