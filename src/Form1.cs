/*
 * Flashes firmware images onto a device over a serial port. The user picks a port and the code
 * tries up to four baud rates, identifying the device at each one with short two-letter queries.
 * On success it looks for a matching .bfw image in the firmwares folder. Update reopens the port
 * at 115200, runs seven handshake commands, writes the image in 128-byte pages, reads every page
 * back to compare, then sends a closing command and reconnects. Every step runs on the UI thread
 * and shares the one serial field, the SerialConnected flag and label2's text, which holds the
 * chosen image path.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Reflection;

namespace ArduinoUpdater
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// CheckUpdate compares this whole string with the downloaded text, so any difference
        /// triggers the self-update, including a trailing newline in the download.
        /// </summary>
        public string Version = "V1.0";

        /// <summary>
        /// Null until the first connect attempt. SerialConnect and ReconnectNewBaud each close the
        /// old instance and assign a new one, so other methods must not keep their own reference to
        /// it.
        /// </summary>
        public SerialPort serial;
        /// <summary>
        /// GetPortName fills this list in the same order as comboBox1's items, so
        /// comboBox1.SelectedIndex doubles as an index into it.
        /// </summary>
        public List<string> AvailablePorts = new List<string>();

        /// <summary>
        /// Set to true in only two places: GetVersion, after a device of the first hardware kind
        /// answers, and ReconnectNewBaud, after the port opens. SerialLoop, the button handlers and
        /// SelectFirmware all read it.
        /// </summary>
        public bool SerialConnected = false;
        public string SerialHardware = ""; //Get the hardware type such as BMBurner, Moates or BMulator
        public string SerialBoardVersion = ""; //Get the hardware Version
        /// <summary>
        /// Byte 0 is treated as a recipe number from 1 to 3 and matched against comboBox3's index
        /// plus one, both in GetVersion and in SelectFirmware.
        /// </summary>
        public byte[] SerialCustomVersion = new byte[2]; //Get the recipe used, either BMTune, Moates FTB, Crome
        /// <summary>
        /// Filled from the two-byte reply to 'FF'. Logs show it as major.minor, and SelectFirmware
        /// joins the two numbers into a file name, for example {2,3} gives "_23_".
        /// </summary>
        public byte[] SerialFirmwareVersion = new byte[2]; //Get the Firmware Version according to the choosen recipe

        public string FirmwareFolder = Application.StartupPath + "\\firmwares";
        /// <summary>
        /// SerialConnect resets it to 0 and raises it between RetryConnect calls. GetVersion reads
        /// it to log which rate will be tried next.
        /// </summary>
        public int BaudrateMode = 0; //0=FromCombo - 1=921600 - 2=9600 - 3=115200

        /// <summary>
        /// Set by SelectFirmware. After a manual file pick, button1_Click enables Update only when
        /// this flag and SerialConnected are both true.
        /// </summary>
        public bool CanUpdateFirmware = false; //to know if we can upload the choosen recipe
        /// <summary>
        /// Guards Loop so its startup work runs once.
        /// </summary>
        public bool IsLoading = true;

        /// <summary>
        /// Its first tick runs Loop and then stops the timer. This moves the network check out of
        /// the constructor and into the message loop, after the constructor has returned.
        /// </summary>
        System.Windows.Forms.Timer LoopTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Loop gives it a 1 ms interval. Its handler only refreshes the button caption and the
        /// window title from SerialConnected.
        /// </summary>
        public System.Windows.Forms.Timer SerialTimer = new System.Windows.Forms.Timer();
        
        /// <summary>
        /// Loaded from the path in label2.Text at the start of both the upload and the verify pass,
        /// so both passes walk the same bytes.
        /// </summary>
        byte[] FirmwareBytes = new byte[0];

        /// <summary>
        /// Uses the UPDATE_SERVER environment variable when it is set, otherwise the built-in
        /// default. Each of the three fields below appends its own path to this base.
        /// </summary>
        static string UpdateServer { get { return Environment.GetEnvironmentVariable("UPDATE_SERVER") ?? "https://updates.example/"; } }
        public string Github_Tool_Version = UpdateServer + "firmware-tool/Version.txt";
        public string Github_Arduino_Version = UpdateServer + "burner-sketch/Burner.ino";
        public string Github_Tool_Download = UpdateServer + "firmware-tool/FirmwareUpdater.exe";

        public Form1()
        {
            // Controls must exist before GetPortName fills comboBox1 and before any SelectedIndex
            // below is set.
            InitializeComponent();
            GetPortName();
            // Index 7 is the last entry in comboBox2, "921600". RetryConnect parses comboBox2.Text
            // for its first attempt.
            comboBox2.SelectedIndex = 7; //921600
            // label2 also stores the image path, so this placeholder is what FirmwareSelected and
            // the upload see until a real path is set.
            label2.Text = "Connect to Device First!";
            label4.Visible = false;

            // Open and Update stay disabled until SelectFirmware or a manual file choice enables
            // them.
            button1.Enabled = false;
            button3.Enabled = false;

            // Setting this raises SelectedIndexChanged and so calls SelectFirmware. With
            // SerialConnected still false, that call only clears CanUpdateFirmware.
            comboBox3.SelectedIndex = 0; //BMTune/ElraRen

            LoopTimer.Interval = 10;
            LoopTimer.Tick += new EventHandler(Loop);
            LoopTimer.Start();
        }

        //******************************

        private void Loop(object sender, EventArgs e)
        {
            if (IsLoading)
            {
                // Cleared before the slow network call, so any tick that arrives before
                // LoopTimer.Stop does nothing.
                IsLoading = false;

                // If a different version string is found, GitUpdate may end the process here,
                // before the rest of this block runs.
                CheckUpdate();
                LogThis("Initialized");

                SerialTimer.Interval = 1;
                // Attached exactly once because this block runs once. Attaching it again would run
                // SerialLoop several times per tick.
                SerialTimer.Tick += new EventHandler(SerialLoop);
                SerialTimer.Start();

                LoopTimer.Stop();
            }
        }
        

        public void SerialLoop(object sender, EventArgs e)
        {
            // The state is polled, not pushed, so any code that changes SerialConnected has its
            // caption and title updated on a later tick. comboBox1.Text supplies the port name.
            if (SerialConnected)
            {
                button2.Text = "Disconnect";
                Text = "ElraRen Devices Firmware Updater - " + comboBox1.Text + " Connected";
            }
            else
            {
                button2.Text = "Connect Device";
                Text = "ElraRen Devices Firmware Updater";
            }
        }

        public void CheckSerialUpdate()
        {
            // Reached only from GetVersion when the device's major version is 2 or more. Any
            // failure, whether network, file or parsing, is swallowed with no log entry.
            try
            {
                //Get Firmware Version From Github
                byte[] VersionBytes = new WebClient().DownloadData(Github_Arduino_Version);
                //Write a temporaty file
                string TempPath = Application.StartupPath + "\\Temp.txt";
                // The downloaded sketch text goes through a temporary file next to the executable,
                // is read back line by line, and the file is then deleted.
                File.Create(TempPath).Dispose();
                File.WriteAllBytes(TempPath, VersionBytes);
                string[] TempVersion = File.ReadAllLines(TempPath);

                //Delete file
                if (File.Exists(TempPath))
                    File.Delete(TempPath);

                //Get Firmware Version from temp file
                bool start = false;
                string FirmwareVersionData = "";
                for (int i = 0; i < TempVersion.Length; i++)
                {
                    // The start flag makes only the first line containing the marker count. The
                    // version data is taken from the line after it.
                    if (!start && TempVersion[i].Contains("FirmwareVersionBytes"))
                    {
                        FirmwareVersionData = TempVersion[i + 1];
                        start = true;
                    }
                }

                //Clear string
                string VersionInString = "";
                // If no marker line is found, the fallback "1.1" is used. Because callers require
                // a major version of at least 2, that fallback always logs the device as up to
                // date.
                if (FirmwareVersionData != "")
                {
                    // Spaces are removed before splitting, so "2, 4," becomes "2", "4" and "".
                    // Only the first two parts are joined, giving "2.4".
                    FirmwareVersionData = FirmwareVersionData.Replace(" ", String.Empty);
                    string[] s = FirmwareVersionData.Split(',');
                    VersionInString = s[0] + "." + s[1];
                }else
                    VersionInString = "1.1";

                //Get actual loaded firmware version
                string loadedVersion = SerialFirmwareVersion[0].ToString() + "." + SerialFirmwareVersion[1].ToString();

                //Compare Firmware Version
                if (new Version(VersionInString) > new Version(loadedVersion))
                    LogThis("BMBurner Firmware V" + loadedVersion + " is OUTDATED" + Environment.NewLine + "Firmware V" + VersionInString + " is Out" + Environment.NewLine + "Visit the Download Page to Update it");
                else
                    LogThis("BMBurner Firmware V" + loadedVersion + " is Updated");
            }catch { }
        }

        //******************************
        //Update the Arduino

        private void UpdateArduino()
        {
            // Runs a seven-step handshake before any data is sent. Each command is resent until it
            // gets its exact expected reply, and the steps are nested so that three failures at
            // step n log an error for that step and stop. Only command 1 needs three successes;
            // the others need one. Progress is step*100/7 in integer math, so steps 1 to 7 show
            // 14, 28, 42, 57, 71, 85 and 100.
            if (FirmwareSelected())
            {
                LogThis("----------------------------");
                LogThis("Initiate Firmware Upload");
                LogThis("----------------------------");

                byte[] buffer;
                byte[] Bytes2;
                int loop = 0;
                int loopfail = 0;
                // The loop ends either with loop at 3 or with loopfail at 3, and the check after
                // it tells which. For example, the sequence good, bad, good, good leaves loop at 3
                // and loopfail at 1, so the step passes.
                while (loop < 3 && loopfail < 3)
                {
                    //command 1
                    buffer = new byte[] { 0x30, 0x20 }; //0 Space
                    Write(buffer);
                    // On a timeout ReadBytes returns an array filled with 0xFF, which never
                    // matches 0x14. A silent device therefore counts as a failed attempt instead
                    // of throwing.
                    Bytes2 = ReadBytes(2);
                    if (Bytes2[0] == 0x14 && Bytes2[1] == 0x10)
                        loop++;
                    else
                        loopfail++;
                }

                // Each nested check below repeats this pattern: on fewer than three failures, log
                // the pass and move to the next command; otherwise, log the error for this step.
                if (loopfail < 3)
                {
                    LogThis("Passed Initiating Command#1 - " + (1 * 100 / 7).ToString("0") + "%");

                    //command 2
                    loop = 0;
                    loopfail = 0;
                    while (loop < 1 && loopfail < 3)
                    {
                        //command 2
                        buffer = new byte[] { 0x41, 0x81, 0x20 }; //A Space
                        Write(buffer);
                        Bytes2 = ReadBytes(3);
                        if (Bytes2[0] == 0x14 && Bytes2[1] == 0x08 && Bytes2[2] == 0x10)
                            loop++;
                        else
                            loopfail++;
                    }

                    if (loopfail < 3)
                    {
                        LogThis("Passed Initiating Command#2 - " + (2 * 100 / 7).ToString("0") + "%");

                        //command 3
                        loop = 0;
                        loopfail = 0;
                        while (loop < 1 && loopfail < 3)
                        {
                            //command 3
                            buffer = new byte[] { 0x41, 0x82, 0x20 }; //A Space
                            Write(buffer);
                            Bytes2 = ReadBytes(3);
                            if (Bytes2[0] == 0x14 && Bytes2[1] == 0x00 && Bytes2[2] == 0x10)
                                loop++;
                            else
                                loopfail++;
                        }

                        if (loopfail < 3)
                        {
                            LogThis("Passed Initiating Command#3 - " + (3 * 100 / 7).ToString("0") + "%");

                            //command 4
                            loop = 0;
                            loopfail = 0;
                            while (loop < 1 && loopfail < 3)
                            {
                                // The table is sent unchanged. Only the two-byte reply is checked.
                                buffer = new byte[] { 0x42, 0x86, 0x00, 0x00, 0x01, 0x01, 0x01, 0x01, 0x03, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x80, 0x04, 0x00, 0x00, 0x00, 0x80, 0x00, 0x20 };
                                Write(buffer);
                                Bytes2 = ReadBytes(2);
                                if (Bytes2[0] == 0x14 && Bytes2[1] == 0x10)
                                    loop++;
                                else
                                    loopfail++;
                            }

                            if (loopfail < 3)
                            {
                                LogThis("Passed Initiating Command#4 - " + (4 * 100 / 7).ToString("0") + "%");

                                //command 5
                                loop = 0;
                                loopfail = 0;
                                while (loop < 1 && loopfail < 3)
                                {
                                    //command 5
                                    buffer = new byte[] { 0x45, 0x05, 0x04, 0xD7, 0xC2, 0x00, 0x20 }; //E
                                    Write(buffer);
                                    Bytes2 = ReadBytes(2);
                                    if (Bytes2[0] == 0x14 && Bytes2[1] == 0x10)
                                        loop++;
                                    else
                                        loopfail++;
                                }

                                if (loopfail < 3)
                                {
                                    LogThis("Passed Initiating Command#5 - " + (5 * 100 / 7).ToString("0") + "%");

                                    //command 6
                                    loop = 0;
                                    loopfail = 0;
                                    while (loop < 1 && loopfail < 3)
                                    {
                                        //command 6
                                        buffer = new byte[] { 0x50, 0x20 }; //P Space
                                        Write(buffer);
                                        Bytes2 = ReadBytes(2);
                                        if (Bytes2[0] == 0x14 && Bytes2[1] == 0x10)
                                            loop++;
                                        else
                                            loopfail++;
                                    }

                                    if (loopfail < 3)
                                    {
                                        LogThis("Passed Initiating Command#6 - " + (6 * 100 / 7).ToString("0") + "%");

                                        //command 7
                                        loop = 0;
                                        loopfail = 0;
                                        while (loop < 1 && loopfail < 3)
                                        {
                                            //command 7
                                            buffer = new byte[] { 0x75, 0x20 }; //u Space
                                            Write(buffer);
                                            // This reply must match five bytes: 0x14 first, 0x10
                                            // last and three fixed bytes between them. A device
                                            // that gives different middle bytes stops here, before
                                            // any page is written.
                                            Bytes2 = ReadBytes(5);
                                            if (Bytes2[0] == 0x14 && Bytes2[1] == 0x1E && Bytes2[2] == 0x95 && Bytes2[3] == 0x0F && Bytes2[4] == 0x10)
                                                loop++;
                                            else
                                                loopfail++;
                                        }

                                        if (loopfail < 3)
                                        {
                                            LogThis("Passed Initiating Command#7 - " + (7 * 100 / 7).ToString("0") + "%");

                                            //Update Firmware
                                            InitiateSketchUpload();
                                        }
                                        else
                                        {
                                            LogThis("Error Upload Initialize Command#7 - " + (7 * 100 / 7).ToString("0") + "%");
                                        }
                                    }
                                    else
                                    {
                                        LogThis("Error Upload Initialize Command#6 - " + (6 * 100 / 7).ToString("0") + "%");
                                    }
                                }
                                else
                                {
                                    LogThis("Error Upload Initialize Command#5 - " + (5 * 100 / 7).ToString("0") + "%");
                                }
                            }
                            else
                            {
                                LogThis("Error Upload Initialize Command#4 - " + (4 * 100 / 7).ToString("0") + "%");
                            }
                        }
                        else
                        {
                            LogThis("Error Upload Initialize Command#3 - " + (3 * 100 / 7).ToString("0") + "%");
                        }
                    }
                    else
                    {
                        LogThis("Error Upload Initialize Command#2 - " + (2 * 100 / 7).ToString("0") + "%");
                    }
                }
                else
                {
                    LogThis("Error Upload Initialize Command#1 - " + (1 * 100 / 7).ToString("0") + "%");
                }
            }else
            {
                LogThis("Error NO Firmware Selected!");
            }
        }

        /// <summary>
        /// Writes the image page by page. Each page first sends an address command and then a
        /// 133-byte data command, and a failure of either three times aborts the whole upload.
        /// </summary>
        private void InitiateSketchUpload()
        {
            LogThis("----------------------------");
            LogThis("Uploading Firmware");
            LogThis("----------------------------");

            byte[] buffer;
            byte[] Bytes2;
            // These four header bytes are copied to the front of every data command.
            byte[] uploadBytes = { 0x64, 0, 0x80, 0x46 };

            // The path comes from label2.Text, which SelectFirmware or button1_Click set.
            FirmwareBytes = File.ReadAllBytes(label2.Text);

            int FirmwareCount = 0;
            // Address1 cycles from 0 to 3 and is sent as 0x00, 0x40, 0x80 or 0xC0. Address2 goes
            // up by one after every fourth page. For example, page 5 has Address1 1 and Address2
            // 1, so the address command is 0x55 0x40 0x01 0x20.
            int Address1 = 0x00;
            int Address2 = 0x00;
            bool UploadSuccess = false;
            bool UploadNotSuccess = false;

            int PageNumber = 0;

            while (!UploadSuccess && !UploadNotSuccess)
            {
                int loopfail = 0;
                int loop = 0;
                // Records where this page's data starts, so a failed attempt can rewind
                // FirmwareCount and resend the same 128 bytes.
                int tmpFirmwareCount = FirmwareCount;
                
                // The address command must be acknowledged three times here. The verify pass
                // accepts one acknowledgement.
                while (loop < 3 && loopfail < 3)
                {
                    byte New_Addr1 = 0x00;
                    byte New_Addr2 = (byte)Address2;
                    if (Address1 == 1)
                        New_Addr1 = 0x40;
                    if (Address1 == 2)
                        New_Addr1 = 0x80;
                    if (Address1 == 3)
                        New_Addr1 = 0xC0;

                    buffer = new byte[] { 0x55, New_Addr1, New_Addr2, 0x20 };
                    Write(buffer);
                    Bytes2 = ReadBytes(2);
                    if (Bytes2[0] == 0x14 && Bytes2[1] == 0x10)
                        loop++;
                    else
                    {
                        loopfail++;
                        FirmwareCount = tmpFirmwareCount;
                    } 
                }

                if (loopfail < 3)
                {
                    loop = 0;
                    loopfail = 0;
                    // Progress is bytes consumed divided by image length, in integer math. For
                    // example, 256 of 1000 bytes logs 25%.
                    LogThis("Passed Upload Firmware Addr#" + PageNumber.ToString() + " - " + (FirmwareCount * 100 / FirmwareBytes.Length).ToString("0") + "%");

                    while (loop < 1 && loopfail < 3)
                    {
                        // Each page takes at most 128 bytes. For a 300-byte image, the pages carry
                        // 128, 128 and then 44 bytes of data.
                        int NumberLeft = FirmwareBytes.Length - FirmwareCount;
                        if (NumberLeft > 128)
                            NumberLeft = 128;
                        // The buffer holds 4 header bytes, 128 data bytes and a one-byte
                        // terminator. Every data command therefore has the same length, even for a
                        // short last page.
                        buffer = new byte[128 + 5];
                        int CurrentByte = 0;
                        for (int a = 0; a < 4; a++)
                            buffer[CurrentByte++] = uploadBytes[a];

                        for (int a = 0; a < NumberLeft; a++)
                            buffer[CurrentByte++] = FirmwareBytes[FirmwareCount++];

                        if (NumberLeft<128)
                        {
                            // A short last page is padded with 0xFF up to 128 bytes. For the
                            // 300-byte example, that means 84 bytes of padding.
                            for (int a = 0; a < (128 - NumberLeft); a++)
                                buffer[CurrentByte++] = 0xFF;
                        }

                        // Indices 0 to 131 are already filled at this point, so the terminator
                        // goes into index 132, the last slot.
                        buffer[buffer.Length - 1] = 0x20;
                        Write(buffer);
                        Bytes2 = ReadBytes(2);
                        if (Bytes2[0] == 0x14 && Bytes2[1] == 0x10)
                            loop++;
                        else
                        {
                            loopfail++;
                            // Rewinding makes the retry send this page's bytes again, not the next
                            // ones.
                            FirmwareCount = tmpFirmwareCount;
                        }
                    }

                    if (loopfail < 3)
                    {
                        LogThis("Passed Upload Firmware Data#" + PageNumber.ToString() + " - " + (FirmwareCount * 100 / FirmwareBytes.Length).ToString("0") + "%");
                        // The address moves forward only after the data for this page is
                        // acknowledged.
                        Address1++;
                        if (Address1 > 3)
                        {
                            Address1 = 0;
                            Address2++;
                        }
                        PageNumber++;
                        // The loop ends on the page whose data reaches the end of the image. The
                        // 300-byte example finishes after page 2.
                        if ((FirmwareBytes.Length - FirmwareCount) <= 0)
                            UploadSuccess = true;
                    }
                    else
                    {
                        UploadNotSuccess = true;
                        LogThis("Error Uploading Firmware Data#" + PageNumber.ToString() + " - " + (FirmwareCount * 100 / FirmwareBytes.Length).ToString("0") + "%");
                    }
                }
                else
                {
                    UploadNotSuccess = true;
                    LogThis("Error Uploading Firmware Addr#" + PageNumber.ToString() + " - " + (FirmwareCount * 100 / FirmwareBytes.Length).ToString("0") + "%");
                }
            }

            //Firmware is in the memory now
            if (UploadSuccess)
                InitiateSketchVerify();
        }

        /// <summary>
        /// Reads every page back and compares it with the image on disk. It uses the same address
        /// sequence as the upload and stops at the first page that fails three times.
        /// </summary>
        private void InitiateSketchVerify()
        {
            LogThis("----------------------------");
            LogThis("Verifying Firmware");
            LogThis("----------------------------");

            byte[] buffer;
            byte[] Bytes2;

            FirmwareBytes = File.ReadAllBytes(label2.Text);

            int FirmwareCount = 0;
            int Address1 = 0x00;
            int Address2 = 0x00;
            bool VerifySuccess = false;
            bool VerifyNotSuccess = false;

            int PageNumber = 0;

            while (!VerifySuccess && !VerifyNotSuccess)
            {
                int loopfail = 0;
                int loop = 0;
                bool ValidateData = true;
                int tmpFirmwareCount = FirmwareCount;

                // The verify pass accepts one address acknowledgement, where the upload pass needs
                // three.
                while (loop < 1 && loopfail < 3)
                {
                    byte New_Addr1 = 0x00;
                    byte New_Addr2 = (byte)Address2;
                    if (Address1 == 1)
                        New_Addr1 = 0x40;
                    if (Address1 == 2)
                        New_Addr1 = 0x80;
                    if (Address1 == 3)
                        New_Addr1 = 0xC0;

                    //address
                    buffer = new byte[] { 0x55, New_Addr1, New_Addr2, 0x20 };
                    Write(buffer);
                    Bytes2 = ReadBytes(2);
                    if (Bytes2[0] == 0x14 && Bytes2[1] == 0x10)
                        loop++;
                    else
                    {
                        loopfail++;
                        FirmwareCount = tmpFirmwareCount;
                    }
                }

                if (loopfail < 3)
                {
                    LogThis("Passed Verify Firmware Addr#" + PageNumber.ToString());
                    loop = 0;
                    loopfail = 0;

                    while (loop < 1 && loopfail < 3)
                    {
                        ValidateData = true;
                        int NumberLeft = FirmwareBytes.Length - FirmwareCount;
                        if (NumberLeft > 128)
                            NumberLeft = 128;

                        // Read command for one page. The reply is expected to be 130 bytes, with
                        // 0x14 first and the page data after it.
                        buffer = new byte[] { 0x74, 0, 0x80, 0x46, 0x20 };
                        Write(buffer);
                        // Only byte 0 and bytes 1 to NumberLeft are examined. The 0xFF padding on
                        // a short last page is never compared, and neither is the final byte.
                        Bytes2 = ReadBytes(130);
                        if (Bytes2[0] == 0x14)
                        {
                            
                            // The first mismatching byte sets a to NumberLeft, which ends the
                            // loop. It also counts one failure and rewinds to the page start, so
                            // the page is read again, up to three times.
                            for (int a =0; a<NumberLeft; a++)
                            {
                                if (Bytes2[a + 1] != FirmwareBytes[FirmwareCount])
                                {
                                    ValidateData = false;
                                    LogThis("Error Verify Failed!");
                                    a = NumberLeft;
                                    loopfail++;
                                    FirmwareCount = tmpFirmwareCount;
                                }
                                else
                                {
                                    FirmwareCount++;
                                }
                            }
                            if (ValidateData)
                                loop++;
                            // After a matching page, this moves the rewind point forward. After a
                            // mismatch, FirmwareCount has already been reset, so nothing changes.
                            if (FirmwareCount != tmpFirmwareCount)
                            {
                                tmpFirmwareCount = FirmwareCount;
                            }
                        }
                        else
                        {
                            loopfail++;
                            FirmwareCount = tmpFirmwareCount;
                        }
                    }

                    if (loopfail < 3)
                    {
                        if (ValidateData)
                        {
                            LogThis("Passed Verify Firmware Data#" + PageNumber.ToString());
                            // Moves through the addresses in the same order as
                            // InitiateSketchUpload, so each read-back covers the page written at
                            // that address.
                            Address1++;
                            PageNumber++;
                            if (Address1 > 3)
                            {
                                Address1 = 0;
                                Address2++;
                            }
                            
                            // Verification succeeds once every image byte has been matched, for
                            // example after page 2 for a 300-byte image.
                            if ((FirmwareBytes.Length - FirmwareCount) <= 0)
                                VerifySuccess = true;
                        }
                        else
                        {
                            VerifyNotSuccess = true;
                            LogThis("Error Verify Failed!");
                        }

                    }
                    else
                    {
                        VerifyNotSuccess = true;
                        LogThis("Error Verify Firmware Data#" + PageNumber.ToString());
                    }
                }
                else
                {
                    VerifyNotSuccess = true;
                    LogThis("Error Verify Firmware Addr#" + PageNumber.ToString());
                }
            }

            //Firmware is in the memory now
            if (VerifySuccess)
                FinishUpload();
        }

        /// <summary>
        /// Sends one closing command. On an acknowledgement it drops DTR and RTS and runs the full
        /// connect probe again, which identifies the device afresh and refreshes the firmware
        /// choice.
        /// </summary>
        private void FinishUpload()
        {
            LogThis("----------------------------");
            LogThis("Ending Upload");
            LogThis("----------------------------");

            byte[] buffer;
            byte[] Bytes2;
            int loop = 0;
            int loopfail = 0;
            while (loop < 1 && loopfail < 3)
            {
                //command 9
                buffer = new byte[] { 0x51, 0x20 }; //Q Space
                Write(buffer);
                Bytes2 = ReadBytes(2);
                if (Bytes2[0] == 0x14 && Bytes2[1] == 0x10)
                    loop++;
                else
                    loopfail++;
            }

            // If the closing command fails three times, the port is left open at 115200 and is not
            // probed again.
            if (loopfail < 3)
            {
                //Stop DTR and All
                ClearDTR_RTS();

                LogThis("Firmware Uploaded!");
                // ReconnectOldBaud goes back through SerialConnect. Identification therefore
                // starts again from comboBox2's rate, not from 115200.
                ReconnectOldBaud();
            }
            else
            {
                LogThis("Ending Command Error");
            }
        }

        //******************************

        private void GetVersion()
        {
            // Identifies the device on the open port. A three-byte 'VV' reply starting with 0x05
            // gives the board version. A two-byte 'FF' reply then decides the hardware kind. Only
            // when the first 'FF' byte is below 50 are the 'GG' query and SerialConnected = true
            // reached, so the other kinds leave the port closed and the probe goes on to the next
            // rate.
            byte[] buffer = new byte[2];
            buffer[0] = Convert.ToByte('V');
            buffer[1] = Convert.ToByte('V');
            Write(buffer);
            byte[] Bits = ReadBytes(3);
            if (Bits[0] == 0x05)
            {
                SerialBoardVersion = Bits[1].ToString() + "." + Bits[2].ToString();
                // The revision byte is kept because Bits is overwritten by the next reply, and the
                // other hardware branch still shows it as a character.
                byte BoardRevision = Bits[2];
                try
                {
                    buffer[0] = Convert.ToByte('F');
                    buffer[1] = Convert.ToByte('F');
                    Write(buffer);
                    Bits = ReadBytes(2);
                    // A timed-out reply is all 0xFF (255), so it takes the other branch, not this
                    // one.
                    if (Bits[0] < 50)
                    {
                        SerialHardware = "BMBurner";
                        SerialFirmwareVersion = Bits;

                        //Compare with the latest online Firmware Version
                        if (SerialFirmwareVersion[0] >= 2)
                            CheckSerialUpdate();

                        //try get custom version
                        try
                        {
                            buffer[0] = Convert.ToByte('G');
                            buffer[1] = Convert.ToByte('G');
                            Write(buffer);
                            Bits = ReadBytes(2);
                            SerialCustomVersion = Bits;

                            //verify software version
                            if (SerialCustomVersion[0] > 0 && SerialCustomVersion[0] < 3)
                                comboBox3.SelectedIndex = SerialCustomVersion[0] - 1;
                            SerialConnected = true;
                        }catch { }
                    }
                    else
                    {
                        SerialHardware = "Moates Burn2";
                        // The byte is shown as a character, for example 65 is shown as "A".
                        SerialBoardVersion = Bits[0].ToString() + "." + Bits[1].ToString() + "." + ((char)BoardRevision).ToString();
                    }
                }catch { }
            }
            // Bits holds whichever reply was read last: the 'VV' reply when its first byte was not
            // 0x05, otherwise the 'FF' or 'GG' reply.
            if (Bits[0] == 10)
            {
                SerialHardware = "BMulator";
                SerialBoardVersion = Bits[0].ToString() + "." + Bits[1].ToString() + "." + ((char)Bits[2]).ToString();
            }

            if (SerialConnected)
            {
                //Update Select Firmware to compare SerialFirmwareVersion with the Recipe Version
                SelectFirmware();

                //Check -confirm baudrate & Select recipe
                string s = "";

                if (SerialHardware == "BMBurner")
                    s = SerialHardware + " (firmware:V" + SerialFirmwareVersion[0].ToString() + "." + SerialFirmwareVersion[1].ToString() + ")  Detected!";

                if (SerialConnected)
                {
                    if (s != "")
                        LogThis("----------------------------");
                    LogThis(s);

                    // Maps the rate that worked back to comboBox2: 9600 to index 1, 115200 to
                    // index 4 and 921600 to index 7. A later reconnect then starts at that rate.
                    if (serial.BaudRate == 9600)
                    {
                        comboBox2.SelectedIndex = 1;
                        
                        if (SerialHardware == "BMBurner")
                            LogThis("This BMBurner can be used with Moates Flash&Burn!");
                    }
                    if (serial.BaudRate == 115200)
                    {
                        comboBox2.SelectedIndex = 4;

                        if (SerialHardware == "BMBurner")
                            LogThis("This BMBurner can be used with Crome!");
                    }
                    if (serial.BaudRate == 921600)
                    {
                        comboBox2.SelectedIndex = 7;

                        if (SerialHardware == "BMBurner")
                            LogThis("This BMBurner can be used with BMTune/ElraRen Products!");
                    }

                    if (s != "")
                        LogThis("----------------------------");
                }
            }

            if (!SerialConnected)
            {
                // BaudrateMode names the rate SerialConnect will try next. Mode 3 is the last
                // attempt, so no retry is announced for it.
                LogThis("Device NOT RECONIZED on " + serial.PortName + ":" + serial.BaudRate.ToString());

                if (BaudrateMode == 0)
                    LogThis("Retrying on " + serial.PortName + ":921600");

                if (BaudrateMode == 1)
                    LogThis("Retrying on " + serial.PortName + ":9600");

                if (BaudrateMode == 2)
                    LogThis("Retrying on " + serial.PortName + ":115200");

                try
                {
                    // The port is closed so the next RetryConnect can reopen it at another rate.
                    serial.Close();
                }
                catch { }
            }
        }

        public void CheckUpdate()
        {
            // Compares the downloaded version text with Version. Network or parsing errors are
            // only logged. GitUpdate catches its own errors.
            try
            {
                //Get Version From Github
                string VersionAvailable = new WebClient().DownloadString(Github_Tool_Version);
                //compare Versions
                if (VersionAvailable != Version)
                    GitUpdate();
            }
            catch
            {
                LogThis("Can't check for Updates");
            }
        }

        private void GitUpdate()
        {
            // Downloads the new build next to the running executable, writes a batch file that
            // swaps the files and restarts, starts that batch file and exits at once.
            LogThis("Updating...");

            try
            {
                string executablePath = Assembly.GetExecutingAssembly().Location;
                string executableFilename = Path.GetFileName(executablePath);
                // This is the executable's path without its extension. Suffixes are added without
                // a separator, so C:\App\Tool.exe gives C:\App\ToolUpdate.exe and
                // C:\App\ToolUpdate.bat.
                string updateExecutablePath = Path.Combine(Path.GetDirectoryName(executablePath), Path.GetFileNameWithoutExtension(executablePath));

                // download the update
                byte[] buf = new WebClient().DownloadData(Github_Tool_Download);
                File.Create(updateExecutablePath + "Update.exe").Dispose();
                File.WriteAllBytes(updateExecutablePath + "Update.exe", buf);

                // create the batch file to replace this executable and launch the new one
                string batchFile = "@ECHO OFF"+Environment.NewLine;
                // The batch file waits one second, ends any process with this image name, moves
                // the new file over the old one, deletes itself and starts the replaced
                // executable.
                batchFile += "TIMEOUT /t 1 /nobreak > NUL" + Environment.NewLine;
                batchFile += "TASKKILL /IM \"" + executableFilename + "\" > NUL" + Environment.NewLine;
                batchFile += "MOVE \"" + updateExecutablePath + "Update.exe" + "\" \"" + executablePath + "\"" + Environment.NewLine;
                // %~f0 expands to the batch file's own full path, so DEL removes the running
                // script.
                batchFile += "DEL \"%~f0\" & START \"\" /B \"" + executablePath + "\"" + Environment.NewLine;

                //create
                File.Create(updateExecutablePath + "Update.bat").Dispose();
                File.WriteAllText(updateExecutablePath + "Update.bat", batchFile);

                //run
                ProcessStartInfo info = new ProcessStartInfo(updateExecutablePath + "Update.bat");
                info.CreateNoWindow = true;
                info.UseShellExecute = false;
                info.WorkingDirectory = Path.GetDirectoryName(executablePath);
                Process.Start(info);

                // Exits straight away so the executable is no longer in use when the batch file's
                // MOVE runs.
                Environment.Exit(0);
            }
            catch
            {
                LogThis("UNABLE TO DOWNLOAD FILE");
            }
        }

        //******************************

        public void SelectFirmware()
        {
            // Cleared first, so every path that does not reach the success branch leaves uploads
            // disallowed.
            CanUpdateFirmware = false;
            if (SerialConnected)
            {
                if (SerialHardware == "BMBurner")
                {
                    if (SerialFirmwareVersion[0] >= 2)
                    {
                        // Builds the expected image path from the version and the recipe. For
                        // example, version {2,3} with recipe index 0 gives
                        // firmwares\BMBurner_23_921600.bfw, and index 1 gives the _9600 name.
                        string fullPath="";
                        if (comboBox3.SelectedIndex == 0)
                            fullPath = FirmwareFolder + "\\BMBurner_" + SerialFirmwareVersion[0].ToString() + SerialFirmwareVersion[1].ToString() + "_921600.bfw";
                        if (comboBox3.SelectedIndex == 1)
                            fullPath = FirmwareFolder + "\\BMBurner_" + SerialFirmwareVersion[0].ToString() + SerialFirmwareVersion[1].ToString() + "_9600.bfw";
                        if (comboBox3.SelectedIndex == 2)
                            fullPath = FirmwareFolder + "\\BMBurner_" + SerialFirmwareVersion[0].ToString() + SerialFirmwareVersion[1].ToString() + "_115200.bfw";

                        // Set even when the file is missing, so the user can still pick an image
                        // by hand with button1.
                        CanUpdateFirmware = true;
                        button1.Enabled = true;

                        if (File.Exists(fullPath))
                        {
                            label2.Text = fullPath;

                            label4.Visible = false;
                            // The red warning is shown when the chosen recipe differs from the
                            // recipe the device reported, for example index 0 with a reported
                            // recipe of 2.
                            if (comboBox3.SelectedIndex == 0 && SerialCustomVersion[0] != 1) //BMTune/ElraRen
                                label4.Visible = true;
                            if (comboBox3.SelectedIndex == 1 && SerialCustomVersion[0] != 2) //MFB
                                label4.Visible = true;
                            if (comboBox3.SelectedIndex == 2 && SerialCustomVersion[0] != 3) //Crome
                                label4.Visible = true;

                            button3.Enabled = true;
                        }
                        else
                        {
                            // label2 gets a non-empty placeholder, and Update stays disabled until
                            // a manual file pick.
                            LogThis("Missing firmware file '" + fullPath + "'!");
                            label2.Text = "Select Firmware";
                            button3.Enabled = false;
                        }
                    }
                    else
                    {
                        LogThis("Cannot update the firmware on this BMBurner Version");
                        // DisableUpdateFirmware also clears SerialConnected and closes the port,
                        // so a device below version 2 ends up disconnected.
                        DisableUpdateFirmware();
                    }
                }
                else
                {
                    DisableUpdateFirmware();
                }
            }
        }

        public void DisableUpdateFirmware()
        {
            // The label text depends on the flag's value before it is cleared below.
            if (!SerialConnected)
            {
                button1.Enabled = false;
                label2.Text = "Connect to Device First!";
            }else
                label2.Text = "Select Firmware";
            button3.Enabled = false;
            SerialConnected = false;

            try
            {
                if (serial != null)
                {
                    if (serial.IsOpen)
                    {
                        serial.Close();
                        serial.Dispose();
                    }
                }
            }catch { }
        }

        public byte GetChecksum(byte[] ThisArray)
        {
            // The byte addition wraps modulo 256. For example, {0xF0, 0x20} sums to 0x10.
            byte CheckSum = 0;
            for (int a = 0; a < ThisArray.Length; a++)
                CheckSum += ThisArray[a];
            return CheckSum;
        }

        public void Write(byte[] Bytes)
        {
            // Errors never reach the caller. The inner filter logs everything except
            // TimeoutException, which passes to the outer handler. That handler empties both
            // buffers so stale bytes do not shift the next expected reply.
            try
            {
                try
                {
                    serial.Write(Bytes, 0, Bytes.Length);
                }catch (Exception ex) when (!(ex is TimeoutException)) { LogThis("Serial Error"); }
            }
            catch (TimeoutException)
            {
                LogThis("Write Timeout Exception");
                try
                {
                    serial.DiscardInBuffer();
                    serial.DiscardOutBuffer();
                }
                catch
                {
                    LogThis("Emulator SP.Discard failed");
                }
            }
        }

        public byte ReadByte()
        {
            int loopfail = 0;
            try
            {
                try
                {
                    // Polls BytesToRead roughly every millisecond, up to 1200 times, so the wait
                    // is at least about 1.2 seconds. A timeout or any error returns 0xFF.
                    int TimeOut = 1200;
                    while (serial.BytesToRead < 1 && loopfail < TimeOut)
                    {
                        Thread.Sleep(1);
                        loopfail++;
                    }
                    if (loopfail >= TimeOut)
                    {
                        LogThis("Read Timeout Exception");
                        return 0xFF;
                    }
                    return (byte)serial.ReadByte();
                }catch { LogThis("Serial Error"); return 0xFF;  }
            }
            catch (TimeoutException)
            {
                LogThis("Read Timeout Exception");
                return 0xFF;
            }
        }

        public byte[] ReadBytes(int size)
        {
            // The result is always exactly size bytes long. On a timeout or an error every byte is
            // 0xFF, which fails the caller's reply checks, since they all expect another first
            // byte.
            byte[] Bytes = new byte[size];
            int loopfail = 0;
            try
            {
                try
                {
                    int TimeOut = 1200;
                    // Reading starts only after size bytes are buffered, so one Read call collects
                    // the whole reply.
                    while (serial.BytesToRead < size && loopfail < TimeOut)
                    {
                        Thread.Sleep(1);
                        loopfail++;
                    }
                    if (loopfail >= TimeOut)
                    {
                        for (int a = 0; a < Bytes.Length; a++)
                            Bytes[a] = 0xFF;
                        LogThis("Read Timeout Exception#1");
                    }
                    else
                    {
                        serial.Read(Bytes, 0, size);
                    }
                }catch {
                    for (int a = 0; a < Bytes.Length; a++)
                        Bytes[a] = 0xFF;
                    LogThis("Serial Error");
                }
            }
            catch (TimeoutException)
            {
                for (int a = 0; a < Bytes.Length; a++)
                    Bytes[a] = 0xFF;
                LogThis("Read Timeout Exception#2");
            }
            return Bytes;
        }

        //******************************

        private void ReconnectNewBaud()
        {
            // Reopens the same port at 115200 with shorter timeouts and marks it connected without
            // identifying the device. It then strobes DTR and RTS before the handshake starts.
            LogThis("Changing Baudrate to 115200");
            SerialConnected = false;
            try
            {
                if (serial.IsOpen)
                {
                    serial.Close();
                    serial.Dispose();
                }
            }
            catch { }

            // The port comes from comboBox1's current index. An open failure is logged and leaves
            // SerialConnected false, so button3_Click skips the upload.
            if (AvailablePorts.Count > 0)
            {
                try
                {
                    serial = new SerialPort();
                    serial.PortName = AvailablePorts[comboBox1.SelectedIndex];
                    serial.BaudRate = 115200;
                    serial.ReadTimeout = 200;
                    serial.WriteTimeout = 300;
                    serial.Open();
                    SerialConnected = true;
                    StrobeDTR_RTS();
                }
                catch (Exception ex) { LogThis("Serial Error: " + ex.Message); }
            }
        }

        private void ReconnectOldBaud()
        {
            LogThis("----------------------------");
            LogThis("Reconnecting Device!");
            LogThis("----------------------------");
            // SerialConnect resets the flag too. Clearing it here keeps the caption correct even
            // if that call fails early.
            SerialConnected = false;
            SerialConnect();
        }

        private void StrobeDTR_RTS()
        {
            // Raises DTR for 100 ms, then RTS for 100 ms, and leaves both low. The thread sleeps
            // throughout.
            if (serial.IsOpen)
            {
                LogThis("Strobe DTR and RTS");
                serial.DtrEnable = true;
                Thread.Sleep(100);
                serial.DtrEnable = false;
                serial.RtsEnable = true;
                Thread.Sleep(100);
                serial.RtsEnable = false;
            }
        }
        
        /// <summary>
        /// Drops both lines and pauses 100 ms before the reconnect that follows.
        /// </summary>
        private void ClearDTR_RTS()
        {
            if (serial.IsOpen)
            {
                LogThis("Clear DTR and RTS");
                serial.DtrEnable = false;
                serial.RtsEnable = false;
                Thread.Sleep(100);
            }
        }

        //Serial Open
        private void SerialConnect()
        {
            // Makes up to four RetryConnect attempts: comboBox2's rate, then 921600, 9600 and
            // 115200, stopping at the first where GetVersion sets SerialConnected. For example, a
            // device at 9600 with the combo on 921600 connects on the third attempt.
            SerialConnected = false;
            BaudrateMode = 0;

            try
            {
                if (serial != null)
                {
                    if (serial.IsOpen)
                    {
                        serial.Close();
                        serial.Dispose();
                    }
                }
            }catch { }

            if (AvailablePorts.Count > 0)
            {
                try
                {
                    serial = new SerialPort();
                    // With no port selected, SelectedIndex is -1, so the list lookup throws and
                    // the catch below logs it.
                    serial.PortName = AvailablePorts[comboBox1.SelectedIndex];
                    serial.ReadTimeout = 400;
                    serial.WriteTimeout = 400;

                    if (!SerialConnected)
                    {
                        // An exception from Open inside RetryConnect skips the remaining attempts
                        // and goes straight to the catch below.
                        RetryConnect();
                    }
                        
                    if (!SerialConnected)
                    {
                        BaudrateMode++;
                        RetryConnect();
                    }
                    if (!SerialConnected)
                    {
                        BaudrateMode++;
                        RetryConnect();
                    }
                    if (!SerialConnected)
                    {
                        BaudrateMode++;
                        RetryConnect();
                    }

                    if (!SerialConnected)
                    {
                        // After four failed attempts, the Open and Update buttons are disabled.
                        button1.Enabled = false;
                        button3.Enabled = false;
                    }
                }
                catch (Exception ex) { LogThis("Serial Error: " + ex.Message); }
            }
        }

        public void RetryConnect()
        {
            try
            {
                if (serial != null)
                {
                    if (serial.IsOpen)
                    {
                        serial.Close();
                        serial.Dispose();
                    }
                }
            }
            catch { }

            // comboBox2 is editable, so typed text reaches int.Parse. Non-numeric text throws into
            // SerialConnect's catch.
            if (BaudrateMode == 0)
                serial.BaudRate = int.Parse(comboBox2.Text);
            if (BaudrateMode == 1)
                serial.BaudRate = 921600;
            if (BaudrateMode == 2)
                serial.BaudRate = 9600;
            if (BaudrateMode == 3)
                serial.BaudRate = 115200;

            serial.Open();
            // Waits 150 ms after opening before the first identification query is sent.
            Thread.Sleep(150);
            if (serial.IsOpen)
            {
                LogThis("Connected on " + serial.PortName + ":" + serial.BaudRate.ToString());
                GetVersion();
            }
            // Closes the port whenever identification failed, so the next attempt starts from a
            // closed port.
            if (!SerialConnected)
            {
                try
                {
                    if (serial != null)
                    {
                        if (serial.IsOpen)
                        {
                            serial.Close();
                            serial.Dispose();
                        }
                    }
                }
                catch { }
            }
        }

        //GetPortname
        public void GetPortName()
        {
            // Both lists are rebuilt in the same order on every click on comboBox1, so the indices
            // stay aligned.
            AvailablePorts.Clear();
            comboBox1.Items.Clear();
            foreach (string sPortName in SerialPort.GetPortNames())
            {
                AvailablePorts.Add(sPortName);
                comboBox1.Items.Add(sPortName);
            }
        }

        //******************************

        private void button2_Click(object sender, EventArgs e)
        {
            // Toggles the connection. Disconnecting only closes the port and clears the flag. The
            // buttons keep their state, and SerialLoop updates the caption.
            if (!SerialConnected)
            {
                SerialConnect();
            }
            else
            {
                try
                {
                    if (serial.IsOpen)
                    {
                        serial.Close();
                        serial.Dispose();
                    }
                }
                catch { }
                SerialConnected = false;
            }
        }

        private bool FirmwareSelected()
        {
            // Rejects only empty text. The placeholder strings that label2 can show count as a
            // selection.
            if (label2.Text == string.Empty)
                return false;
            return true;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Filter and extension are set again because button5_Click switches the shared dialog
            // to .ino files.
            openFileDialog1.Filter = "ElraRen Firmware File|*.bfw";
            openFileDialog1.DefaultExt = "*.bfw";
            // Starts in the current user's Documents\Arduino folder.
            openFileDialog1.InitialDirectory = "C:\\Users\\" + Environment.UserName + "\\Documents\\Arduino";
            DialogResult result = openFileDialog1.ShowDialog();
            if (result == DialogResult.OK)
            {
                // The chosen path replaces whatever SelectFirmware set. The upload reads the file
                // from this label.
                label2.Text = openFileDialog1.FileName;
                if (CanUpdateFirmware && SerialConnected)
                    button3.Enabled = true;
            }
        }

        private void LogThis(string ThisText)
        {
            // Appends one line with a trailing newline.
            textBox_Logs.AppendText(ThisText + System.Environment.NewLine);
        }

        private void button4_Click(object sender, EventArgs e)
        {
            textBox_Logs.Text = "";
        }

        private void button3_Click(object sender, EventArgs e)
        {
            // Reconnects at 115200, then runs the whole chain synchronously on the UI thread: the
            // handshake, the upload, the verify, the finish and the reconnect. The window does not
            // handle input until the chain ends.
            if (SerialConnected)
            {
                //Disconnect current Serial, Then Reconnect to the new Baudrate 115200
                ReconnectNewBaud();

                //Send BMBurn.ino Firmware
                if (SerialConnected)
                    UpdateArduino();
            }
        }

        private void button5_Click(object sender, EventArgs e)
        {
            // Runs only if the user confirms this prompt.
            DialogResult result = MessageBox.Show("This Feature is used to extract the Firmware(.bfw) from a Arduino Project (.ino)" + Environment.NewLine + Environment.NewLine + "Do you want to continu?", "Warning!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (result == DialogResult.Yes)
            {
                openFileDialog1.Filter = "Arduino Project File|*.ino";
                openFileDialog1.DefaultExt = "*.ino";
                openFileDialog1.InitialDirectory = "C:\\Users\\" + Environment.UserName + "\\Documents\\Arduino";
                DialogResult result2 = openFileDialog1.ShowDialog();
                if (result2 == DialogResult.OK)
                {
                    bool FoundFile = false;

                    //search files
                    foreach (string path in Directory.EnumerateFiles(Environment.GetEnvironmentVariable("TEMP"), "*.ino.elf", SearchOption.AllDirectories))
                    {
                        string FileNamePath = Path.GetFileName(openFileDialog1.FileName);

                        if (path.Contains(FileNamePath))
                        {
                            LogThis("Found '" + path + "'");

                            byte[] HexFile = File.ReadAllBytes(path);

                            // Copying starts at offset 148. tHexCount counts the bytes from there
                            // up to the first five-byte marker, and setting a past the end stops
                            // the loop.
                            int tStart = 148;
                            int tHexCount = 0;
                            for (int a = tStart; a < HexFile.Length; a++)
                            {
                                if (HexFile[a] == 0x47 && HexFile[a + 1] == 0x43 && HexFile[a + 2] == 0x43 && HexFile[a + 3] == 0x3A && HexFile[a + 4] == 0x20)
                                {
                                    a = HexFile.Length;
                                    // Size is reported in decimal and hex, and as a share of 32256
                                    // bytes. For example, 16128 bytes shows 50.0%.
                                    LogThis("Hex Firmware is " + tHexCount.ToString() + "Bytes - " + tHexCount.ToString("X4") + " - Using " + (tHexCount * 100.0 / 32256).ToString("0.0") + "% of space");
                                }
                                else
                                {
                                    tHexCount++;
                                }
                            }

                            // The copied slice is exactly tHexCount bytes starting at tStart, so
                            // the marker is not included.
                            byte[] FirmwareFile = new byte[tHexCount];
                            for (int a = 0; a < tHexCount; a++)
                                FirmwareFile[a] = HexFile[tStart + a];

                            result2 = saveFileDialog1.ShowDialog();
                            if (result2 == DialogResult.OK)
                            {
                                File.Create(saveFileDialog1.FileName).Dispose();
                                File.WriteAllBytes(saveFileDialog1.FileName, FirmwareFile);
                                // Set only after a file is saved. Cancelling every save dialog
                                // still logs the not-found message.
                                FoundFile = true;
                            }
                        }
                    }

                    if (!FoundFile)
                        LogThis("Didn't found file matching with '"+ Path.GetFileName(openFileDialog1.FileName) + "'");
                }
            }
        }

        private void comboBox1_MouseClick(object sender, MouseEventArgs e)
        {
            // Rescans the ports on each click, so devices plugged in after start appear in the
            // list.
            GetPortName();
        }

        private void comboBox3_SelectedIndexChanged(object sender, EventArgs e) //firmware selection
        {
            // A recipe change re-derives the image path and the warning label for the connected
            // device.
            SelectFirmware();
        }
    }
}
