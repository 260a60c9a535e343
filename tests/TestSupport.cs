/*
 * Shared helpers for the tests: a throwaway working folder, ways to find controls and menu items
 * and feed them clicks and keys, a message-pump wait, and a proxy that sends every web request to
 * a local port. Test parallelization is switched off for the assembly because TempWorkingFolder
 * changes the process-wide current directory and the download test replaces
 * WebRequest.DefaultWebProxy. Find and ClickMenu use Single, so a missing or duplicated name or
 * menu text fails the test at once.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WebImageLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NijiView.Tests
{
    /// <summary>
    /// Runs a test in a new empty working folder, since the program reads and writes
    /// NijiConn.settings and img/ there.
    /// </summary>
    public sealed class TempWorkingFolder : IDisposable
    {
        /// <summary>
        /// Captured by the field initializer, before the constructor moves into the new folder.
        /// </summary>
        private readonly string previous = Directory.GetCurrentDirectory();
        /// <summary>
        /// A GUID in the name keeps each instance's folder distinct; it is created here, before the
        /// constructor switches into it.
        /// </summary>
        public readonly string Path = Directory.CreateDirectory(
            System.IO.Path.Combine(System.IO.Path.GetTempPath(), "nijiview-" + Guid.NewGuid().ToString("N"))).FullName;

        public TempWorkingFolder()
        {
            Directory.SetCurrentDirectory(Path);
        }

        public void Dispose()
        {
            // The previous directory is restored first so the folder being deleted is no longer
            // current; deletion is recursive to remove whatever the program wrote.
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(Path, true);
        }
    }

    public static class UI
    {
        public static WebImage Picture(string url, int width, int height)
        {
            WebImage webImage = new WebImage(url);
            // A blank bitmap of the given size is enough, as the tests check sizes and addresses,
            // not pixels.
            webImage.setImage(new Bitmap(width, height));
            return webImage;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls; Single fails if the name matches none or several.
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static void ClickMenu(Form form, string menu, string item)
        {
            MenuItem top = form.Menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == menu);
            top.MenuItems.Cast<MenuItem>().Single(m => m.Text == item).PerformClick();
        }

        /// <summary>A key press as the control's key handler receives it.</summary>
        public static void Press(Control control, Keys key)
        {
            // Calls the protected OnKeyDown directly, so no focus or real window message is
            // needed.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new KeyEventArgs(key) });
        }

        /// <summary>A single left click as the control's mouse handler receives it.</summary>
        public static void Click(Control control, int x, int y)
        {
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        public static bool PumpUntil(Func<bool> done, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < end)
            {
                // Runs pending window messages every 10 ms so timers and other work queued on the
                // form proceed while the test waits.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // done is checked once more after the loop, so a condition met right at the deadline
            // still counts; with a condition that is never true this just pumps for the given
            // time.
            return done();
        }
    }

    /// <summary>
    /// The stand-in on 127.0.0.1 as the programs' proxy, counting how often a thread is read.
    /// </summary>
    public sealed class ThreadReadCounter : IWebProxy
    {
        private readonly Uri address;
        /// <summary>
        /// Incremented with Interlocked from the program's request threads and read by the test.
        /// </summary>
        public int Reads;

        public ThreadReadCounter(int port)
        {
            address = new Uri("http://127.0.0.1:" + port);
        }

        public ICredentials Credentials { get; set; }

        public Uri GetProxy(Uri destination)
        {
            // Only .dat requests count, so picture downloads do not add to the reads; every
            // destination, counted or not, goes to the local address.
            if (destination.AbsolutePath.EndsWith(".dat")) Interlocked.Increment(ref Reads);
            return address;
        }

        public bool IsBypassed(Uri host)
        {
            // Nothing bypasses the proxy, so even loopback targets go to the local server.
            return false;
        }
    }
}
