/*
 * Test helpers that open the program's main window, drive it, and answer its dialogs. Open points
 * the form at an update server through an environment variable and pumps the message loop until
 * the log shows start-up. Answer uses a timer to find each dialog's button by its text and click
 * it. Start and Serve launch helper processes from the folder holding "stubs" and poll until they
 * are ready.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArduinoUpdater.Tests
{
    // Drives Form1 as a person would: its designer's controls, clicks, and answers to its dialogs.
    static class Ui
    {
        public static readonly string Root = FindRoot(AppContext.BaseDirectory);

        static string FindRoot(string dir)
        {
            // Walks up one parent folder per call from the test binary's folder until it finds one
            // that holds "stubs".
            return Directory.Exists(Path.Combine(dir, "stubs")) ? dir : FindRoot(Path.GetDirectoryName(dir));
        }

        // Starts the program's window and waits for its start-up timer; with no server given, nothing answers.
        public static Form1 Open(string updateServer = null)
        {
            // The variable is set before the form is built. By default it points at a loopback
            // port that was free a moment ago.
            Environment.SetEnvironmentVariable("UPDATE_SERVER", updateServer ?? "http://127.0.0.1:" + FreePort() + "/");
            Form1 form = new Form1();
            form.Show();
            // Waits up to ten seconds for "Initialized" and returns the form even if it never
            // appears.
            Pump(() => Log(form).Contains("Initialized"));
            return form;
        }

        public static T Get<T>(Form1 form, string name)
        {
            // Reaches designer fields by name, public or not. A wrong name makes GetField return
            // null, so GetValue throws.
            return (T)typeof(Form1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(form);
        }

        public static void Click(Form1 form, string button)
        {
            Get<Button>(form, button).PerformClick();
        }

        public static string Log(Form1 form)
        {
            return form.textBox_Logs.Text;
        }

        public static void Pump(Func<bool> until, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // The condition is checked before each pump, so one that already holds returns at
            // once. Timing out ends quietly, without failing.
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        // Answers the dialogs that the next click opens, in order: a button's text, or "button=file" for a file dialog.
        public static void Answer(params string[] steps)
        {
            Queue<string> answers = new Queue<string>(steps);
            // A person's desktop folder exists: Mono's file dialog opens there when the program's folder is missing.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // The last open form that is not Form1 is taken to be the current dialog.
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => !(f is Form1));
                List<Control> controls = dialog == null ? new List<Control>() : All(dialog).ToList();
                string[] answer = answers.Peek().Split('=');
                Button button = controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == answer[0]);
                // No matching button yet means the dialog is not open. The answer stays queued and
                // is tried again on the next 200 ms tick.
                if (button == null)
                    return;
                if (answer.Length > 1)
                    controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = answer[1];
                // Dequeued before the click, so a tick that runs while the click opens another
                // modal dialog already sees the next answer.
                answers.Dequeue();
                if (answers.Count == 0)
                    timer.Dispose();
                button.PerformClick();
            };
            timer.Start();
        }

        static IEnumerable<Control> All(Control parent)
        {
            // Depth-first: each control comes before its children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused loopback port. It is read and then released
            // for the caller to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Starts a stand-in and waits until it is ready.
        public static Process Start(string file, string arguments, Func<bool> ready)
        {
            Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, WorkingDirectory = Root });
            Pump(ready);
            return process;
        }

        // Serves a folder over HTTP on 127.0.0.1, as the update server would.
        public static Process Serve(string directory, out string url)
        {
            int port = FreePort();
            url = "http://127.0.0.1:" + port + "/";
            return Start("python3", "-m http.server --bind 127.0.0.1 " + port + " --directory " + directory, () =>
            {
                try
                {
                    // Ready once a connection succeeds. A refused connection throws
                    // SocketException, and polling goes on for up to Pump's ten seconds.
                    new TcpClient("127.0.0.1", port).Close();
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            });
        }
    }
}
