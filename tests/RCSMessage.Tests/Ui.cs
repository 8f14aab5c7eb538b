using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RCSMessage.Tests
{
    /// <summary>
    /// Drives the program's windows as a user would under Xvfb: their controls and handlers are
    /// reached through reflection, and their message loop runs while a test waits.
    /// </summary>
    internal static class Ui
    {
        public static T Field<T>(object form, string name) =>
            (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form);

        public static void Call(object form, string method, params object?[] arguments) =>
            form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(form, arguments);

        public static void Click(object form, string handler) => Call(form, handler, form, EventArgs.Empty);

        public static void Pump(Func<bool> condition, int seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, $"Not reached within {seconds} s");
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }
    }

    /// <summary>
    /// Presses the first of the named buttons that each message box shown while it lives has, and
    /// keeps their captions in order.
    /// </summary>
    internal sealed class MessageBoxAnswerer : IDisposable
    {
        public readonly List<string> Captions = new List<string>();
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 100 };

        public MessageBoxAnswerer(params string[] buttons)
        {
            _timer.Tick += (s, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    Captions.Add(box.Text);
                    box.Controls.OfType<Button>().First(b => buttons.Length == 0 ? b.Text == "OK" : buttons.Contains(b.Text)).PerformClick();
                }
            };
            _timer.Start();
        }

        public void Dispose() => _timer.Dispose();
    }
}
