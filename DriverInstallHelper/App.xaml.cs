/*
 * At startup the app checks OS support, then takes a machine-wide named mutex so that only one
 * instance runs, then asks MainWindow.CheckCustomInstallerProcessID whether to continue. When all
 * three checks pass, MakeEnvironment extracts two embedded resources into a DriverInstallHelper
 * folder under the user temp path. It prepends that folder to this process's PATH and, unless
 * Consts.NOT_DOWNLOAD_XML is set, downloads an XML file into the same folder. Only after that is
 * the main window shown modally. Each helper builds the same temp folder path on its own, so
 * changing the folder means changing all three.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using DriverInstallHelper.View;

namespace DriverInstallHelper
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Runs the checks in a fixed order: OS first, then the single-instance mutex, then the
        /// process check. A false process check ends silently with no message. Any exception raised
        /// along the way, including one from MakeEnvironment or the window, is shown as a message
        /// box.
        /// </summary>
        private void OnStart(object sender, StartupEventArgs e)
        {
            // The Global\ prefix makes the mutex visible across all sessions. Because
            // initiallyOwned is false, ownership comes only from WaitOne below, and the using
            // block disposes the handle on every path.
            using (Mutex mutex = new Mutex(false, "Global\\DriverInstallHelper"))
            {
                try
                {
                    if(View.MainWindow.CheckOSInfo() == true)
                    {
                        // A zero timeout tests the mutex without blocking; false means another
                        // instance already holds it.
                        if (mutex.WaitOne(0, false) == true)
                        {
                            if (View.MainWindow.CheckCustomInstallerProcessID() == true)
                            {
                                MakeEnvironment();
                                View.MainWindow window = new View.MainWindow();
                                window.ShowDialog();

                                // Released only after ShowDialog returns, so the mutex stays held
                                // for as long as the window is open.
                                mutex.ReleaseMutex();
                            }
                        }
                        else
                        {
                            // App is already started
                            System.Windows.MessageBox.Show(Consts.MSG_STARTUP);
                        }
                    }
                    else
                    {
                        // OS no support
                        System.Windows.MessageBox.Show(Consts.MSG_OS_NOT_SUPPORT);
                    }
                }
                catch (Exception err)
                {
                    System.Windows.MessageBox.Show(err.Message);
                }
            }

            // Reached on every path, whether the checks passed or failed, so the application shuts
            // down once OnStart finishes.
            Shutdown();
        }

        private void MakeEnvironment()
        {
            ViewModel.MainWindowViewModel.Log("MakeEnvironment CreateDLLStart start");

            // create temp folder
            ExtractResource("DevConnectSNMP.dll");
            ViewModel.MainWindowViewModel.Log("MakeEnvironment CreateDevConnectSNMP start");

            // create temp folder
            ExtractResource("agentoid.dat");
            ViewModel.MainWindowViewModel.Log("MakeEnvironment Createagentoid start");

            // put the tempt path to Evinronment Path
            string tempPath = Path.Combine(Path.GetTempPath(), "DriverInstallHelper");
            string env = Environment.GetEnvironmentVariable("PATH");
            // PATH entries are compared by exact string, so an entry that differs only in letter
            // case or a trailing backslash counts as absent, and the folder is added again.
            string[] paths = env.Split(';');
            bool bFound = false;
            foreach (string path in paths)
            {
                if (path == tempPath)
                {
                    bFound = true;
                    break;
                }
            }
            if (bFound == false)
            {
                // Prepended so the folder is searched first, for this process and the processes it
                // starts. For example, PATH C:\A;C:\B becomes the temp folder followed by
                // ;C:\A;C:\B.
                Environment.SetEnvironmentVariable("PATH", tempPath + ";" + env);
            }

           DownloadXMLFile();
            ViewModel.MainWindowViewModel.Log("MakeEnvironment DownloadXMLFile end");
        }

        /// <summary>
        /// Copies the embedded resource named DriverInstallHelper. plus the file name into the temp
        /// folder under the bare file name, creating the folder if needed and overwriting any
        /// existing file. Failures are written to the console and not rethrown. If the resource
        /// does not exist, the stream is null, so an empty output file is created and the first
        /// Read throws into that catch.
        /// </summary>
        private void ExtractResource(string resourceName)
        {
            string resourcePath = "DriverInstallHelper." + resourceName;
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            using (Stream myStream = myAssembly.GetManifestResourceStream(resourcePath))
            {
                try
                {
                    string tempPath = Path.Combine(Path.GetTempPath(), "DriverInstallHelper");
                    string fileName = Path.Combine(tempPath, resourceName);
                    if (!Directory.Exists(tempPath))
                    {
                        Directory.CreateDirectory(tempPath);
                    }

                    using (System.IO.Stream outputStream = System.IO.File.Create(fileName))
                    {
                        const int size = 4096;
                        byte[] bytes = new byte[size];
                        for (; ; )
                        {
                            // Read returns 0 at end of stream, which ends the copy; each pass
                            // writes only the bytes actually read, at most 4096.
                            int numBytes = myStream.Read(bytes, 0, size);
                            if (numBytes < 1)
                                break;
                            outputStream.Write(bytes, 0, numBytes);
                        }
                    }
                }
                catch (Exception err)
                {
                    Console.WriteLine(err.Message);
                }
            }
        }

        /// <summary>
        /// A best-effort download: when the flag skips it, or when it fails for any reason, nothing
        /// is reported and startup continues without the file.
        /// </summary>
        private void DownloadXMLFile()
        {
            if (Consts.NOT_DOWNLOAD_XML == true)
            {
                return;
            }

            try
            {
                System.Net.WebClient wc = new System.Net.WebClient();
                string urlStr = Consts.URL_DOWNLOAD_XML;

                string tempPath = Path.Combine(Path.GetTempPath(), "DriverInstallHelper");
                // The saved name is the URL's last path segment, placed in the shared temp folder.
                string tempTarget = Path.Combine(tempPath, Path.GetFileName(urlStr));

                wc.DownloadFile(urlStr, tempTarget);
            }
            catch
            {

            }
        }
    }
}
