using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ITF_8300RXTool;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ITF_8300RXTool.Tests
{
    /// <summary>
    /// Reaches FRM_Main's private members, and answers the message boxes and file dialogs that the tool shows.
    /// </summary>
    static class Ui
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>
        /// The main window with its handle (so that Invoke works) but not shown: Mono's drawing is not
        /// safe from two threads, and the reader thread draws its message boxes.
        /// </summary>
        public static FRM_Main NewMain()
        {
            FRM_Main f = new FRM_Main();
            Assert.NotEqual(IntPtr.Zero, f.Handle);
            return f;
        }

        /// <summary>Raises the control's Click, as the user's click does.</summary>
        public static void Click(Control c)
        {
            Call(c, "OnClick", EventArgs.Empty);
        }

        public static T Get<T>(object o, string name)
        {
            Type t = o.GetType();
            while (t.GetField(name, Any) == null)
            {
                t = t.BaseType;
            }
            return (T)t.GetField(name, Any).GetValue(o);
        }

        public static void Set(object o, string name, object value)
        {
            o.GetType().GetField(name, Any).SetValue(o, value);
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, Any).Invoke(o, args);
        }

        /// <summary>A field of Set_Data.</summary>
        public static byte Setting(FRM_Main f, string name)
        {
            object data = Get<object>(f, "Set_Data");
            return (byte)data.GetType().GetField(name).GetValue(data);
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Chooses an item, as the user's choice does.</summary>
        public static void Choose(ComboBox c, int index)
        {
            c.SelectedIndex = index;
            Call(c, "OnSelectionChangeCommitted", EventArgs.Empty);
        }

        public static void Background(ThreadStart run)
        {
            new Thread(run) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs act on this thread and pumps its messages until nBoxes message boxes have been
        /// answered with their first button (OK); a file dialog gets sFile. Gives the boxes' texts.
        /// </summary>
        public static List<string> Run(Action act, int nBoxes, string sFile = null)
        {
            List<string> texts = new List<string>();
            HashSet<Form> seen = new HashSet<Form>();
            bool done = false;

            Thread presser = new Thread(() =>
            {
                while (!Volatile.Read(ref done))
                {
                    Thread.Sleep(50);
                    Form[] forms;
                    try { forms = Application.OpenForms.Cast<Form>().ToArray(); } catch (InvalidOperationException) { continue; }
                    // a box is pressed again on each round until it has closed
                    foreach (Form box in forms.Where(b => b.Visible))
                    {
                        try
                        {
                            if (box.GetType().Name == "MessageBoxForm")
                            {
                                if (seen.Add(box))
                                {
                                    lock (texts) texts.Add(Get<string>(box, "msgbox_text"));
                                }
                                box.BeginInvoke((Action)(() => Get<Button[]>(box, "buttons")[0].PerformClick()));
                            }
                            else if (box.GetType().Name == "DialogForm")
                            {
                                FileDialog dialog = Get<FileDialog>(box, "owner");
                                box.BeginInvoke((Action)(() =>
                                {
                                    Get<ComboBox>(dialog, "fileNameComboBox").Text = sFile;
                                    Get<Button>(dialog, "openSaveButton").PerformClick();
                                }));
                            }
                        }
                        catch (InvalidOperationException)
                        {
                            // it closed meanwhile
                        }
                    }
                }
            });
            presser.Start();
            try
            {
                act();
                DateTime end = DateTime.Now.AddSeconds(10);
                while (DateTime.Now < end && (texts.Count < nBoxes || Application.OpenForms.Cast<Form>().Any(b => b.GetType().Name == "MessageBoxForm")))
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }
            finally
            {
                Volatile.Write(ref done, true);
                presser.Join();
            }
            lock (texts) return texts.ToList();
        }
    }
}
