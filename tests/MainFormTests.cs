/*
 * Drives the main form end to end. Each test saves known settings with Remember, fills a
 * StubServer folder when downloads are involved, and then opens the form inside FormDriver.Run.
 * The tests cover start-up defaults, browsing, a first download, an incremental update, stopping,
 * closing, the To Go destination rules, and each check that ends Start before any file is written.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Office_2010_Starter_Offline_Setup_Tool;
using Office_2010_Starter_Offline_Setup_Tool.Properties;
using Xunit;

public class MainFormTests
{
    private const string SetupFolder = "Office 2010 Starter Setup Folder";
    private const string ToGo = "Office 2010 To Go";
    private const string English = "English (en-us)";
    /// <summary>
    /// The completion question; FormDriver answers it with its Answer value.
    /// </summary>
    private const string Completed = "Download of all files completed. Do you want to open the destination folder now?";

    /// <summary>
    /// Writes and saves the settings MainForm restores on opening, so each test starts from a known
    /// state rather than from what an earlier test saved.
    /// </summary>
    private static void Remember(string Folder, string Language, string Layout, bool UpgradeRequired = false)
    {
        Settings.Default.PreviousDestinationFolder = Folder;
        Settings.Default.PreviousLanguage = Language;
        Settings.Default.PreviousFolderLayout = Layout;
        Settings.Default.UpgradeRequired = UpgradeRequired;
        Settings.Default.Save();
    }

    [Fact]
    public void StartUpListsTheChoicesAndRestoresTheSavedOnes()
    {
        string Folder = StubServer.TempFolder();
        // UpgradeRequired is saved as true so the test can check that opening the form clears it.
        Remember(Folder, "German (de-de)", ToGo, true);
        FormDriver.Run(Driver =>
        {
            Driver.Open();
            ComboBox Languages = Driver.Get<ComboBox>("LanguageComboBox");
            Assert.Equal(37, Languages.Items.Count);
            Assert.Equal("Arabic (Saudi Arabia) (ar-sa)", Languages.Items[0].ToString());
            Assert.Equal(new[] { SetupFolder, ToGo }, Driver.Get<ComboBox>("FolderLayoutComboBox").Items.Cast<string>());
            Assert.Equal(Folder, Driver.Get<TextBox>("DestinationFolderTextBox").Text);
            // The saved display name "German (de-de)" must select the locale whose culture tag is
            // de-de.
            Assert.Equal("de-de", ((LocaleStruct)Languages.SelectedItem).CultureName);
            Assert.Equal(ToGo, Driver.Get<ComboBox>("FolderLayoutComboBox").Text);
            Assert.False(Settings.Default.UpgradeRequired);
        });
        // Checked after Run on the test thread, from the assembly's product and informational
        // version attributes.
        Assembly Program = typeof(MainForm).Assembly;
        Assert.Equal("Office 2010 Starter Offline Setup Tool v1.0.0.0", Program.GetCustomAttribute<AssemblyProductAttribute>().Product + " v" + Program.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion);
    }

    [Fact]
    public void StartUpWithNothingSavedTakesTheSystemLocaleAndTheProgramFolder()
    {
        // With all three settings empty, the form must fall back to its defaults.
        Remember("", "", "");
        FormDriver.Run(Driver =>
        {
            // Set on the form thread before Open, because the form reads the current culture
            // there; Run restores the culture afterwards. The expected tag is lowercase, pt-br.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("pt-BR");
            Driver.Open();
            Assert.Equal("pt-br", ((LocaleStruct)Driver.Get<ComboBox>("LanguageComboBox").SelectedItem).CultureName);
            Assert.Equal(Path.GetDirectoryName(Application.ExecutablePath), Driver.Get<TextBox>("DestinationFolderTextBox").Text);
            Assert.Equal(SetupFolder, Driver.Get<ComboBox>("FolderLayoutComboBox").Text);
        });
    }

    [Fact]
    public void BrowseFillsTheDestinationFolder()
    {
        string Folder = StubServer.TempFolder();
        FormDriver.Run(Driver =>
        {
            Driver.Open();
            ((FolderBrowserDialog)Driver.Field("DestinationFolderBrowserDialog")).SelectedPath = Folder;
            // The dialog's path was preset through the private field, and the answer timer closes
            // the dialog with OK, so the form takes that path as the user's choice.
            Driver.Click("DestinationFolderBrowseButton");
            Assert.Equal(Folder, Driver.Get<TextBox>("DestinationFolderTextBox").Text);
        });
    }

    [Fact]
    public void DownloadFetchesEveryListedFileIntoTheSetupFolder()
    {
        using (StubServer Server = new StubServer())
        {
            // One file under each RelativeRoot; in the setup-folder layout, both are expected
            // directly in the destination folder.
            Server.WritePackage(new[] { "a.cab", "3000", "1", "PackageRoot" }, new[] { "b.dat", "1500", "1", "DeviceRoot" });
            string Destination = StubServer.TempFolder();
            // Only the layout is saved here; the folder and language are set in the controls
            // below, and the test later checks that all three were saved.
            Remember("", "", SetupFolder);
            // Answer is Yes below, so the form takes the open-folder branch; the stubs folder goes
            // first on PATH, so a program started by name from there is looked up in it first.
            Environment.SetEnvironmentVariable("PATH", StubServer.StubsFolder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            FormDriver.Run(Driver =>
            {
                Driver.Answer = DialogResult.Yes;
                Driver.Open();
                Driver.Get<TextBox>("DestinationFolderTextBox").Text = Destination;
                Driver.Get<ComboBox>("LanguageComboBox").Text = English;
                Driver.Click("StartButton");
                // Waits until the completion box has been answered and the form is idle again.
                Driver.WaitFor(() => Driver.Messages.Count > 0 && Driver.Idle());
                Assert.Equal(new[] { Completed }, Driver.Messages);
            });
            Assert.Equal(StubServer.Content("a.cab", "1", 3000), File.ReadAllText(Path.Combine(Destination, "a.cab")));
            Assert.Equal(1500, new FileInfo(Path.Combine(Destination, "b.dat")).Length);
            // The saved listing must have the same text as the server's copy.
            Assert.Equal(File.ReadAllText(Path.Combine(Server.Root, StubServer.PackageFolder, "PackageProperties.xml")), File.ReadAllText(Path.Combine(Destination, "PackageProperties.xml")));
            // Reload rereads the stored values, which shows the form saved them rather than only
            // holding them in memory.
            Settings.Default.Reload();
            Assert.Equal(new[] { Destination, English, SetupFolder }, new[] { Settings.Default.PreviousDestinationFolder, Settings.Default.PreviousLanguage, Settings.Default.PreviousFolderLayout });
        }
    }

    [Fact]
    public void UpdateFetchesOnlyWhatChangedAndDeletesWhatWasDropped()
    {
        using (StubServer Server = new StubServer())
        {
            Server.WritePackage(new[] { "a.cab", "3000", "1", "PackageRoot" }, new[] { "b.dat", "2000", "1", "PackageRoot" }, new[] { "c.dat", "1000", "1", "DeviceRoot" });
            string Destination = StubServer.TempFolder();
            Remember(Destination, English, SetupFolder);
            FormDriver.Run(Driver =>
            {
                Driver.Open();
                Driver.Click("StartButton");
                Driver.WaitFor(() => Driver.Messages.Count == 1 && Driver.Idle());
                // A fixed old write time on c.dat acts as a marker; if the update rewrote the
                // file, the time would change.
                DateTime Untouched = new DateTime(2001, 1, 1);
                File.SetLastWriteTime(Path.Combine(Destination, "c.dat"), Untouched);
                // The second listing moves a.cab to version 2 and 3500 bytes, keeps c.dat as it
                // was, and drops b.dat.
                Server.WritePackage(new[] { "a.cab", "3500", "2", "PackageRoot" }, new[] { "c.dat", "1000", "1", "DeviceRoot" });

                Driver.Click("StartButton");
                // A count of 2 waits for the second run's completion box, since the first is
                // already recorded.
                Driver.WaitFor(() => Driver.Messages.Count == 2 && Driver.Idle());
                Assert.Equal(StubServer.Content("a.cab", "2", 3500), File.ReadAllText(Path.Combine(Destination, "a.cab")));
                Assert.False(File.Exists(Path.Combine(Destination, "b.dat")));
                Assert.Equal(Untouched, File.GetLastWriteTime(Path.Combine(Destination, "c.dat")));

                // There is no WaitFor here; with nothing to fetch, the up-to-date box must appear,
                // and be answered, while the click is still running.
                Driver.Click("StartButton");
                Assert.Equal(new[] { Completed, Completed, "All the files are already up-to-date." }, Driver.Messages);
            });
        }
    }

    [Fact]
    public void StopCancelsTheCurrentFileAndDeletesIt()
    {
        // A pause is passed to the server script; the test needs the 60000-byte download still
        // running when Stop is clicked.
        using (StubServer Server = new StubServer(0.05))
        {
            Server.WritePackage(new[] { "big.cab", "60000", "1", "PackageRoot" });
            string Destination = StubServer.TempFolder();
            Remember(Destination, English, SetupFolder);
            FormDriver.Run(Driver =>
            {
                Driver.Open();
                Driver.Click("StartButton");
                Driver.WaitFor(() => Driver.Get<Label>("CurrentStatusLabel").Text.StartsWith("Downloading"));
                // While a download runs, the Start button becomes Stop and the choices are locked.
                Assert.Equal("Stop", Driver.Get<Button>("StartButton").Text);
                Assert.False(Driver.Get<ComboBox>("LanguageComboBox").Enabled);
                Driver.Click("StartButton");
                Driver.WaitFor(() => Driver.Messages.Count > 0 && Driver.Idle());
                // The cancel message names the URL of the file being fetched, as it appears in the
                // listing.
                Assert.Equal(new[] { "The download of http://c2r.microsoft.com/" + StubServer.PackageFolder + "/big.cab has been canceled." }, Driver.Messages);
            });
            // The partly written file must be removed after the cancel.
            Assert.False(File.Exists(Path.Combine(Destination, "big.cab")));
        }
    }

    [Fact]
    public void CloseIsRefusedDuringADownloadAndClosesWhenIdle()
    {
        using (StubServer Server = new StubServer(0.05))
        {
            Server.WritePackage(new[] { "big.cab", "60000", "1", "PackageRoot" });
            Remember(StubServer.TempFolder(), English, SetupFolder);
            FormDriver.Run(Driver =>
            {
                Driver.Open();
                Driver.Click("StartButton");
                // Clicked right after Start, without waiting, so the download is still in
                // progress; the refusal box is answered at once.
                Driver.Click("CloseButton");
                Assert.Equal(new[] { "A download is in progress. Please click on the \"Stop\" button and wait for the download to be canceled before exiting." }, Driver.Messages);
                Assert.True(Driver.Form.Visible);
                Driver.Click("StartButton");
                // Stops the download and waits for the idle state before closing is tried again.
                Driver.WaitFor(Driver.Idle);
                Driver.Click("CloseButton");
                Assert.True(Driver.Form.IsDisposed);
            });
        }
    }

    [Fact]
    public void OfficeToGoTakesOnlyARemovableDriveRootAndKeepsFilesInsideIt()
    {
        string Destination = StubServer.TempFolder();
        // A plain temp folder is not the root of a removable drive, so Start must refuse the To Go
        // layout.
        Remember(Destination, English, ToGo);
        FormDriver.Run(Driver =>
        {
            Driver.Open();
            Driver.Click("StartButton");
            Assert.Equal(new[] { "Office To Go can only be installed in the root (main) folder of a removable drive (USB Pendrive/Stick, External Hard Drive, etc)." }, Driver.Messages);

            MethodInfo GetDestinationPath = typeof(MainForm).GetMethod("GetDestinationPath", BindingFlags.NonPublic | BindingFlags.Instance);
            // The arguments are the destination, the value 1 of the method's second parameter type
            // (built from the parameter info), product id P1, the relative root, and the file's
            // relative path.
            Func<RelativeRootEnum, string, object> Destine = (Root, RelativePath) => GetDestinationPath.Invoke(Driver.Form, new object[] { new DirectoryInfo(Destination), Enum.ToObject(GetDestinationPath.GetParameters()[1].ParameterType, 1), "P1", Root, RelativePath });
            // PackageRoot files go under VirtualApplications and then the product id, keeping
            // their relative path.
            Assert.Equal(Path.Combine(Destination, "VirtualApplications", "P1", "sub/a.cab"), Destine(RelativeRootEnum.PackageRoot, "sub/a.cab"));
            Assert.Equal(Path.Combine(Destination, "b.dat"), Destine(RelativeRootEnum.DeviceRoot, "b.dat"));
            // A rooted relative path yields null and an error message naming the file.
            Assert.Null(Destine(RelativeRootEnum.DeviceRoot, "/etc/passwd"));
            Assert.Equal("Unable to detect the proper destination subfolder for the \"/etc/passwd\" file.", Driver.Messages.Last());
        });
        // Neither the refusal nor the path checks may create anything in the destination.
        Assert.Empty(Directory.GetFileSystemEntries(Destination));
    }

    [Theory]
    [InlineData("missing folder", "You must select a valid and existing destination folder before continuing.")]
    [InlineData("no language", "You must select a valid language before continuing.")]
    [InlineData("server 404", "Unable to download the PackageProperties.xml file.")]
    [InlineData("not xml", "There was an unexpected error while parsing the PackageProperties.xml data.")]
    [InlineData("no files", "The file format is unsupported.")]
    [InlineData("damaged previous", "in the destination folder. The file may be damaged or corrupted")]
    public void StartErrorsStopBeforeDownloading(string Case, string Message)
    {
        // Each case breaks one precondition, so Start must stop with one message before
        // downloading anything.
        using (StubServer Server = new StubServer())
        {
            string Destination = StubServer.TempFolder();
            // In the server 404 case, no listing exists on the server at all.
            if (Case != "server 404")
                Server.WritePackage(new[] { "a.cab", "100", "1", "PackageRoot" });
            // The next two cases overwrite the valid listing written just above.
            if (Case == "not xml")
                Server.WritePackageProperties("not xml");
            if (Case == "no files")
                Server.WritePackageProperties("<PackageProperties ProductId=\"P1\"><Files /></PackageProperties>");
            // A truncated listing already in the destination must be reported; the final count
            // shows it is still there.
            if (Case == "damaged previous")
                File.WriteAllText(Path.Combine(Destination, "PackageProperties.xml"), "<PackageProperties");
            // This case points at a subfolder that was never created.
            Remember(Case == "missing folder" ? Path.Combine(Destination, "missing") : Destination, English, SetupFolder);
            FormDriver.Run(Driver =>
            {
                Driver.Open();
                if (Case == "no language")
                    Driver.Get<ComboBox>("LanguageComboBox").SelectedIndex = -1;
                Driver.Click("StartButton");
                // Assert.Single fails if a second box appeared, so Start must stop after its first
                // error.
                Assert.Contains(Message, Assert.Single(Driver.Messages));
                // Each error must leave the form ready for another try.
                Assert.True(Driver.Idle());
            });
            // Only the test's own damaged file may be present; no case may write a downloaded
            // file.
            Assert.Equal(Case == "damaged previous" ? 1 : 0, Directory.GetFileSystemEntries(Destination).Length);
        }
    }
}
