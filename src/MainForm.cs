/*
 * A Windows Forms dialog that downloads a Click-to-Run package for a chosen language into a local
 * folder, either flat or in a removable-drive "To Go" layout. Start runs synchronous checks,
 * fetches the package's properties XML, maps each listed file to a local path, and compares the
 * result with a properties file saved by an earlier run. Files that are already complete are
 * skipped and stale ones are deleted. It then saves the new XML and downloads the remaining files
 * one at a time, chaining WebClient async calls through the completion handler.
 * CurrentDownloadTask is the shared state: while it is set, Start acts as Stop and the form
 * refuses to close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Office_2010_Starter_Offline_Setup_Tool.Properties;

namespace Office_2010_Starter_Offline_Setup_Tool
{
    public class MainForm : Form
    {
        #region Constants (MainForm)
        private const string PackagePropertiesXMLFileName = "PackageProperties.xml";
        private const string ClickToRunPatternURL = "http://c2r.microsoft.com/ConsumerC2R/{0}/{1}/{2}";
        /// <summary>
        /// In the To Go layout, this folder under the destination holds one subfolder per product
        /// ID for package-root files.
        /// </summary>
        private const string VirtualApplicationsFolderName = "VirtualApplications";
        /// <summary>
        /// Both layout names are combo box items, and StartDownload maps the selected text back to
        /// FolderStructureTypeEnum by exact string comparison. The text is also what
        /// PreviousFolderLayout stores.
        /// </summary>
        private const string OfficeInstallName = "Office 2010 Starter Setup Folder";
        private const string OfficeToGoName = "Office 2010 To Go";
        #endregion

        #region Enums (MainForm)
        private enum FolderStructureTypeEnum
        {
            OfficeInstall = 0,
            OfficeToGo
        }
        #endregion

        #region Variables (MainForm)
        /// <summary>
        /// Supplies the locales listed in the language box and the system-culture lookup in the
        /// constructor.
        /// </summary>
        private readonly KnownLocales OfficeLocales = new KnownLocales();
        /// <summary>
        /// Set when StartDownload hands off to the async download chain, and cleared by
        /// DownloadEnd. While it is non-null, StartButton_Click cancels instead of starting and
        /// FormClosing blocks exit.
        /// </summary>
        private DownloadTaskProperties CurrentDownloadTask;
        #endregion

        #region Methods (MainForm)
        #region Constructors
        public MainForm()
        {
            // Makes any control access from a non-UI thread throw, so the download event handlers
            // must run on the UI thread.
            CheckForIllegalCrossThreadCalls = true;
            InitializeComponent();

            // Fix for VisualStudio configuration upgrade
            if (Settings.Default.UpgradeRequired)
            {
                // Upgrade pulls settings from a previous application version. Clearing the flag
                // and saving keeps this from repeating on every start.
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }

            // Get the assembly's version
            Text = string.Format("{0} v{1}", Application.ProductName, Application.ProductVersion);

            // Fill the languages combo box
            foreach (LocaleStruct Locale in OfficeLocales.LocalesList)
                LanguageComboBox.Items.Add(Locale);

            // Fill the folder layout combo box
            FolderLayoutComboBox.Items.Add(OfficeInstallName);
            FolderLayoutComboBox.Items.Add(OfficeToGoName);
            // Gives the layout box a default before the saved choice is applied below.
            FolderLayoutComboBox.Text = OfficeInstallName;

            // Get the previously selected destination folder
            DestinationFolderTextBox.Text = Settings.Default.PreviousDestinationFolder;

            // Get the previously selected language
            LanguageComboBox.Text = Settings.Default.PreviousLanguage;

            // Get the previously selected folder layout
            FolderLayoutComboBox.Text = Settings.Default.PreviousFolderLayout;

            // If no language was previously selected, try to select the system one
            if (LanguageComboBox.Text == "")
            {
                // Find's result is used only when non-null. An unknown system culture leaves the
                // box empty, and StartDownload will then ask for a language.
                LocaleStruct SelectedLocale = OfficeLocales.Find(System.Globalization.CultureInfo.CurrentCulture.Name);
                if (SelectedLocale != null)
                    LanguageComboBox.SelectedItem = SelectedLocale;
            }

            // If no destination folder was previously selected, select the tool's folder
            if (DestinationFolderTextBox.Text == "")
                DestinationFolderTextBox.Text = Path.GetDirectoryName(Application.ExecutablePath);

            // Replaces the designer's "Current Status" text with the idle message.
            ResetCurrentStatus();
        }
        #endregion

        #region Properties' get/set
        #endregion

        #region Events Handler
        private void DestinationFolderBrowseButton_Click(object sender, EventArgs e)
        {
            if (DestinationFolderBrowserDialog.ShowDialog() == DialogResult.OK)
                DestinationFolderTextBox.Text = DestinationFolderBrowserDialog.SelectedPath;
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        #region Functions/Subs
        /// <summary>
        /// Acts as both Start and Stop. With no task running it starts a new one. Otherwise it
        /// disables itself and cancels the running WebClient, whose completion handler then calls
        /// DownloadEnd to re-enable the button.
        /// </summary>
        private void StartButton_Click(object sender, EventArgs e)
        {
            if (CurrentDownloadTask == null)
            {
                // The marquee shows activity while StartDownload runs its checks and XML download
                // on the UI thread. The bar returns to Continuous afterwards, whether or not a
                // file download was started.
                DownloadProgressBar.Style = ProgressBarStyle.Marquee;
                StartDownload();
                DownloadProgressBar.Style = ProgressBarStyle.Continuous;
            }
            else
            {
                // The disabled button is also the signal FileDownloadProgressChanged checks to
                // stop progress updates once a cancel is pending.
                StartButton.Enabled = false;
                DownloadProgressBar.Style = ProgressBarStyle.Marquee;
                CurrentDownloadTask.CurrentDownloadClient.CancelAsync();
            }
        }

        /// <summary>
        /// True locks the inputs and relabels the button Stop; false restores them. Both directions
        /// zero the progress bar and reset the status text.
        /// </summary>
        private void LockControls(bool Action)
        {
            DestinationFolderTextBox.Enabled = !Action;
            DestinationFolderBrowseButton.Enabled = !Action;
            LanguageComboBox.Enabled = !Action;
            FolderLayoutComboBox.Enabled = !Action;
            StartButton.Text = (Action ? "Stop" : "Start");
            DownloadProgressBar.Value = 0;
            ResetCurrentStatus();
        }

        /// <summary>
        /// Common exit for finished, failed and cancelled download chains. Clearing
        /// CurrentDownloadTask lets the next click start a fresh task and lets the form close.
        /// </summary>
        private void DownloadEnd()
        {
            LockControls(false);
            StartButton.Enabled = true;
            CurrentDownloadTask = null;
            DownloadProgressBar.Style = ProgressBarStyle.Continuous;
        }

        private void ResetCurrentStatus()
        {
            CurrentStatusLabel.Text = "Current Status: Idle...";
        }

        /// <summary>
        /// Prepares the whole task synchronously and returns early on a failed step, usually after
        /// a message box. Only when every step passes does it create CurrentDownloadTask and start
        /// the first async file download.
        /// </summary>
        private void StartDownload()
        {
            // Get the selected folder layout type
            FolderStructureTypeEnum FolderStructureType;
            // Layout text matching neither known name returns without a message.
            if (FolderLayoutComboBox.Text.Equals(OfficeInstallName))
                FolderStructureType = FolderStructureTypeEnum.OfficeInstall;
            else if (FolderLayoutComboBox.Text.Equals(OfficeToGoName))
                FolderStructureType = FolderStructureTypeEnum.OfficeToGo;
            else
                return;

            // Check if the destination folder is valid
            DirectoryInfo DestinationFolderInfo = null;
            // A constructor error from malformed text leaves the info null, which the check below
            // reports as an invalid folder.
            try
            {
                DestinationFolderInfo = new DirectoryInfo(DestinationFolderTextBox.Text);
            }
            catch (Exception) { }
            if (DestinationFolderInfo == null || !DestinationFolderInfo.Exists)
            {
                MessageBox.Show("You must select a valid and existing destination folder before continuing.", "Invalid destination folder");
                return;
            }

            // For Office To Go, check if the selected destination folder is inside a USB drive
            if (FolderStructureType == FolderStructureTypeEnum.OfficeToGo)
            {
                DriveInfo DestinationDriveInfo = null;
                try
                {
                    // The destination's root path identifies the drive whose type is checked.
                    DestinationDriveInfo = new DriveInfo(DestinationFolderInfo.Root.FullName);
                }
                catch(Exception Exc)
                {
                    MessageBox.Show(string.Format("Unable to obtain info about the drive where the destination folder is located.\nError description: {0}", Exc.Message));
                    return;
                }

                // DirectoryInfo.Parent is null only for a drive root, so this requires both a root
                // folder and a removable drive.
                if (DestinationFolderInfo.Parent != null || DestinationDriveInfo.DriveType != DriveType.Removable)
                {
                    MessageBox.Show("Office To Go can only be installed in the root (main) folder of a removable drive (USB Pendrive/Stick, External Hard Drive, etc).");
                    return;
                }
            }

            // Check if a valid language selection was made
            if (LanguageComboBox.SelectedIndex < 0)
            {
                MessageBox.Show("You must select a valid language before continuing.", "No language selected");
                return;
            }

            // Save the chosen destination folder
            Settings.Default.PreviousDestinationFolder = DestinationFolderTextBox.Text;

            // Save the chosen language
            Settings.Default.PreviousLanguage = LanguageComboBox.Text;

            // Save the chosen folder layout
            Settings.Default.PreviousFolderLayout = FolderLayoutComboBox.Text;
            // Choices are persisted before any network work, so they survive a later failure.
            // PreviousLanguage holds the LocaleStruct.ToString text, which the constructor
            // restores by setting the combo text.
            Settings.Default.Save();

            // Get the build version and selected language
            LocaleStruct SelectedLocale = (LocaleStruct)LanguageComboBox.SelectedItem;

            // Build the full PackageProperties.xml URL
            String DownloadURL = String.Format(ClickToRunPatternURL, SelectedLocale.CultureName, SelectedLocale.ReleaseVersion, PackagePropertiesXMLFileName);

            // Obtain all the available downloads with the selected language
            WebClient PackagePropertiesDownloadClient = new WebClient();
            // The raw bytes are kept because they are parsed here and later written unchanged to
            // the destination as the new PackageProperties.xml.
            byte[] PackagePropertiesData = null;
            try
            {
                // Blocking download on the UI thread. The finally block disposes the client on
                // both success and failure.
                PackagePropertiesData = PackagePropertiesDownloadClient.DownloadData(DownloadURL);
            }
            catch (Exception Exc)
            {
                MessageBox.Show(string.Format("Unable to download the {0} file.\nError details: {1}", PackagePropertiesXMLFileName, Exc.Message), "Download error");
                return;
            }
            finally
            {
                PackagePropertiesDownloadClient.Dispose();
            }

            // Convert the XML data to a struct
            PackagePropertiesStruct PackageProperties = null;
            try
            {
                PackageProperties = PackagePropertiesManager.LoadStructureFromData(PackagePropertiesData);
            }
            catch (Exception Exc)
            {
                MessageBox.Show(string.Format("There was an unexpected error while parsing the {0} data.\nError details: {1}", PackagePropertiesXMLFileName, Exc.Message), "XML parsing error");
                return;
            }
            // A parse that yields no files is treated as an unsupported format.
            if (PackageProperties.Files.Count == 0)
            {
                MessageBox.Show(string.Format("There was an unknown error while parsing the {0} data. The file format is unsupported.", PackagePropertiesXMLFileName), "XML parsing error");
                return;
            }

            // Obtain the final file destination for every file to download
            foreach (PackagePropertiesFileStruct File in PackageProperties.Files)
            {
                // The assignment inside the condition stores each file's path on its entry. A null
                // means GetDestinationPath has already shown an error, so preparation stops.
                if ((File.DestinationPath = GetDestinationPath(DestinationFolderInfo, FolderStructureType, PackageProperties.ProductId, File.RelativeRoot, File.RelativePath)) == null)
                    return;
            }

            // Obtain the destination path for the downloaded PackageProperties.xml file
            String PackagePropertiesDestinationPath = GetDestinationPath(DestinationFolderInfo, FolderStructureType, PackageProperties.ProductId, RelativeRootEnum.PackageRoot, PackagePropertiesXMLFileName);
            // The properties file is placed at package-root level. In the To Go layout that is
            // VirtualApplications\<ProductId>\PackageProperties.xml; in the flat layout it is the
            // destination folder itself.
            if (PackagePropertiesDestinationPath == null)
                return;

            // If there is a previously downloaded PackageProperties (saved at that same path)
            FileInfo PreviousPackagePropertiesFileInfo = new FileInfo(PackagePropertiesDestinationPath);
            // A properties file from an earlier run marks this destination as a previous download.
            // Its entries are resolved with the same layout so their paths compare like for like
            // with the new list.
            if (PreviousPackagePropertiesFileInfo.Exists)
            {
                // Convert the XML data to a struct
                PackagePropertiesStruct PreviousPackageProperties = null;
                try
                {
                    PreviousPackageProperties = PackagePropertiesManager.LoadStructureFromFile(PreviousPackagePropertiesFileInfo.FullName);
                }
                catch (Exception Exc)
                {
                    MessageBox.Show(string.Format("There was an unexpected error while parsing the {0} file in the destination folder. The file may be damaged or corrupted, please try deleting it.\nError details: {1}", PackagePropertiesXMLFileName, Exc.Message), "XML parsing error");
                    return;
                }
                if (PreviousPackageProperties.Files.Count == 0)
                {
                    MessageBox.Show(string.Format("There was an unknown error while parsing the {0} file in the destination folder. The file may be damaged or corrupted, please try deleting it.", PackagePropertiesXMLFileName), "XML parsing error");
                    return;
                }

                // Obtain the final file destination for every file
                foreach (PackagePropertiesFileStruct File in PreviousPackageProperties.Files)
                {
                    if ((File.DestinationPath = GetDestinationPath(DestinationFolderInfo, FolderStructureType, PreviousPackageProperties.ProductId, File.RelativeRoot, File.RelativePath)) == null)
                        return;
                }

                // Remove from the new list the files that are already downloaded and the old files we don't need anymore
                foreach (PackagePropertiesFileStruct File in new List<PackagePropertiesFileStruct>(PackageProperties.Files))
                {
                    // Both loops walk copies because matching entries are removed from the real
                    // lists inside them.
                    foreach (PackagePropertiesFileStruct PreviousFile in new List<PackagePropertiesFileStruct>(PreviousPackageProperties.Files))
                    {
                        // A file counts as present when path, ID and version all match and the
                        // file on disk is at least the previously recorded size. For example, a
                        // 4096-byte entry with only 1000 bytes on disk stays in the new list and
                        // is fetched again.
                        if (File.DestinationPath == PreviousFile.DestinationPath && File.ID == PreviousFile.ID && File.Version == PreviousFile.Version)
                        {
                            FileInfo ExistingFileInfo = null;
                            try
                            {
                                ExistingFileInfo = new FileInfo(File.DestinationPath);
                            }
                            catch (Exception Exc)
                            {
                                MessageBox.Show(string.Format("Error while trying to obtain informations about the file \"{0}\".\nError details: {1}", File.DestinationPath, Exc.Message));
                                return;
                            }

                            if (ExistingFileInfo.Exists && ExistingFileInfo.Length >= PreviousFile.ByteSize)
                            {
                                // Removing the pair skips this download and also shields the file
                                // from the deletion pass below.
                                PackageProperties.Files.Remove(File);
                                PreviousPackageProperties.Files.Remove(PreviousFile);
                            }
                        }
                    }
                }

                // Entries still left in the previous list are outdated or incomplete, so their
                // files are deleted. Any that the new list still needs will be downloaded again to
                // the same path.
                foreach (PackagePropertiesFileStruct PreviousFile in PreviousPackageProperties.Files)
                {
                    FileInfo PreviousFileInfo = null;
                    try
                    {
                        PreviousFileInfo = new FileInfo(PreviousFile.DestinationPath);
                    }
                    catch (Exception Exc)
                    {
                        MessageBox.Show(string.Format("Error while trying to obtain informations about the file \"{0}\".\nError details: {1}", PreviousFile.DestinationPath, Exc.Message));
                        return;
                    }

                    if (PreviousFileInfo.Exists)
                    {
                        try
                        {
                            PreviousFileInfo.Delete();
                        }
                        catch (Exception Exc)
                        {
                            MessageBox.Show(string.Format("Unable to delete the file \"{0}\".\nError details:{1}", PreviousFileInfo.FullName, Exc.Message));
                            return;
                        }
                    }
                }

                // If there are no files to download we leave
                if (PackageProperties.Files.Count == 0)
                {
                    // Reached when every new file matched a complete existing one. The previously
                    // saved XML is left unchanged.
                    MessageBox.Show("All the files are already up-to-date.");
                    return;
                }
            }

            // Create the destination folder if it doesn't exists
            if (!AutoCreateFolderFromFilePath(PackagePropertiesDestinationPath))
                return;

            // Save the PackageProperties.xml file
            try
            {
                // The new XML is written before any file downloads. A later run therefore compares
                // against this list, and a file deleted after a failed download is simply fetched
                // again.
                System.IO.File.WriteAllBytes(PackagePropertiesDestinationPath, PackagePropertiesData);
            }
            catch (Exception Exc)
            {
                MessageBox.Show(string.Format("There was an error while saving the new {0} in the destination folder.\nError details: {1}", PackagePropertiesXMLFileName, Exc.Message), "Download error");
                return;
            }

            // OK, all set. Now we can start downloading the files.
            CurrentDownloadTask = new DownloadTaskProperties();
            // Kept for the Explorer prompt shown once the queue is empty.
            CurrentDownloadTask.DestinationFolderInfo = DestinationFolderInfo;
            foreach (PackagePropertiesFileStruct File in PackageProperties.Files)
            {
                CurrentDownloadTask.Files.Add(new FileDownloadTask(File.ServerLocation, File.DestinationPath, File.ByteSize));
                // The total of nominal sizes is the denominator of the overall progress bar.
                CurrentDownloadTask.NominalBytesToDownload += File.ByteSize;
            }
            // Locking before the first download makes the button read Stop and keeps the inputs
            // from changing mid-task.
            LockControls(true);
            DownloadNextFile(CurrentDownloadTask);
        }


        /// <summary>
        /// Ensures the parent folder of a file path exists, creating any missing levels. It shows a
        /// message and returns false on failure so the caller can stop.
        /// </summary>
        private bool AutoCreateFolderFromFilePath(string DestinationPath)
        {
            DirectoryInfo DestinationFolderInfo = null;
            try
            {
                DestinationFolderInfo = new DirectoryInfo(Path.GetDirectoryName(DestinationPath));
            }
            catch (Exception Exc)
            {
                MessageBox.Show(string.Format("Unable to obtain informations about the destination folder.\nError details: {0}", Exc.Message));
                return false;
            }
            if (!DestinationFolderInfo.Exists)
            {
                try
                {
                    DestinationFolderInfo.Create();
                }
                catch (Exception Exc)
                {
                    MessageBox.Show(string.Format("Unable to create the folder \"{0}\".\nError details: {1}", DestinationFolderInfo.FullName, Exc.Message));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Each call takes the head of the queue and starts its async download.
        /// FileDownloadCompleted calls back here on success, so files download one after another
        /// until the queue is empty.
        /// </summary>
        private void DownloadNextFile(DownloadTaskProperties TaskProperties)
        {
            if (TaskProperties.Files.Count == 0)
            {
                // An empty queue means every queued file completed. The optional Explorer launch
                // selects the destination folder itself.
                if (MessageBox.Show("Download of all files completed. Do you want to open the destination folder now?", "Download completed", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    Process.Start("Explorer.exe", string.Format("/select,{0}", TaskProperties.DestinationFolderInfo.FullName));
                DownloadEnd();
            }
            else
            {
                // The entry is removed before its download starts, so CurrentFile, not Files,
                // tracks the file in flight.
                TaskProperties.CurrentFile = TaskProperties.Files[0];
                TaskProperties.Files.RemoveAt(0);
                // A fresh client is created for each file; FileDownloadCompleted disposes it
                // through the sender argument.
                TaskProperties.CurrentDownloadClient = new WebClient();
                TaskProperties.CurrentDownloadClient.DownloadFileCompleted += FileDownloadCompleted;
                TaskProperties.CurrentDownloadClient.DownloadProgressChanged += FileDownloadProgressChanged;

                // If folder creation fails, the whole task ends without starting this file.
                if (!AutoCreateFolderFromFilePath(TaskProperties.CurrentFile.DestinationPath))
                {
                    DownloadEnd();
                    return;
                }
                // The task object is passed as user state so both handlers can read it back from
                // their event args.
                TaskProperties.CurrentDownloadClient.DownloadFileAsync(new Uri(TaskProperties.CurrentFile.DownloadAddress), TaskProperties.CurrentFile.DestinationPath, TaskProperties);
            }
        }

        /// <summary>
        /// One queued file: its source URL, local path and the byte size listed in the package
        /// properties.
        /// </summary>
        private class FileDownloadTask
        {
            public string DownloadAddress;
            public string DestinationPath;
            /// <summary>
            /// Size from the properties file. It is used for progress and to clamp the received
            /// byte count.
            /// </summary>
            public long NominalSize;

            public FileDownloadTask(string DownloadAddress, string DestinationPath, long NominalSize)
            {
                this.DownloadAddress = DownloadAddress;
                this.DestinationPath = DestinationPath;
                this.NominalSize = NominalSize;
            }
        }

        /// <summary>
        /// Shared state of a running download chain, held by CurrentDownloadTask and passed to each
        /// WebClient as user state.
        /// </summary>
        private class DownloadTaskProperties
        {
            public DirectoryInfo DestinationFolderInfo;
            public List<FileDownloadTask> Files = new List<FileDownloadTask>();
            public FileDownloadTask CurrentFile;
            public WebClient CurrentDownloadClient;
            /// <summary>
            /// Sum of NominalSize over all queued files. NominalBytesDownloaded grows by each
            /// finished file's NominalSize, not by the bytes actually received.
            /// </summary>
            public long NominalBytesToDownload;
            public long NominalBytesDownloaded;
        }

        /// <summary>
        /// Maps a file entry to its local path for the chosen layout. The flat layout keeps only
        /// the file name, so \a\b.dat becomes &lt;destination&gt;\b.dat. It returns null after a
        /// message when a To Go path would not start with the destination folder.
        /// </summary>
        private string GetDestinationPath(DirectoryInfo DestinationFolderInfo, FolderStructureTypeEnum FolderStructureType, string VirtualApplicationID, RelativeRootEnum FileRelativeRoot, string FileRelativePath)
        {
            // No custom layout, so we maintain the standard Click-To-Run folder structure
            if (FolderStructureType == FolderStructureTypeEnum.OfficeInstall)
                return Path.Combine(DestinationFolderInfo.FullName, Path.GetFileName(FileRelativePath));

            // Build the custom layout for Office To Go

            // We build the custom layout using the given relative path
            string DestinationPath = null;
            // In the To Go layout, DeviceRoot files sit directly in the destination and
            // PackageRoot files sit under VirtualApplications\<VirtualApplicationID>.
            switch (FileRelativeRoot)
            {
                case RelativeRootEnum.DeviceRoot:
                    DestinationPath = DestinationFolderInfo.FullName;
                    break;
                case RelativeRootEnum.PackageRoot:
                    DestinationPath = Path.Combine(Path.Combine(DestinationFolderInfo.FullName, VirtualApplicationsFolderName), VirtualApplicationID);
                    break;
            }
            // Leading backslashes are trimmed because Path.Combine returns a rooted second
            // argument unchanged. For example, E:\ with PackageRoot, ID X and \a\b.dat gives
            // E:\VirtualApplications\X\a\b.dat.
            DestinationPath = Path.Combine(DestinationPath, FileRelativePath.TrimStart(new char[] { '\\' }));

            // Check if the file is located inside the user's destination folder
            if (!DestinationPath.StartsWith(DestinationFolderInfo.FullName, StringComparison.CurrentCultureIgnoreCase))
            {
                MessageBox.Show(string.Format("Unable to detect the proper destination subfolder for the \"{0}\" file.", FileRelativePath));
                return null;
            }

            return DestinationPath;
        }

        /// <summary>
        /// Received bytes are clamped to NominalSize, so a file larger than listed never shows more
        /// than 100% or pushes the overall bar past its share.
        /// </summary>
        private void FileDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs EventArgs)
        {
            if (StartButton.Enabled) // To avoid updating the progress when the user canceled the download
            {
                DownloadTaskProperties TaskProperties = (DownloadTaskProperties)EventArgs.UserState;
                CurrentStatusLabel.Text = string.Format("Downloading \"{0}\" ({1} bytes) [{2:0.00}%]...", Path.GetFileName(TaskProperties.CurrentFile.DestinationPath), TaskProperties.CurrentFile.NominalSize, (float)(Math.Min(EventArgs.BytesReceived, TaskProperties.CurrentFile.NominalSize) * 100) / TaskProperties.CurrentFile.NominalSize);
                // The overall value is Maximum (1,000,000,000) times completed plus current
                // nominal bytes, divided by the total, computed in long. For example, 50 MB done,
                // 25 MB of the current file and 200 MB total give 375,000,000, which is 37.5%.
                DownloadProgressBar.Value = (int)(DownloadProgressBar.Maximum * (TaskProperties.NominalBytesDownloaded + Math.Min(EventArgs.BytesReceived, TaskProperties.CurrentFile.NominalSize)) / TaskProperties.NominalBytesToDownload);
            }
        }

        /// <summary>
        /// Every per-file WebClient ends here. A cancel or error deletes the partial file and ends
        /// the whole task; success adds the file's nominal size and starts the next file.
        /// </summary>
        private void FileDownloadCompleted(object sender, AsyncCompletedEventArgs EventArgs)
        {
            DownloadTaskProperties TaskProperties = (DownloadTaskProperties)EventArgs.UserState;
            ((WebClient)sender).Dispose();
            if (EventArgs.Cancelled || EventArgs.Error != null)
            {
                FileInfo ExistingFileInfo = null;
                try
                {
                    // The file info is looked up before the messages so the partial file can be
                    // deleted afterwards. If the lookup fails, only the messages are shown and no
                    // deletion is attempted.
                    ExistingFileInfo = new FileInfo(TaskProperties.CurrentFile.DestinationPath);
                }
                catch (Exception Exc)
                {
                    MessageBox.Show(string.Format("Error while trying to obtain informations about the file \"{0}\".\nError details: {1}", TaskProperties.CurrentFile.DestinationPath, Exc.Message));
                }

                if (EventArgs.Cancelled)
                {
                    MessageBox.Show(string.Format("The download of {0} has been canceled.", TaskProperties.CurrentFile.DownloadAddress));
                }
                else if (EventArgs.Error != null)
                {
                    MessageBox.Show(string.Format("There was an error while downloading {0}.\nError details: {1}", TaskProperties.CurrentFile.DownloadAddress, EventArgs.Error.ToString()));
                }
                if (ExistingFileInfo != null && ExistingFileInfo.Exists)
                {
                    try
                    {
                        ExistingFileInfo.Delete();
                    }
                    catch (Exception Exc)
                    {
                        MessageBox.Show(string.Format("Unable to delete the file \"{0}\".\nError details:{1}", ExistingFileInfo.FullName, Exc.Message));
                    }
                }
                // Ends the whole task on the first failed or cancelled file, so the remaining
                // queued files are not attempted.
                DownloadEnd();
            }
            else
            {
                // Adding the nominal size rather than received bytes keeps the running total on
                // the same scale as NominalBytesToDownload.
                TaskProperties.NominalBytesDownloaded += TaskProperties.CurrentFile.NominalSize;
                DownloadNextFile(TaskProperties);
            }

        }

        /// <summary>
        /// Closing is refused while CurrentDownloadTask is set. The user must press Stop and wait
        /// for DownloadEnd to clear it.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (CurrentDownloadTask != null)
            {
                MessageBox.Show("A download is in progress. Please click on the \"Stop\" button and wait for the download to be canceled before exiting.");
                e.Cancel = true;
            }
        }
        #endregion

        #region InitializeComponent
        private System.Windows.Forms.ComboBox LanguageComboBox;
        private System.Windows.Forms.TextBox DestinationFolderTextBox;
        /// <summary>
        /// Its Maximum of 1,000,000,000, set in InitializeComponent, is the scale
        /// FileDownloadProgressChanged multiplies by.
        /// </summary>
        private System.Windows.Forms.ProgressBar DownloadProgressBar;
        private System.Windows.Forms.Label DestinationFolderLabel;
        private System.Windows.Forms.Label LanguageLabel;
        private System.Windows.Forms.Button DestinationFolderBrowseButton;
        private System.Windows.Forms.Button StartButton;
        private System.Windows.Forms.FolderBrowserDialog DestinationFolderBrowserDialog;
        private System.Windows.Forms.Label FolderLayoutLabel;
        private System.Windows.Forms.ComboBox FolderLayoutComboBox;
        private System.Windows.Forms.Label CurrentStatusLabel;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private System.Windows.Forms.Button CloseButton;
        /// <summary>
        /// Builds the layout and also wires the Browse, Start, Close and FormClosing handlers, so
        /// renaming any of those methods needs a matching edit here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.LanguageComboBox = new System.Windows.Forms.ComboBox();
            this.DestinationFolderTextBox = new System.Windows.Forms.TextBox();
            this.DownloadProgressBar = new System.Windows.Forms.ProgressBar();
            this.DestinationFolderLabel = new System.Windows.Forms.Label();
            this.LanguageLabel = new System.Windows.Forms.Label();
            this.DestinationFolderBrowseButton = new System.Windows.Forms.Button();
            this.StartButton = new System.Windows.Forms.Button();
            this.DestinationFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.FolderLayoutLabel = new System.Windows.Forms.Label();
            this.FolderLayoutComboBox = new System.Windows.Forms.ComboBox();
            this.CurrentStatusLabel = new System.Windows.Forms.Label();
            this.CloseButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LanguageComboBox
            // 
            this.LanguageComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LanguageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.LanguageComboBox.FormattingEnabled = true;
            this.LanguageComboBox.Location = new System.Drawing.Point(107, 38);
            this.LanguageComboBox.Name = "LanguageComboBox";
            this.LanguageComboBox.Size = new System.Drawing.Size(319, 21);
            this.LanguageComboBox.TabIndex = 4;
            // 
            // DestinationFolderTextBox
            // 
            this.DestinationFolderTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.DestinationFolderTextBox.Location = new System.Drawing.Point(107, 12);
            this.DestinationFolderTextBox.Name = "DestinationFolderTextBox";
            this.DestinationFolderTextBox.Size = new System.Drawing.Size(319, 20);
            this.DestinationFolderTextBox.TabIndex = 1;
            // 
            // DownloadProgressBar
            // 
            this.DownloadProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.DownloadProgressBar.Location = new System.Drawing.Point(12, 119);
            this.DownloadProgressBar.Maximum = 1000000000;
            this.DownloadProgressBar.Name = "DownloadProgressBar";
            this.DownloadProgressBar.Size = new System.Drawing.Size(501, 23);
            this.DownloadProgressBar.TabIndex = 8;
            // 
            // DestinationFolderLabel
            // 
            this.DestinationFolderLabel.AutoSize = true;
            this.DestinationFolderLabel.Location = new System.Drawing.Point(12, 15);
            this.DestinationFolderLabel.Name = "DestinationFolderLabel";
            this.DestinationFolderLabel.Size = new System.Drawing.Size(89, 13);
            this.DestinationFolderLabel.TabIndex = 0;
            this.DestinationFolderLabel.Text = "Destination folder";
            // 
            // LanguageLabel
            // 
            this.LanguageLabel.AutoSize = true;
            this.LanguageLabel.Location = new System.Drawing.Point(12, 41);
            this.LanguageLabel.Name = "LanguageLabel";
            this.LanguageLabel.Size = new System.Drawing.Size(55, 13);
            this.LanguageLabel.TabIndex = 3;
            this.LanguageLabel.Text = "Language";
            // 
            // DestinationFolderBrowseButton
            // 
            this.DestinationFolderBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DestinationFolderBrowseButton.Location = new System.Drawing.Point(432, 12);
            this.DestinationFolderBrowseButton.Name = "DestinationFolderBrowseButton";
            this.DestinationFolderBrowseButton.Size = new System.Drawing.Size(81, 20);
            this.DestinationFolderBrowseButton.TabIndex = 2;
            this.DestinationFolderBrowseButton.Text = "Browse...";
            this.DestinationFolderBrowseButton.UseVisualStyleBackColor = true;
            this.DestinationFolderBrowseButton.Click += new System.EventHandler(this.DestinationFolderBrowseButton_Click);
            // 
            // StartButton
            // 
            this.StartButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top)));
            this.StartButton.Location = new System.Drawing.Point(432, 148);
            this.StartButton.Name = "StartButton";
            this.StartButton.Size = new System.Drawing.Size(81, 21);
            this.StartButton.TabIndex = 10;
            this.StartButton.Text = "Start";
            this.StartButton.UseVisualStyleBackColor = true;
            this.StartButton.Click += new System.EventHandler(this.StartButton_Click);
            // 
            // FolderLayoutLabel
            // 
            this.FolderLayoutLabel.AutoSize = true;
            this.FolderLayoutLabel.Location = new System.Drawing.Point(12, 68);
            this.FolderLayoutLabel.Name = "FolderLayoutLabel";
            this.FolderLayoutLabel.Size = new System.Drawing.Size(71, 13);
            this.FolderLayoutLabel.TabIndex = 5;
            this.FolderLayoutLabel.Text = "Folder Layout";
            // 
            // FolderLayoutComboBox
            // 
            this.FolderLayoutComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.FolderLayoutComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.FolderLayoutComboBox.FormattingEnabled = true;
            this.FolderLayoutComboBox.Location = new System.Drawing.Point(107, 65);
            this.FolderLayoutComboBox.Name = "FolderLayoutComboBox";
            this.FolderLayoutComboBox.Size = new System.Drawing.Size(319, 21);
            this.FolderLayoutComboBox.TabIndex = 6;
            // 
            // CurrentStatusLabel
            // 
            this.CurrentStatusLabel.AutoSize = true;
            this.CurrentStatusLabel.Location = new System.Drawing.Point(12, 103);
            this.CurrentStatusLabel.Name = "CurrentStatusLabel";
            this.CurrentStatusLabel.Size = new System.Drawing.Size(74, 13);
            this.CurrentStatusLabel.TabIndex = 7;
            this.CurrentStatusLabel.Text = "Current Status";
            // 
            // CloseButton
            // 
            this.CloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top)));
            this.CloseButton.Location = new System.Drawing.Point(12, 148);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(81, 21);
            this.CloseButton.TabIndex = 9;
            this.CloseButton.Text = "Close";
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(525, 179);
            this.Controls.Add(this.CurrentStatusLabel);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.FolderLayoutComboBox);
            this.Controls.Add(this.FolderLayoutLabel);
            this.Controls.Add(this.StartButton);
            this.Controls.Add(this.DestinationFolderBrowseButton);
            this.Controls.Add(this.LanguageLabel);
            this.Controls.Add(this.DestinationFolderLabel);
            this.Controls.Add(this.DownloadProgressBar);
            this.Controls.Add(this.DestinationFolderTextBox);
            this.Controls.Add(this.LanguageComboBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Office 2010 Starter Offline Setup Tool";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion
    }
}
