/*
 * Runs a launcher window that compares local version files with copies on a remote server,
 * downloads and unpacks the needed zip archives into the working directory, and starts one of two
 * game executables. Control starts in Window_ContentRendered, which calls CheckForUpdates; it
 * picks a full install or a partial update and calls InstallGameFiles, which starts asynchronous
 * WebClient downloads. The completion callbacks extract archives, delete replaced files, rewrite
 * the text files and set Status, which drives the button captions and gates PlayButton_Click. The
 * path fields and Global.onlineVersion are shared state: InstallGameFiles assigns them before
 * starting a download, and the callbacks read them once it finishes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GameLauncher
{
    public partial class MainWindow : Window, INotifyPropertyChanged

    {
        /// <summary>
        /// Raised by the WorkerState setter; because DataContext is this window, XAML bindings to
        /// WorkerState refresh through it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Its static field carries the remote version string from InstallGameFiles to the modules
        /// and data callbacks, which rebuild their zip names from it rather than from e.UserState.
        /// Being static, its value is shared by every instance and kept until the next update
        /// overwrites it.
        /// </summary>
        private class Global
        {
            public static string onlineVersion;
        }

        /// <summary>
        /// Working directory captured in the constructor; every client path below is built from it
        /// and archives are extracted into it.
        /// </summary>
        private string rootPath;
        /// <summary>
        /// This overload of Path.Combine gets one already concatenated string and returns it
        /// unchanged, so for rootPath C:\Games this is C:\Games\data.
        /// </summary>
        private string dataPath;
        private string modulesPath;
        /// <summary>
        /// Holds the installed build version. CheckForUpdates reads it, and
        /// DownloadGameCompletedCallback and DownloadChangesVersionCompletedCallback write it only
        /// after an archive has been extracted.
        /// </summary>
        private string versionFile;
        /// <summary>
        /// The archive paths below are set in InstallGameFiles before each download and rebuilt
        /// from the version string inside each completion callback.
        /// </summary>
        private string modulesZip;
        private string dataZip;
        private string dataThingsZip;
        private string data_no_thingsZip;
        private string otcexe;
        private string gameZip;
        private string gameZipNotDelete;
        private string gameExeOpenGL;
        private string gameExeDX9;
        /// <summary>
        /// minimapZip sits in rootPath; minimapPath is the per-user extraction folder worked out in
        /// the constructor, though DownloadMinimapCompletedCallback computes its own local copy.
        /// </summary>
        private string minimapZip;
        private string minimapPath;
        private string changesFile;
        private string oldversionFile;

        /// <summary>
        /// One stopwatch serves every download. InstallGameFiles and MinimapButton_Click call
        /// Restart; the later Start calls act on a stopwatch that is already running and do
        /// nothing, so all concurrent downloads share one time base for the speed figure.
        /// </summary>
        private readonly Stopwatch stopwatch = new Stopwatch();
        private int _workerState;
        private LauncherStatus _status;
        private BackgroundWorker _bgWorker = new BackgroundWorker();
        /// <summary>
        /// True only while F7 is held down; it lets a left click drag the window.
        /// </summary>
        private bool isKeyPressed;

        /// <summary>
        /// Wires the drag shortcut, sets the binding source and builds the file paths. The update
        /// check does not run here. ContentRendered fires after the constructor has returned, so
        /// the paths are set before CheckForUpdates reads them.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();
            // The Preview (tunneling) events reach the window before any focused child control, so
            // F7 is seen wherever focus is. The KeyUp handler clears the flag, so dragging works
            // only while the key is held.
            this.PreviewKeyDown += (s1, e1) =>
            {
                if (e1.Key == Key.F7)
                {
                    isKeyPressed = true;
                }
            };
            this.PreviewKeyUp += (s2, e2) =>
            {
                if (e2.Key == Key.F7)
                {
                    isKeyPressed = false;
                }
            };
            this.PreviewMouseLeftButtonDown += (s, e) =>
            {
                if (isKeyPressed)
                {
                    // DragMove needs the left button to be down, which holds inside this handler.
                    DragMove();
                }
            };

            DataContext = this;

            _bgWorker.RunWorkerAsync();

            // Taken from the process's current directory rather than the executable's folder, so
            // launching with another working directory moves every read, write and delete.
            rootPath = Directory.GetCurrentDirectory();
            dataPath = Path.Combine(rootPath + "\\data");
            modulesPath = Path.Combine(rootPath + "\\modules");
            versionFile = Path.Combine(rootPath, "Version.txt");
            oldversionFile = Path.Combine(rootPath, "OldVersion.txt");
            changesFile = Path.Combine(rootPath, "Changes.txt");
            gameExeOpenGL = Path.Combine(rootPath, "LanteZaOpenGL.exe");
            gameExeDX9 = Path.Combine(rootPath, "LanteZaDX9.exe");
            // Takes the parent of the roaming application-data folder. When the OS major version
            // is 6 or higher it climbs one more level and appends the game folder. For
            // C:\Users\name\AppData\Roaming this gives C:\Users\name\AppData, then C:\Users\name
            // plus the folder name.
            minimapPath = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).FullName;
            if (Environment.OSVersion.Version.Major >= 6)
            {
                minimapPath = Directory.GetParent(minimapPath).ToString() + @"\LanteZa";
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, including when the value is
        /// unchanged.
        /// </summary>
        public int WorkerState
        {
            get
            {
                return _workerState;
            }
            set
            {
                _workerState = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("WorkerState"));
                }
            }
        }

        /// <summary>
        /// The setter writes to WPF controls, so it must run on the UI thread. The WebClient
        /// callbacks that set it are raised on the context of the UI handler that started the
        /// download.
        /// </summary>
        internal LauncherStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                switch (_status)
                {
                    // Only ready changes PlayButton's caption; every other state changes only
                    // InformationButton, and unlisted states change nothing.
                    case LauncherStatus.ready:
                        PlayButton.Content = "Play";
                        InformationButton.Content = "";
                        break;
                    case LauncherStatus.failed:
                        InformationButton.Content = "Update Failed - Retry";
                        break;
                    case LauncherStatus.downloadingGame:
                        InformationButton.Content = "Downloading Game";
                        break;
                    case LauncherStatus.downloadingUpdate:
                        InformationButton.Content = "Downloading Update";
                        break;
                    case LauncherStatus.downloadingMinimap:
                        InformationButton.Content = "Downloading minimap";
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Needs both Version.txt and Changes.txt; if either is missing, it goes straight to a full
        /// install. Local files are parsed before the try, so an exception from these constructors
        /// leaves the method without setting Status.
        /// </summary>
        private void CheckForUpdates()
        {
            if (File.Exists(versionFile) && File.Exists(changesFile))
            {
                Version localVersion = new Version(File.ReadAllText(versionFile));
                VersionText.Text = localVersion.ToString();

                OldVersion localOldVersion = File.Exists(oldversionFile) ? new OldVersion(File.ReadAllText(oldversionFile)) : OldVersion.zero;

                // Built from Version.txt's text, not OldVersion.txt's, and this is the value
                // compared with the remote OldVersion below.
                OldVersion localReadOldVersion = new OldVersion(File.ReadAllText(versionFile));

                Changes localChangeVersion = new Changes(File.ReadAllText(changesFile));

                try
                {
                    WebClient versionWeb = new WebClient();

                    // The three DownloadString calls run synchronously on the UI thread, so the
                    // window waits for them.
                    Version onlineVersion = new Version(versionWeb.DownloadString("https://game.example/upload/updater/Version.txt"));
                    WebClient oldWeb = new WebClient();

                    OldVersion onlineOldVersion = new OldVersion(oldWeb.DownloadString("https://game.example/upload/updater/OldVersion.txt"));
                    WebClient changesWeb = new WebClient();

                    Changes onlineChangeVersion = new Changes(changesWeb.DownloadString("https://game.example/upload/updater/Changes.txt"));

                    // Both comparisons are always evaluated because & does not short-circuit. If
                    // both report a difference, the whole client is reinstalled. If only Version
                    // differs, a partial update runs, chosen by Changes.txt. For example, local
                    // Version.txt holding 1.2, remote Version 1.3 and remote OldVersion 1.2 would,
                    // if IsDifferentThan compares the text, give an update; remote OldVersion 1.1
                    // would give a full install.
                    if (onlineOldVersion.IsDifferentThan(localReadOldVersion) & onlineVersion.IsDifferentThan(localVersion))
                    {
                        InstallGameFiles(false, onlineVersion, onlineChangeVersion, onlineOldVersion);
                    }
                    else if (onlineVersion.IsDifferentThan(localVersion))
                    {
                        InstallGameFiles(true, onlineVersion, onlineChangeVersion, onlineOldVersion);
                    }
                    else
                    {
                        Status = LauncherStatus.ready;
                    }
                }
                catch (Exception ex)
                {
                    Status = LauncherStatus.failed;
                    MessageBox.Show($"Error checking for game updates: {ex}");
                }
            }
            else
            {
                // The zero values are placeholders: the non-update branch of InstallGameFiles
                // downloads its own Version, Changes and OldVersion before using them.
                InstallGameFiles(false, Version.zero, Changes.zero, OldVersion.zero);
            }
        }

        /// <summary>
        /// Both branches download the version, changes and old-version text again and overwrite the
        /// parameters, so the values passed in are replaced before use. Each download gets its own
        /// WebClient, because one WebClient instance throws NotSupportedException if a second async
        /// operation starts while one is running.
        /// </summary>
        private void InstallGameFiles(bool _isUpdate, Version _onlineVersion, Changes _changeVersion, OldVersion _oldOnlineVersion)
        {
            try
            {
                // Restart zeroes the time base that client_DownloadProgressChanged divides by.
                stopwatch.Restart();
                WebClient versionWeb = new WebClient();
                WebClient changesWeb = new WebClient();
                WebClient modulesWeb = new WebClient();
                WebClient dataWeb = new WebClient();
                WebClient oldWeb = new WebClient();


                if (_isUpdate)
                {
                    Status = LauncherStatus.downloadingUpdate;

                    _onlineVersion = new Version(versionWeb.DownloadString("https://game.example/upload/updater/Version.txt"));

                    _changeVersion = new Changes(changesWeb.DownloadString("https://game.example/upload/updater/Changes.txt"));

                    _oldOnlineVersion = new OldVersion(oldWeb.DownloadString("https://game.example/upload/updater/OldVersion.txt"));

                    dataZip = Path.Combine(rootPath, $"data_things_build_{_onlineVersion.ToString()}.zip");

                    data_no_thingsZip = Path.Combine(rootPath, $"data_no_things_build_{_onlineVersion.ToString()}.zip");

                    // The trimmed, case-sensitive text of the remote Changes.txt selects the
                    // archive: "modules", "datanothings" or "datathings" fetch only that part, and
                    // any other text falls back to the full client build.
                    if (_changeVersion.ToString().Trim() == "modules")
                    {
                        Status = LauncherStatus.downloadingUpdate;

                        versionFile = Path.Combine(rootPath, "Version.txt");

                        changesFile = Path.Combine(rootPath, "Changes.txt");

                        modulesZip = Path.Combine(rootPath, $"modules_build_{_onlineVersion.ToString()}.zip");

                        Global.onlineVersion = _onlineVersion.ToString();

                        // Handlers are attached before DownloadFileAsync so the completion cannot
                        // be missed. The Changes object passed as userState comes back as
                        // e.UserState in DownloadChangesCompletedCallback.
                        changesWeb.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadChangesCompletedCallback);
                        changesWeb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                        stopwatch.Start();
                        // The text files and the archive download at the same time and may finish
                        // in any order. Only the archive callback sets ready, so readiness follows
                        // the archive.
                        changesWeb.DownloadFileAsync(new Uri("https://game.example/upload/updater/Changes.txt"), changesFile, _changeVersion);

                        // The synchronous fetch fills the object handed over as userState;
                        // DownloadChangesOldVersionCompletedCallback writes its text to
                        // OldVersion.txt.
                        _oldOnlineVersion = new OldVersion(oldWeb.DownloadString("https://game.example/upload/updater/OldVersion.txt"));
                        oldversionFile = Path.Combine(rootPath, "OldVersion.txt");
                        oldWeb.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadChangesOldVersionCompletedCallback);
                        oldWeb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                        stopwatch.Start();
                        oldWeb.DownloadFileAsync(new Uri("https://game.example/upload/updater/OldVersion.txt"), oldversionFile, _oldOnlineVersion);

                        modulesWeb.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadModulesCompletedCallback);
                        modulesWeb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                        stopwatch.Start();
                        // Passes the Version as userState, because
                        // DownloadModulesCompletedCallback hands e on to
                        // DownloadChangesVersionCompletedCallback, which casts e.UserState to
                        // Version.
                        modulesWeb.DownloadFileAsync(new Uri($"https://game.example/upload/updater/modules/modules_build_{_onlineVersion.ToString()}.zip"), modulesZip, _onlineVersion);
                    }
                    else if (_changeVersion.ToString().Trim() == "datanothings")
                    {
                        Status = LauncherStatus.downloadingUpdate;

                        versionFile = Path.Combine(rootPath, "Version.txt");

                        changesFile = Path.Combine(rootPath, "Changes.txt");

                        // Same sequence as the modules branch, but the archive holds the data
                        // folder without its things subfolder and finishes in
                        // DownloadDataNoThingsCompletedCallback.
                        data_no_thingsZip = Path.Combine(rootPath, $"data_no_things_build_{_onlineVersion.ToString()}.zip");

                        Global.onlineVersion = _onlineVersion.ToString();

                        changesWeb.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadChangesCompletedCallback);
                        changesWeb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                        stopwatch.Start();
                        changesWeb.DownloadFileAsync(new Uri("https://game.example/upload/updater/Changes.txt"), changesFile, _changeVersion);

                        _oldOnlineVersion = new OldVersion(oldWeb.DownloadString("https://game.example/upload/updater/OldVersion.txt"));
                        oldversionFile = Path.Combine(rootPath, "OldVersion.txt");
                        oldWeb.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadChangesOldVersionCompletedCallback);
                        oldWeb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                        stopwatch.Start();
                        oldWeb.DownloadFileAsync(new Uri("https://game.example/upload/updater/OldVersion.txt"), oldversionFile, _oldOnlineVersion);

                        dataWeb.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadDataNoThingsCompletedCallback);
                        dataWeb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                        stopwatch.Start();
                        dataWeb.DownloadFileAsync(new Uri($"https://game.example/upload/updater/data_no_things/data_no_things_build_{_onlineVersion.ToString()}.zip"), data_no_thingsZip, _onlineVersion);
                    }
                    else if (_changeVersion.ToString().Trim() == "datathings")
                    {
                        Status = LauncherStatus.downloadingUpdate;

                        versionFile = Path.Combine(rootPath, "Version.txt");

                        changesFile = Path.Combine(rootPath, "Changes.txt");

                        // Same sequence again, with an archive that replaces the whole data
                        // folder, handled by DownloadDataThingsCompletedCallback.
                        dataThingsZip = Path.Combine(rootPath, $"data_things_build_{_onlineVersion.ToString()}.zip");

                        Global.onlineVersion = _onlineVersion.ToString();

                        changesWeb.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadChangesCompletedCallback);
                        changesWeb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                        stopwatch.Start();
                        changesWeb.DownloadFileAsync(new Uri("https://game.example/upload/updater/Changes.txt"), changesFile, _changeVersion);

                        _oldOnlineVersion = new OldVersion(oldWeb.DownloadString("https://game.example/upload/updater/OldVersion.txt"));
                        oldversionFile = Path.Combine(rootPath, "OldVersion.txt");
                        oldWeb.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadChangesOldVersionCompletedCallback);
                        oldWeb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                        stopwatch.Start();
                        oldWeb.DownloadFileAsync(new Uri("https://game.example/upload/updater/OldVersion.txt"), oldversionFile, _oldOnlineVersion);

                        dataWeb.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadDataThingsCompletedCallback);
                        dataWeb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                        stopwatch.Start();
                        dataWeb.DownloadFileAsync(new Uri($"https://game.example/upload/updater/data_things/data_things_build_{_onlineVersion.ToString()}.zip"), dataThingsZip, _onlineVersion);
                    }
                    else
                    {
                        // Fallback for any other Changes text: the full client build, which
                        // DownloadGameCompletedCallback unpacks after deleting the old client
                        // files. That callback takes the version from e.UserState, so
                        // Global.onlineVersion is not set here.
                        gameZip = Path.Combine(rootPath, $"build_{_onlineVersion.ToString()}.zip");

                        changesFile = Path.Combine(rootPath, "Changes.txt");

                        changesWeb.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadChangesCompletedCallback);
                        changesWeb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                        stopwatch.Start();
                        changesWeb.DownloadFileAsync(new Uri("https://game.example/upload/updater/Changes.txt"), changesFile, _changeVersion);

                        _oldOnlineVersion = new OldVersion(oldWeb.DownloadString("https://game.example/upload/updater/OldVersion.txt"));
                        oldversionFile = Path.Combine(rootPath, "OldVersion.txt");
                        oldWeb.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadChangesOldVersionCompletedCallback);
                        oldWeb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                        stopwatch.Start();
                        oldWeb.DownloadFileAsync(new Uri("https://game.example/upload/updater/OldVersion.txt"), oldversionFile, _oldOnlineVersion);

                        versionWeb.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadGameCompletedCallback);
                        versionWeb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                        stopwatch.Start();
                        versionWeb.DownloadFileAsync(new Uri($"https://game.example/upload/updater/client/build_{_onlineVersion.ToString()}.zip"), gameZip, _onlineVersion);
                    }
                }
                else
                {
                    // First install or full reinstall. The Changes text comes from the client
                    // folder on the server, both here and in the file download below.
                    Status = LauncherStatus.downloadingGame;

                    _onlineVersion = new Version(versionWeb.DownloadString("https://game.example/upload/updater/Version.txt"));
                    Global.onlineVersion = _onlineVersion.ToString();

                    _changeVersion = new Changes(changesWeb.DownloadString("https://game.example/upload/updater/client/Changes.txt"));

                    gameZip = Path.Combine(rootPath, $"build_{_onlineVersion.ToString()}.zip");

                    changesFile = Path.Combine(rootPath, "Changes.txt");

                    // Uses the first-install Changes callback, which writes the file the same way
                    // as the update one.
                    changesWeb.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadChangesFirstTimeCompletedCallback);
                    changesWeb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                    stopwatch.Start();
                    changesWeb.DownloadFileAsync(new Uri("https://game.example/upload/updater/client/Changes.txt"), changesFile, _changeVersion);

                    _oldOnlineVersion = new OldVersion(oldWeb.DownloadString("https://game.example/upload/updater/OldVersion.txt"));
                    oldversionFile = Path.Combine(rootPath, "OldVersion.txt");
                    oldWeb.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadChangesOldVersionCompletedCallback);
                    oldWeb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                    stopwatch.Start();
                    oldWeb.DownloadFileAsync(new Uri("https://game.example/upload/updater/OldVersion.txt"), oldversionFile, _oldOnlineVersion);

                    versionWeb.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadGameCompletedCallback);
                    versionWeb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                    stopwatch.Start();
                    versionWeb.DownloadFileAsync(new Uri($"https://game.example/upload/updater/client/build_{_onlineVersion.ToString()}.zip"), gameZip, _onlineVersion);
                }

            }
            catch (Exception ex)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show($"Error installing game files: {ex}");
            }
        }

        /// <summary>
        /// Shared by every download, so with several running at once the label and bar show
        /// whichever download reported last. Speed is bytes received by this download divided by
        /// the shared stopwatch's elapsed seconds: 52,428,800 bytes after 10 s gives 50 MB / 10 =
        /// 5.00 MB/s, shown as "50 MB/100 MB (50%) @ 5.00 MB/s" for a 100 MB file.
        /// </summary>
        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            string percentage = e.ProgressPercentage.ToString() + "%";
            string downloadSpeed = $"{((e.BytesReceived / 1024d / 1024d) / stopwatch.Elapsed.TotalSeconds).ToString("0.00")} MB/s";
            string received = Math.Round(e.BytesReceived / 1024.0 / 1024.0).ToString() + " MB";
            string total = Math.Round(e.TotalBytesToReceive / 1024.0 / 1024.0).ToString() + " MB";
            string progressText = received + "/" + total + " (" + percentage + ")" + " @ " + downloadSpeed;
            this.label2.Content = progressText;
            this.progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Rethrowing e.Error sends download failures through the same catch as extraction
        /// failures. The zip path is rebuilt from the Version in e.UserState, so it matches the
        /// build_&lt;version&gt;.zip name passed to DownloadFileAsync.
        /// </summary>
        private void DownloadGameCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    throw e.Error;
                }

                Version _versionOnline = (Version)e.UserState;
                string onlineVersion = _versionOnline.ToString();
                gameZip = Path.Combine(rootPath, "build_" + onlineVersion + ".zip");
                gameZipNotDelete = "build_" + onlineVersion + ".zip";
                dataZip = Path.Combine(rootPath, "data_build_" + onlineVersion + ".zip");
                data_no_thingsZip = Path.Combine(rootPath, "data_build_" + onlineVersion + ".zip");
                otcexe = Path.Combine(rootPath, "LanteZaDX9.exe");

                var rootFiles = Directory.GetFiles(rootPath);
                // Entries are lower case and each file name is lowered before the lookup, so
                // D3DX9_43.DLL matches d3dx9_43.dll. The downloaded zip is not in the list, so it
                // survives this pass.
                string[] clientFiles = {"d3dcompiler_43.dll", "d3dx9_43.dll", "glew32.dll", "init.lua", "libcrypto.dll", "libcrypto-1_1.dll", "libcurl.dll", "libegl.dll", "libgcc_s_dw2-1.dll", "libglesv2.dll", "libluajit.a", "libssl-1_1.dll", "libstdc++-6.dll", "libwinpthread-1.dll", "openal32.dll", "otclientrc.lua", "zlib.dll", "lantezadx9.exe", "lantezaopengl.exe" };

                foreach (var rootFile in rootFiles)
                {
                    var f = new FileInfo(rootFile);
                    var name = f.Name;

                    if (clientFiles.Contains(name.ToLower()))
                    {
                        File.Delete(rootFile);
                    }
                }

                // Recursive deletion of the modules and data folders, done before extraction so no
                // file from the previous build remains. This also removes the things subfolder
                // that the datanothings update keeps.
                var rootFolders = Directory.GetDirectories(rootPath);
                string[] clientFolders = { "modules", "data" };
                foreach (var rootFolder in rootFolders)
                {
                    var f = new DirectoryInfo(rootFolder);
                    var name = f.Name;

                    if (clientFolders.Contains(name.ToLower()))
                    {
                        Directory.Delete(rootFolder, true);
                    }
                }

                // The overwriteFiles argument replaces any file left in rootPath that the cleanup
                // above did not list.
                ZipFile.ExtractToDirectory(gameZip, rootPath, true);

                File.Delete(gameZip);

                // Version.txt is written only after extraction and zip deletion succeed, so a
                // failure leaves the old version and the next check retries.
                File.WriteAllText(versionFile, onlineVersion);
                VersionText.Text = onlineVersion;

                Status = LauncherStatus.ready;
            }
            catch (Exception ex)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show($"Error finishing download: {ex}");
            }
        }

        /// <summary>
        /// Not attached to any WebClient. The three archive callbacks call it last, passing their
        /// own e, whose UserState is the Version each of those downloads was started with.
        /// </summary>
        private void DownloadChangesVersionCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                Version _versionOnline = (Version)e.UserState;
                string onlineVersion = _versionOnline.ToString();
                File.WriteAllText(versionFile, onlineVersion);
                VersionText.Text = onlineVersion;
            }
            catch (Exception ex)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show($"Error finishing download: {ex}");
            }
        }

        /// <summary>
        /// Rethrowing e.Error skips extraction and the version write when the download failed.
        /// </summary>
        private void DownloadModulesCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    throw e.Error;
                }

                string onlineVersion = Global.onlineVersion;
                modulesZip = Path.Combine(rootPath, "modules_build_" + onlineVersion + ".zip");

                // With an existing modules folder, it deletes the folder and then extracts.
                // Otherwise it extracts and deletes the zip only if a modules folder appeared, so
                // an archive without one stays on disk. Either way Status becomes ready before the
                // version is recorded.
                if (Directory.Exists(modulesPath))
                {
                    Directory.Delete(modulesPath, true);
                    ZipFile.ExtractToDirectory(modulesZip, rootPath, true);
                    File.Delete(modulesZip);
                    Status = LauncherStatus.ready;
                }
                else
                {
                    ZipFile.ExtractToDirectory(modulesZip, rootPath, true);

                    if (Directory.Exists(modulesPath))
                    {
                        File.Delete(modulesZip);
                    }

                    Status = LauncherStatus.ready;
                }

                // Runs only if every step above succeeded; any exception jumps to the catch and
                // Version.txt keeps the old version, so the next check offers the update again.
                DownloadChangesVersionCompletedCallback(sender, e);
            }
            catch (Exception ex)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show($"Error finishing download: {ex}");
            }
        }

        /// <summary>
        /// Overwrites the file just downloaded with the text of the Changes object fetched earlier
        /// by DownloadString. e.Error is not checked, so the write happens whatever the download
        /// outcome.
        /// </summary>
        private void DownloadChangesCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                Changes _changeOnline = (Changes)e.UserState;
                string changes = _changeOnline.ToString();
                File.WriteAllText(changesFile, changes);
            }
            catch (Exception ex)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show($"Error finishing download: {ex}");
            }
        }

        /// <summary>
        /// Registered for the first-install path; it writes Changes.txt from e.UserState exactly as
        /// DownloadChangesCompletedCallback does.
        /// </summary>
        private void DownloadChangesFirstTimeCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                Changes _changeOnline = (Changes)e.UserState;
                string changes = _changeOnline.ToString();
                File.WriteAllText(changesFile, changes);
            }
            catch (Exception ex)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show($"Error finishing download: {ex}");
            }
        }

        /// <summary>
        /// Writes OldVersion.txt from the OldVersion object passed as userState, replacing the
        /// downloaded copy, and like the Changes callbacks it does not check e.Error.
        /// </summary>
        private void DownloadChangesOldVersionCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                OldVersion _oldVersionOnline = (OldVersion)e.UserState;
                string oldVersion = _oldVersionOnline.ToString();
                File.WriteAllText(oldversionFile, oldVersion);
            }
            catch (Exception ex)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show($"Error finishing download: {ex}");
            }
        }

        /// <summary>
        /// Preserves data\things. Only the subfolders of data are listed, so loose files directly
        /// in data stay and are overwritten by extraction.
        /// </summary>
        private void DownloadDataNoThingsCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    throw e.Error;
                }

                string onlineVersion = Global.onlineVersion;
                data_no_thingsZip = Path.Combine(rootPath, "data_no_things_build_" + onlineVersion + ".zip");

                if (Directory.Exists(dataPath))
                {
                    string[] alldirs = Directory.GetDirectories(dataPath);
                    foreach (var folder in alldirs)
                    {
                        var f = new DirectoryInfo(folder);
                        var foldername = f.Name;

                        // The comparison is case-insensitive: with data\Things, data\sprites and
                        // data\sounds, only sprites and sounds are deleted.
                        if (foldername.ToLower() != "things")
                        {
                            Directory.Delete(folder, true);
                        }
                    }

                    ZipFile.ExtractToDirectory(data_no_thingsZip, rootPath, true);

                    // The zip is deleted only if a data folder exists after extraction; otherwise
                    // it stays in rootPath.
                    if (Directory.Exists(dataPath))
                    {
                        File.Delete(data_no_thingsZip);
                    }

                    Status = LauncherStatus.ready;
                }
                else
                {
                    ZipFile.ExtractToDirectory(data_no_thingsZip, rootPath, true);
                    if (Directory.Exists(dataPath))
                    {
                        File.Delete(data_no_thingsZip);
                    }
                    Status = LauncherStatus.ready;
                }

                DownloadChangesVersionCompletedCallback(sender, e);
            }
            catch (Exception ex)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show($"Error finishing download: {ex}");
            }
        }

        private void DownloadDataThingsCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    throw e.Error;
                }

                string onlineVersion = Global.onlineVersion;
                dataThingsZip = Path.Combine(rootPath, "data_things_build_" + onlineVersion + ".zip");

                // Unlike the datanothings case, the whole data folder, things included, is removed
                // before extraction.
                if (Directory.Exists(dataPath))
                {
                    Directory.Delete(dataPath, true);
                    ZipFile.ExtractToDirectory(dataThingsZip, rootPath, true);
                    File.Delete(dataThingsZip);
                    Status = LauncherStatus.ready;
                }
                else
                {
                    ZipFile.ExtractToDirectory(dataThingsZip, rootPath, true);
                    if (Directory.Exists(dataPath))
                    {
                        File.Delete(dataThingsZip);
                    }
                    Status = LauncherStatus.ready;
                }

                DownloadChangesVersionCompletedCallback(sender, e);
            }
            catch (Exception ex)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show($"Error finishing download: {ex}");
            }
        }

        /// <summary>
        /// Runs the update check once the window has first been drawn, so the status captions set
        /// during the check can be shown.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            CheckForUpdates();
        }

        private void xButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs a build only when its radio button is checked, its executable exists and Status is
        /// ready. WorkingDirectory is rootPath so the game resolves data and modules from the
        /// install folder. A failed Status retries the update check instead of launching.
        /// </summary>
        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            if (dx9GameButton.IsChecked == true && File.Exists(gameExeDX9) && Status == LauncherStatus.ready)
            {
                ProcessStartInfo _info = new ProcessStartInfo(gameExeDX9);
                _info.WorkingDirectory = rootPath;
                Process.Start(_info);
                Close();
            }
            else if (Status == LauncherStatus.failed)
            {
                CheckForUpdates();
                return;
            }

            // Reached after the DX9 branch unless that branch returned on failure.
            if (openGLGameButton.IsChecked == true && File.Exists(gameExeOpenGL) && Status == LauncherStatus.ready)
            {
                ProcessStartInfo _info2 = new ProcessStartInfo(gameExeOpenGL);
                _info2.WorkingDirectory = rootPath;
                Process.Start(_info2);
                Close();
                return;
            }

            if (Status == LauncherStatus.failed)
            {
                CheckForUpdates();
            }
        }

        /// <summary>
        /// The minimap download passes no userState and restarts the shared stopwatch, so its speed
        /// figure starts from zero.
        /// </summary>
        private void MinimapButton_Click(object sender, RoutedEventArgs e)
        {
            WebClient minimapWeb = new WebClient();
            Status = LauncherStatus.downloadingMinimap;
            minimapZip = Path.Combine(rootPath, "minimap.zip");
            minimapWeb.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadMinimapCompletedCallback);
            minimapWeb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            stopwatch.Restart();
            minimapWeb.DownloadFileAsync(new Uri("https://game.example/upload/updater/minimap/minimap.zip"), minimapZip);
        }

        /// <summary>
        /// Rebuilds the per-user folder as the constructor does, but with a forward slash, which
        /// Windows paths accept. e.Error is not checked, so a failed download shows up as an
        /// exception from ExtractToDirectory and sets failed.
        /// </summary>
        private void DownloadMinimapCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            string minimapPath = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).FullName;
            if (Environment.OSVersion.Version.Major >= 6)
            {
                minimapPath = Directory.GetParent(minimapPath).ToString() + @"/" + "LanteZa";
            }
            try
            {
                minimapZip = Path.Combine(rootPath, "minimap.zip");
                // ExtractToDirectory creates the target folder if it is missing and, with
                // overwrite on, replaces existing minimap files.
                ZipFile.ExtractToDirectory(minimapZip, minimapPath, true);
                File.Delete(minimapZip);
                Status = LauncherStatus.ready;
            }
            catch (Exception ex)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show($"Error finishing download: {ex}");
            }
        }

        /// <summary>
        /// UseShellExecute must be true for a URL to open in the default browser; on .NET Core it
        /// defaults to false, and starting a URL without it throws.
        /// </summary>
        private void DiscordButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://discord.gg/INVITE_CODE",
                UseShellExecute = true
            });
        }

        private void WikiButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://wiki.game.example",
                UseShellExecute = true
            });
        }

        private void FacebookButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://facebook.com/examplegame",
                UseShellExecute = true
            });
        }

        private void InstagramButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://www.instagram.com/examplegame",
                UseShellExecute = true
            });
        }

        private void YoutubeButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://www.youtube.com/c/examplegame",
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Opens the game's main site in the default browser, the same way as the other link
        /// buttons.
        /// </summary>
        private void FenneTraButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://game.example",
                UseShellExecute = true
            });
        }
    }
}
