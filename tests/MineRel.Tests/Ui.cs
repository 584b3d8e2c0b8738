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
using SelteTia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MineRel.Tests
{
    /// <summary>
    /// Drives the real MainForm on an STA thread of its own, with the data file in a folder of the
    /// test run's own, and answers its modal dialogs as a user would.
    /// </summary>
    internal static class Ui
    {
        private static readonly Queue<Action<Form>> answers = new Queue<Action<Form>>();
        private static Form answered;
        private static Exception answerError;

        /// <summary>Titles of the dialogs answered in the current run, in order.</summary>
        public static readonly List<string> Dialogs = new List<string>();

        static Ui()
        {
            // Set before StorageEngine is first touched, so the data file never is a real user's.
            string dir = Path.Combine(Path.GetTempPath(), "minerel-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
        }

        public static string DbFile { get { return StorageEngine.DbFilePath; } }

        /// <summary>The database as it is saved on disk.</summary>
        public static LocalDatabase Saved { get { return StorageEngine.LoadOrCreate(); } }

        /// <summary>
        /// Starts the program as Main does, on a fresh data folder unless fresh is false, runs the
        /// body once its window is shown, then closes it. Every answer queued must be used.
        /// </summary>
        public static void Run(Action<MainForm> body, bool fresh = true)
        {
            if (fresh && File.Exists(DbFile)) File.Delete(DbFile);
            answers.Clear();
            Dialogs.Clear();
            answerError = null;
            Exception error = null;
            Thread t = new Thread(() =>
            {
                try
                {
                    MainForm form = new MainForm();
                    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += (s, e) => AnswerNext();
                    timer.Start();
                    form.Shown += (s, e) => form.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            body(form);
                            if (answerError != null) throw answerError;
                            Assert.True(answers.Count == 0, "a dialog that was waited for never opened");
                        }
                        catch (Exception ex) { error = ex; }
                        finally { timer.Dispose(); form.Close(); }
                    }));
                    Application.Run(form);
                }
                catch (Exception ex) { error = ex; }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            if (!t.Join(TimeSpan.FromMinutes(2))) throw new TimeoutException("the main window did not close");
            if (error != null) throw new Exception("failed inside the window: " + error.Message, error);
        }

        private static void AnswerNext()
        {
            Form dlg = Application.OpenForms.Cast<Form>().LastOrDefault(f => !(f is MainForm) && f.Visible);
            if (dlg == null || dlg == answered || answers.Count == 0) return;
            answered = dlg;
            Dialogs.Add(dlg.Text);
            try
            {
                answers.Dequeue()(dlg);
            }
            catch (Exception ex)
            {
                // Closed so that the click that opened it returns and the test can fail.
                answerError = ex;
                dlg.Close();
            }
        }

        /// <summary>
        /// Queues the answer to the next modal dialog: act is done to it as a user would. Queue it
        /// before the click that opens the dialog, since that click returns only once it closes.
        /// </summary>
        public static void Answer(Action<Form> act)
        {
            answers.Enqueue(act);
        }

        /// <summary>Answers the next dialog: fill types into its boxes, then the button whose text holds press (the first when null) is pressed.</summary>
        public static void Answer(string press = null, Action<Form> fill = null)
        {
            Answer(dlg =>
            {
                if (fill != null) fill(dlg);
                All<Button>(dlg).First(b => b.Visible && (press == null || b.Text.Contains(press))).PerformClick();
            });
        }

        /// <summary>Answers the save dialog with path, then the message that follows the save.</summary>
        public static void SaveAs(string path)
        {
            Answer("Save", dlg => All<ComboBox>(dlg).Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path);
            Answer();
        }

        /// <summary>Presses the button whose text holds text, as a user clicks it.</summary>
        public static void Click(Control root, string text)
        {
            All<Button>(root).Single(b => b.Text.Contains(text)).PerformClick();
        }

        /// <summary>Strikes a key (xdotool's name for it) on the focused window, through the X server as a user does.</summary>
        public static void Key(string key)
        {
            using (Process xdotool = Process.Start("xdotool", "key " + key))
            {
                while (!xdotool.HasExited) Application.DoEvents();
            }
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(20);
                Application.DoEvents();
            }
        }

        /// <summary>Selects the tab page at index, as a user clicks its header.</summary>
        public static void Tab(MainForm form, int index)
        {
            Field<TabControl>(form, "mainTabs").SelectedIndex = index;
            Application.DoEvents();
        }

        public static void Type(MainForm form, string box, string text)
        {
            Field<Control>(form, box).Text = text;
        }

        /// <summary>A path in the test run's own folder, with no file there yet.</summary>
        public static string OwnFile(string name)
        {
            string path = Path.Combine(Path.GetDirectoryName(StorageEngine.DataDir), name);
            File.Delete(path);
            return path;
        }

        /// <summary>A loopback port that nothing listens on.</summary>
        public static string FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port.ToString();
        }

        public static IEnumerable<T> All<T>(Control root) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T) yield return (T)c;
                foreach (T inner in All<T>(c)) yield return inner;
            }
        }

        public static T Field<T>(MainForm form, string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>The cell texts of a grid's rows, as shown on screen.</summary>
        public static List<string[]> Rows(MainForm form, string grid)
        {
            return Field<DataGridView>(form, grid).Rows.Cast<DataGridViewRow>()
                .Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)).ToArray()).ToList();
        }
    }
}
