/*
 * Lets tests drive MainForm as a user would and serves it package files locally. FormDriver.Run
 * queues each test body onto one shared STA thread and blocks until the body ends. While that
 * thread pumps messages, inside a modal dialog or in WaitFor, a timer answers the open dialogs and
 * records the message box texts. StubServer starts a python3 script on a free loopback port and
 * points the default web proxy at it, so the form's requests are answered from a folder the test
 * fills with WritePackage. The server must exist before Start is clicked, because its constructor
 * is what sets the proxy.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Office_2010_Starter_Offline_Setup_Tool;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs a real MainForm on a thread of its own, answers its modal message boxes and folder dialog
/// from a timer, as a user would, and keeps the texts of the message boxes.
/// </summary>
class FormDriver
{
    /// <summary>
    /// The form made by Open; Get and Field read from it, so Open must come first, and Run disposes
    /// it once the body ends.
    /// </summary>
    public MainForm Form;
    /// <summary>
    /// Texts of the answered message boxes in the order they appeared; tests compare the whole
    /// list.
    /// </summary>
    public readonly List<string> Messages = new List<string>();
    /// <summary>
    /// Result given to every message box; it is No by default, so the question asking to open the
    /// folder is declined unless a test sets Yes.
    /// </summary>
    public DialogResult Answer = DialogResult.No;

    /// <summary>
    /// Windows Forms under Mono posts the download's events to the thread that first made its
    /// synchronization context, so every form of the tests runs on this one thread.
    /// </summary>
    private static readonly BlockingCollection<Action> Work = StartUiThread();

    /// <summary>
    /// Starts a background STA thread that runs each queued action in turn; the queue is never
    /// completed, so the loop just blocks waiting for more work.
    /// </summary>
    private static BlockingCollection<Action> StartUiThread()
    {
        BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        Thread UiThread = new Thread(() =>
        {
            // Set before the first action runs, so every form made on this thread uses a Windows
            // Forms context.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            foreach (Action Next in Queue.GetConsumingEnumerable())
                Next();
        }) { IsBackground = true };
        // Dialogs such as the folder browser need a single-threaded apartment, and the apartment
        // must be set before Start.
        UiThread.SetApartmentState(ApartmentState.STA);
        UiThread.Start();
        return Queue;
    }

    /// <summary>
    /// Runs Body on the form thread and waits for it; an exception thrown there is caught and
    /// rethrown here, wrapped, so the test fails on its own thread and the form thread survives.
    /// </summary>
    public static void Run(Action<FormDriver> Body)
    {
        Exception Failure = null;
        ManualResetEvent Done = new ManualResetEvent(false);
        Work.Add(() =>
        {
            FormDriver Driver = new FormDriver();
            // Saved so that a body which changes the thread culture, as the locale test does,
            // leaves no trace on later tests sharing this thread.
            System.Globalization.CultureInfo Culture = Thread.CurrentThread.CurrentCulture;
            // A Windows Forms timer ticks only while this thread pumps messages, inside a modal
            // dialog's loop or in WaitFor's DoEvents; this is what lets a Click that opens a
            // message box return.
            System.Windows.Forms.Timer AnswerTimer = new System.Windows.Forms.Timer { Interval = 50 };
            AnswerTimer.Tick += (s, e) => Driver.AnswerDialogs();
            AnswerTimer.Start();
            try { Body(Driver); }
            catch (Exception Exc) { Failure = Exc; }
            // Cleanup runs even after a failure because the exception was caught above; Done is
            // set last, so the caller resumes only after teardown.
            AnswerTimer.Dispose();
            if (Driver.Form != null)
                Driver.Form.Dispose();
            Thread.CurrentThread.CurrentCulture = Culture;
            Done.Set();
        });
        Done.WaitOne();
        if (Failure != null)
            throw new Exception("Failed on the form's thread", Failure);
    }

    public MainForm Open()
    {
        Form = new MainForm();
        Form.Show();
        return Form;
    }

    /// <summary>
    /// Message boxes get Answer after their text is recorded; any other modal dialog, such as the
    /// folder browser, gets OK.
    /// </summary>
    private void AnswerDialogs()
    {
        // Copied to a list first, because setting DialogResult closes the dialog and changes
        // Application.OpenForms during the loop.
        foreach (Form Dialog in Application.OpenForms.Cast<Form>().Where(F => F.Modal).ToList())
        {
            if (Dialog.GetType().Name == "MessageBoxForm")
            {
                // Reads the text from the message box form's private field by reflection, so this
                // depends on that field existing in the Windows Forms implementation in use.
                Messages.Add((string)Dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Dialog));
                Dialog.DialogResult = Answer;
            }
            else
                Dialog.DialogResult = DialogResult.OK;
        }
    }

    /// <summary>
    /// Searches only the form's top-level controls; a missing name yields null, and a control of
    /// another type throws InvalidCastException.
    /// </summary>
    public T Get<T>(string Name) where T : Control
    {
        return (T)Form.Controls[Name];
    }

    /// <summary>
    /// Reads a private MainForm field by name, for objects a test must prepare before clicking,
    /// such as the folder dialog.
    /// </summary>
    public object Field(string Name)
    {
        return typeof(MainForm).GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
    }

    public void Click(string ButtonName)
    {
        Get<Button>(ButtonName).PerformClick();
    }

    /// <summary>
    /// Pumps messages every 10 ms until Condition holds, so download events and the answer timer
    /// keep running; after 30 seconds it throws with the messages seen so far, to show where the
    /// form stopped.
    /// </summary>
    public void WaitFor(Func<bool> Condition)
    {
        DateTime Deadline = DateTime.Now.AddSeconds(30);
        while (!Condition())
        {
            if (DateTime.Now > Deadline)
                throw new TimeoutException("Messages so far: " + string.Join(" | ", Messages));
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// The state tests wait for before asserting: the Start button is labelled Start and enabled,
    /// and the destination box is enabled.
    /// </summary>
    public bool Idle()
    {
        return Get<Button>("StartButton").Text == "Start" && Get<Button>("StartButton").Enabled && Get<TextBox>("DestinationFolderTextBox").Enabled;
    }
}

/// <summary>
/// The Click-to-Run server stand-in (stubs/c2r-server.py) on a folder of the test's own, at a
/// port of its own, reached through WebRequest.DefaultWebProxy as the vendor's host.
/// </summary>
class StubServer : IDisposable
{
    /// <summary>
    /// Package path under the server root, also used in the URLs written to PackageProperties.xml.
    /// </summary>
    public const string PackageFolder = "ConsumerC2R/en-us/14.0.4763.1000";
    public static readonly string StubsFolder = FindStubs();
    /// <summary>
    /// Each server gets a fresh random temp folder, so it serves only its own test's files.
    /// </summary>
    public readonly string Root = TempFolder();
    private readonly Process ServerProcess;

    /// <summary>
    /// Pause is formatted in invariant culture, so a value such as 0.05 is written with a dot
    /// whatever the thread culture is.
    /// </summary>
    public StubServer(double Pause = 0)
    {
        // Binding to port 0 lets the system pick a free port; the listener is stopped so the
        // script can take that port.
        TcpListener Probe = new TcpListener(IPAddress.Loopback, 0);
        Probe.Start();
        int Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
        Probe.Stop();
        ServerProcess = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" {1} \"{2}\" {3}", Path.Combine(StubsFolder, "c2r-server.py"), Port, Root, Pause.ToString(System.Globalization.CultureInfo.InvariantCulture))) { UseShellExecute = false });
        // Polls until the script accepts connections; after 102 failed attempts about 50 ms apart,
        // the last SocketException is rethrown.
        for (int Try = 0; ; Try++)
        {
            try { new TcpClient("127.0.0.1", Port).Close(); break; }
            catch (SocketException) { if (Try > 100) throw; Thread.Sleep(50); }
        }
        // Every WebRequest without a proxy of its own now goes to the script, so requests for the
        // package host's URLs are answered from Root.
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
    }

    /// <summary>Writes PackageProperties.xml and each file (name, size, version, relative root).</summary>
    public void WritePackage(params string[][] Files)
    {
        string Folder = Path.Combine(Root, PackageFolder);
        Directory.CreateDirectory(Folder);
        string Entries = "";
        // Each entry is {name, byte size, version, RelativeRoot}; the body is built by Content, so
        // its length equals the listed size.
        foreach (string[] File in Files)
        {
            System.IO.File.WriteAllText(Path.Combine(Folder, File[0]), Content(File[0], File[2], int.Parse(File[1])));
            Entries += string.Format("<File ID=\"{0}\" RelativePath=\"{0}\" ByteSize=\"{1}\" Version=\"{2}\" RelativeRoot=\"{3}\" ServerLocation=\"http://c2r.microsoft.com/{4}/{0}\" />", File[0], File[1], File[2], File[3], PackageFolder);
        }
        // The listing is written after the files and overwritten on each call, so a second
        // WritePackage replaces what the form sees.
        WritePackageProperties(string.Format("<PackageProperties ProductId=\"P1\"><Files>{0}</Files></PackageProperties>", Entries));
    }

    public void WritePackageProperties(string Xml)
    {
        Directory.CreateDirectory(Path.Combine(Root, PackageFolder));
        File.WriteAllText(Path.Combine(Root, PackageFolder, "PackageProperties.xml"), Xml);
    }

    /// <summary>
    /// Repeats "name vversion\n" and cuts it to Size characters. For a.cab version 1, the line has
    /// 9 characters, 3000/9+1 = 334 copies give 3006, and the cut keeps 3000. The version inside
    /// the text lets tests tell an updated file from the old one.
    /// </summary>
    public static string Content(string Name, string Version, int Size)
    {
        string Line = Name + " v" + Version + "\n";
        return string.Concat(Enumerable.Repeat(Line, Size / Line.Length + 1)).Substring(0, Size);
    }

    public static string TempFolder()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    }

    /// <summary>
    /// Walks up from the test binaries' folder to the first ancestor holding stubs/c2r-server.py;
    /// it runs once, as a static initializer.
    /// </summary>
    private static string FindStubs()
    {
        for (DirectoryInfo Folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); Folder != null; Folder = Folder.Parent)
            if (File.Exists(Path.Combine(Folder.FullName, "stubs", "c2r-server.py")))
                return Path.Combine(Folder.FullName, "stubs");
        throw new FileNotFoundException("stubs/c2r-server.py");
    }

    /// <summary>
    /// Kills the script and waits for it to exit, so it is gone before the next test starts.
    /// </summary>
    public void Dispose()
    {
        ServerProcess.Kill();
        ServerProcess.WaitForExit();
    }
}
