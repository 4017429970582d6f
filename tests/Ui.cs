using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDF_Cover.Tests
{
    // Drives windows that the code opens modally: a timer takes each step in turn until it returns true.
    // Mono runs no tick while a tick is running, so a step that opens a window posts it with BeginInvoke.
    internal static class Ui
    {
        public static void Drive(Action start, params Func<bool>[] steps)
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            int next = 0, ticks = 0;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                if (next < steps.Length && steps[next]())
                    next++;
                if (++ticks == 200)             // 20 s: close what is still open, so that the test fails instead of hanging
                {
                    foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).Reverse().ToList())
                        f.Close();
                }
            };
            timer.Start();
            try
            {
                start();
            }
            finally
            {
                timer.Dispose();
            }
            Assert.Equal(steps.Length, next);
        }

        public static T Open<T>(string caption = null) where T : Form =>
            Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible && (caption == null || f.Text == caption));

        // Closes the open window with this caption (a message box), if there is one.
        public static bool Close(string caption)
        {
            var box = Open<Form>(caption);
            box?.Close();
            return box != null;
        }

        public static T Get<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();
    }
}
