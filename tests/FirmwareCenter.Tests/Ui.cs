using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FirmwareCenter.Tests
{
    /// <summary>
    /// One Windows Forms thread for the whole run, as the program has; tests hand work to it and
    /// poll for what the windows show. Each test gets a fresh working folder.
    /// </summary>
    public static class Ui
    {
        static readonly Lazy<Control> marshalControl = new Lazy<Control>(StartThread);

        static Control marshal => marshalControl.Value;

        // Not a static constructor: the UI thread must not wait on this type's initialisation.
        static Control StartThread()
        {
            Control control = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                // What a window's handler throws after its test has ended must not stop this thread.
                Application.ThreadException += (s, e) => Console.WriteLine("UI thread: " + e.Exception.Message);
                control = new Control();
                control.CreateControl();
                var handle = control.Handle;
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            return control;
        }

        public static T Run<T>(Func<T> func) => (T)marshal.Invoke(func);

        public static void Run(Action action) => marshal.Invoke(action);

        /// <summary>Starts work on the UI thread without waiting, for calls that block in a dialog.</summary>
        public static void Post(Action action) => marshal.BeginInvoke(action);

        public static bool WaitFor(Func<bool> condition, int ms = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                if (Run(condition)) return true;
                Thread.Sleep(50);
            }
            return false;
        }

        public static Form1 ShowMainWindow() => Run(() => { var f = new Form1(); f.Show(); return f; });

        /// <summary>A new empty working folder, which the stand-ins read COM links from.</summary>
        public static string NewWorkDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "fc-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            return dir;
        }

        public static T Field<T>(object owner, string name) =>
            owner is Type type
                ? (T)type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null)
                : (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

        static Form MessageBoxForm() => OpenForms().LastOrDefault(f => f.GetType().Name == "MessageBoxForm");

        /// <summary>The text of the message box showing now, or null.</summary>
        public static string MessageBoxText()
        {
            var box = MessageBoxForm();
            return box == null ? null : Run(() => Field<string>(box, "msgbox_text"));
        }

        public static void CloseMessageBox(DialogResult result = DialogResult.OK)
        {
            var box = MessageBoxForm();
            Run(() => { box.DialogResult = result; box.Close(); });
        }

        /// <summary>Open message boxes and other forms, newest last.</summary>
        public static Form[] OpenForms() => Run(() => Application.OpenForms.Cast<Form>().ToArray());
    }
}
