using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WifiGraph.Tests
{
    /// <summary>
    /// A scratch folder and the stand-in's settings (environment variables) for one test.
    /// </summary>
    public sealed class Scratch : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "wifigraph-" + Guid.NewGuid().ToString("N"));

        public Scratch()
        {
            Directory.CreateDirectory(Folder);
        }

        public string File(string name, string content)
        {
            string path = Path.Combine(Folder, name);
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        /// <summary>Points the stand-in's serial port COM<paramref name="port"/>: at a file.</summary>
        public void Port(int port, string path)
        {
            Environment.SetEnvironmentVariable("WIFIGRAPH_COM" + port, path);
        }

        /// <summary>Writes the stand-in's adapter file and points WIFIGRAPH_ADAPTER at it.</summary>
        public string Adapter(params string[] accessPoints)
        {
            string path = File("adapter.txt", "driver TIACXWLN1\ndescription TI ACX111 Wireless LAN\n" + string.Join("\n", accessPoints) + "\n");
            Environment.SetEnvironmentVariable("WIFIGRAPH_ADAPTER", path);
            return path;
        }

        public void Dispose()
        {
            for (int port = 0; port < 10; port++)
                Environment.SetEnvironmentVariable("WIFIGRAPH_COM" + port, null);
            Directory.Delete(Folder, true);
        }
    }
}

namespace WifiGraph.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>
    /// Answers the message boxes and dialogs that the program shows while a test runs, from
    /// whichever thread shows them: a message box is noted and answered with Answer; any other
    /// modal form is handed to OnForm on its own thread, which must close it.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        public readonly List<string> Seen = new List<string>();
        /// <summary>The thread each message box, "caption: text", was shown on.</summary>
        public readonly Dictionary<string, System.Threading.Thread> ShownOn = new Dictionary<string, System.Threading.Thread>();
        public DialogResult Answer = DialogResult.OK;
        public Action<Form> OnForm;

        private readonly HashSet<Form> _handled = new HashSet<Form>();
        private readonly Dictionary<Form, DateTime> _seen = new Dictionary<Form, DateTime>();
        private readonly System.Threading.Timer _timer;

        public Dialogs(Action<Form> onForm = null)
        {
            OnForm = onForm;
            _timer = new System.Threading.Timer(Poll, null, 100, 100);
        }

        private void Poll(object state)
        {
            Form[] forms;
            try
            {
                forms = Application.OpenForms.Cast<Form>().ToArray();
            }
            catch (InvalidOperationException)
            {
                return;
            }
            foreach (Form form in forms)
            {
                bool isBox = form.GetType().Name == "MessageBoxForm";
                if (!form.Visible || !form.IsHandleCreated || !(isBox || (form.Modal && OnForm != null)))
                    continue;
                lock (_handled)
                {
                    // A form is handled once, and only once it has been up for a moment, as a
                    // user would see it.
                    if (!_seen.ContainsKey(form))
                        _seen[form] = DateTime.Now;
                    if (DateTime.Now - _seen[form] < TimeSpan.FromMilliseconds(300) || !_handled.Add(form))
                        continue;
                }
                Form target = form;
                form.BeginInvoke((MethodInvoker) (() =>
                {
                    if (isBox)
                        AnswerBox(target);
                    else
                        OnForm(target);
                }));
            }
        }

        private void AnswerBox(Form box)
        {
            FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo buttons = box.GetType().GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance);
            lock (Seen)
            {
                Seen.Add(box.Text + ": " + text.GetValue(box));
                ShownOn[Seen.Last()] = System.Threading.Thread.CurrentThread;
            }
            Button[] choices = ((Button[]) buttons.GetValue(box)).Where(b => b != null).ToArray();
            (choices.FirstOrDefault(b => b.DialogResult == Answer) ?? choices[0]).PerformClick();
        }

        /// <summary>The texts of the message boxes answered so far, each as "caption: text".</summary>
        public string[] Messages
        {
            get { lock (Seen) return Seen.ToArray(); }
        }

        /// <summary>Waits, pumping this thread's messages, until a message box containing the text was answered.</summary>
        public string WaitFor(string text, int milliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                string found = Messages.FirstOrDefault(m => m.Contains(text));
                if (found != null)
                    return found;
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            throw new TimeoutException("No message box with \"" + text + "\"; seen: " + string.Join(" | ", Messages));
        }

        public void Dispose()
        {
            _timer.Dispose();
        }

        /// <summary>Finds a control of a form by its field name in the form's class.</summary>
        public static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                    return (T) field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }
    }
}
