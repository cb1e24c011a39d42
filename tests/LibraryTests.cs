/*
 * Exercises the general library beneath the program: the interruptible ExtendedThread and its
 * manager, the blocking producer/consumer stream, unit conversions, the file-time comparer,
 * marshalling an event onto a form's thread, and the tab page initializer. Each test builds its
 * own objects and checks them only through public members. Where behaviour depends on threads or a
 * message loop, the tests use real threads and shown forms. The file test works inside a Scratch
 * folder that its disposal cleans up.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.IO;
using Quanonor.PocketPC.TheLibrary.Math;
using Quanonor.PocketPC.TheLibrary.Threading;
using Quanonor.PocketPC.TheLibrary.Windows.Forms;
using Xunit;

namespace WifiGraph.Tests
{
    /// <summary>A worker that sleeps in slices until it is interrupted.</summary>
    public class SleepingThread : ExtendedThread
    {
        /// <summary>
        /// Set only when the library's interrupt exception ends the loop, which tells an interrupt
        /// apart from any other way the thread could stop. It is written on the worker and read by
        /// the test after Join.
        /// </summary>
        public bool Interrupted;
        /// <summary>
        /// Captured on the worker itself, so it reports the priority the library gives its thread
        /// rather than the caller's.
        /// </summary>
        public ThreadPriority Priority;

        public SleepingThread(string name) : base(name) { }

        /// <summary>
        /// The loop never returns on its own. The unqualified Sleep is ExtendedThread's, so
        /// Interrupt reaches it as the library's ThreadInterruptedException rather than the
        /// System.Threading one.
        /// </summary>
        protected override void ThreadStart()
        {
            Priority = Thread.CurrentThread.Priority;
            try
            {
                for (;;)
                    Sleep(1000);
            }
            catch (Quanonor.PocketPC.TheLibrary.ThreadInterruptedException)
            {
                Interrupted = true;
            }
        }
    }

    public class LibraryTests
    {
        [Fact]
        public void ExtendedThreadRunsUntilInterruptedAndLeavesTheManager()
        {
            SleepingThread thread = new SleepingThread("sleeper");
            bool stopped = false;
            thread.Stopped += delegate { stopped = true; };
            thread.Start();
            // Gives the new thread time to start and record its priority before State and the
            // manager's list are checked.
            Thread.Sleep(100);
            Assert.Equal(ExtendedThreadState.Running, thread.State);
            Assert.Equal(ThreadPriority.Normal, thread.Priority);
            Assert.Contains(thread, ExtendedThreadManager.Default.GetThreads());

            thread.Interrupt();
            thread.Join();
            // A short wait after Join before checking the Stopped flag and that the manager no
            // longer lists the thread.
            Thread.Sleep(50);
            Assert.True(thread.Interrupted);
            Assert.True(stopped);
            Assert.Equal(ExtendedThreadState.Terminated, thread.State);
            Assert.DoesNotContain(thread, ExtendedThreadManager.Default.GetThreads());
        }

        [Fact]
        public void ProducerConsumerStreamHandsBytesOverInOrder()
        {
            ProducerConsumerStream stream = new ProducerConsumerStream();
            // Writes of 700 bytes cover 60000: 85 full chunks make 59500, and Math.Min cuts the
            // last write to the remaining 500.
            const int total = 60000;
            Thread producer = new Thread(() =>
            {
                for (int i = 0; i < total; i += 700)
                {
                    byte[] chunk = new byte[Math.Min(700, total - i)];
                    for (int j = 0; j < chunk.Length; j++)
                        chunk[j] = (byte) ((i + j) % 251);
                    stream.Write(chunk, 0, chunk.Length);
                }
            });
            producer.Start();

            byte[] buffer = new byte[1000];
            int received = 0;
            while (received < total)
            {
                // A read may return fewer bytes than asked for, so progress is counted by what
                // came back. Each byte is checked against its absolute position, received + j.
                int read = stream.Read(buffer, 0, buffer.Length);
                for (int j = 0; j < read; j++)
                    Assert.Equal((byte) ((received + j) % 251), buffer[j]);
                received += read;
            }
            producer.Join();
            // Once the producer has finished and all 60000 bytes are taken, a read returns 0.
            Assert.Equal(0, stream.Read(buffer, 0, buffer.Length));
            // Offset 900 plus count 200 reaches 1100, past the end of the 1000-byte buffer, which
            // must throw ArgumentException.
            Assert.Throws<ArgumentException>(() => stream.Read(buffer, 900, 200));
        }

        [Fact]
        public void UnitConverterChainsItsFactors()
        {
            // Worked values: 1 knot is 1.8516 km/h and 10 knots are 11.508 mph, both compared to 4
            // decimals; 2 miles are 10560 feet and 2.5 pounds are 40 ounces.
            Assert.Equal(1.8516, UnitConverter.KnotsToKilometersPerHour(1), 4);
            Assert.Equal(11.508, UnitConverter.KnotsToMilesPerHour(10), 4);
            Assert.Equal(10560, UnitConverter.MilesToFeet(2));
            Assert.Equal(40, UnitConverter.PoundsToOunces(2.5));
        }

        [Fact]
        public void FileInfoComparerSortsOldestFirst()
        {
            using (Scratch scratch = new Scratch())
            {
                FileInfo newer = new FileInfo(scratch.File("newer.wfg", "b"));
                FileInfo older = new FileInfo(scratch.File("older.wfg", "a"));
                // Moving the older file's time an hour back makes the expected order independent
                // of which file was created first.
                older.LastWriteTime = DateTime.Now.AddHours(-1);
                FileInfo[] files = { newer, older };
                Array.Sort(files, FileInfoComparer.LastWriteTimeComparer);
                Assert.Equal(new[] { "older.wfg", "newer.wfg" }, Array.ConvertAll(files, f => f.Name));
                // Through the non-generic IComparer, an argument that isn't a FileInfo compares as
                // equal (0) instead of throwing.
                Assert.Equal(0, ((IComparer) FileInfoComparer.LastWriteTimeComparer).Compare(older, "not a file"));
            }
        }

        [Fact]
        public void EventDispatcherRunsTheHandlerOnTheControlThread()
        {
            using (Form form = new Form())
            {
                form.Show();
                int uiThread = Thread.CurrentThread.ManagedThreadId;
                int handlerThread = 0;
                object seenSender = null;
                EventArgs args = new EventArgs();
                EventArgs seenArgs = null;
                Thread worker = new Thread(() => EventDispatcher.Invoke(form, (s, e) =>
                {
                    handlerThread = Thread.CurrentThread.ManagedThreadId;
                    seenSender = s;
                    seenArgs = e;
                }, "feeder", args));
                worker.Start();
                // While the worker waits in Invoke, the test thread pumps its message queue so the
                // call marshalled to the form can run. The asserts need the handler to have run by
                // the time the worker ends.
                while (worker.IsAlive)
                    Application.DoEvents();
                Assert.Equal(uiThread, handlerThread);
                Assert.Equal("feeder", seenSender);
                Assert.Same(args, seenArgs);
            }
        }

        [Fact]
        public void TabControlInitializerRaisesOncePerPage()
        {
            using (Form form = new Form())
            {
                TabControl tabs = new TabControl();
                TabPage first = new TabPage("first"), second = new TabPage("second");
                tabs.TabPages.Add(first);
                tabs.TabPages.Add(second);
                form.Controls.Add(tabs);
                form.Show();
                ArrayList initialized = new ArrayList();
                // The handler is attached after the form is shown with the first page already
                // selected, so that page is not reported until it is selected again.
                new TabControlInitializer(tabs).Initialize += (s, e) => initialized.Add(e.TabPage);

                tabs.SelectedIndex = 1;
                tabs.SelectedIndex = 0;
                tabs.SelectedIndex = 1;
                // Selecting 1, 0, 1 reports second and then first; selecting page 1 a second time
                // adds nothing, so each page is raised once.
                Assert.Equal(new object[] { second, first }, initialized.ToArray());
            }
        }
    }
}
