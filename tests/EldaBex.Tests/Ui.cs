using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EldaBex.Tests
{
    /// <summary>Helpers: pumping the window messages of the test's thread, and browser_param documents.</summary>
    static class Ui
    {
        /// <summary>Pumps messages until the condition holds; fails after the timeout.</summary>
        public static void WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out waiting");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static void Pump(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds) { Application.DoEvents(); Thread.Sleep(10); }
        }

        public static T OpenForm<T>() where T : Form => Application.OpenForms.OfType<T>().LastOrDefault();

        /// <summary>Closes every message box the code shows while the action runs.</summary>
        public static void DismissingMessageBoxes(Action action)
        {
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                        box.Close();
                };
                timer.Start();
                action();
            }
        }

        public static string TempFile(string name, string content)
        {
            var dir = Path.Combine(Path.GetTempPath(), "eldabex-tests");
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        public static string Page(string name, string title, string body = "") =>
            TempFile(name, $"<html><head><title>{title}</title></head><body><p>{title}</p>{body}</body></html>");

        /// <summary>A non-modal browser_param; form and browser hold extra elements.</summary>
        public static string Param(string browser, string form = "") =>
            $"<browser_param><form><modal>0</modal>{form}</form><browser>{browser}</browser></browser_param>";
    }
}
