/*
 * Hosts the data portal web front end in a WebView2 window owned by the EPLAN main window. On load
 * it reads the front-end address from appsetting.json beside the original DLL, opens the page in
 * plugin mode and empties the download folder. Responses with an X-Method-Type header are parsed
 * for a download link. The archive is fetched and unpacked, its document, macro and picture
 * folders are moved into the EPLAN paths, and its part XML is imported, with progress shown as
 * toasts. Closing detaches handlers and disposes the browser.
 */
using Eplan.EplApi.DataModel;
using Eplan.EplAddin.TelsaNix.Properties;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Window = System.Windows.Window;

namespace Eplan.EplAddin.TelsaNix
{
    public partial class FrmMainWPF : Window
    {
        #region Инициализация
        /// <summary>
        /// Result of an import: Ok picks the success toast, otherwise Message becomes the error
        /// toast text.
        /// </summary>
        public class StatusReport
        {
            public bool Ok { get; set; }
            public string Message { get; set; }
        }
        /// <summary>
        /// Response shape with a nested Login object holding a Token string.
        /// </summary>
        public class ResponseType
        {
            public LoginType Login { get; set; }
        }
        public class LoginType
        {
            public string Token { get; set; }
        }
        /// <summary>
        /// Used as the WebView2 user data folder, and its Download subfolder receives each fetched
        /// archive.
        /// </summary>
        private static readonly string webViewFolder = new PathInfo().Documents + $"\\DP\\";
        private static readonly string downLoadFolderPath = webViewFolder + "\\Download";

        public FrmMainWPF(IntPtr handle)
        {
            InitializeComponent();
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            // Setting the native owner keeps this WPF window above the host window and ties
            // ShowDialog's modality to it.
            helper.Owner = handle;
        }

        /// <summary>
        /// Empties a folder recursively but keeps the folder itself. It is created if missing and
        /// its files are deleted. Each subfolder is emptied by the recursive call before being
        /// deleted, because DirectoryInfo.Delete without recursion needs an empty folder.
        /// </summary>
        private void ClearFolder(string folderName)
        {
            DirectoryInfo dir = new DirectoryInfo(folderName);

            if (!dir.Exists)
            {
                dir.Create();
            }

            foreach (FileInfo fi in dir.GetFiles())
            {
                fi.Delete();
            }

            foreach (DirectoryInfo di in dir.GetDirectories())
            {
                ClearFolder(di.FullName);
                di.Delete();
            }
        }

        /// <summary>
        /// Same recursive emptying as ClearFolder, but static and internal so it needs no window
        /// instance.
        /// </summary>
        internal static void ClearDirectory(string folderName)
        {
            DirectoryInfo dir = new DirectoryInfo(folderName);

            if (!dir.Exists)
            {
                dir.Create();
            }

            foreach (FileInfo fi in dir.GetFiles())
            {
                fi.Delete();
            }

            foreach (DirectoryInfo di in dir.GetDirectories())
            {
                ClearDirectory(di.FullName);
                di.Delete();
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            string frontURL = "https://dp.portal.example";
            // Looks beside the original DLL, not the shadow copy, through the path AddinModule
            // stored in OnBeforeInit.
            FileInfo DLLFileInfo = new FileInfo(AddinModule.strOriginalAssemblyPath);
            string settingsFile = DLLFileInfo.DirectoryName + "\\appsetting.json";

            if (File.Exists(settingsFile))
            {
                try
                {
                    string fileContent = File.ReadAllText(settingsFile);
                    // Only AppSettings.Front_url is taken; the anonymous template just gives the
                    // deserializer the expected shape. Any read or parse error is swallowed and
                    // the built-in address stays.
                    var anonType = new { AppSettings = new { Front_url = "" }, Connection = new { Back_url = "", Timeout = 0 } };
                    frontURL = JsonConvert.DeserializeAnonymousType(fileContent, anonType).AppSettings.Front_url;
                }
                catch (Exception)
                {

                }

            }

            // The plugin-mode query is appended before the address reaches InitBrowser.
            InitBrowser(frontURL + "/?app-mode=plugin");
            try
            {
                // InitBrowser returns at its first pending await, so this clearing is not held up
                // by browser start-up; any failure here is ignored.
                ClearFolder(FrmMainWPF.downLoadFolderPath);
            }
            catch { }


        }
        #endregion

        #region Сам WebBrowser
        /// <summary>
        /// async void, so callers cannot await it or observe its exceptions. The environment must
        /// be attached before CoreWebView2 is used, so the filter, both handlers and navigation all
        /// follow Initiated.
        /// </summary>
        public async void InitBrowser(string frontURL)
        {
            await Initiated();
            webView2WPF.CoreWebView2.AddWebResourceRequestedFilter($"{frontURL}/*", CoreWebView2WebResourceContext.Fetch);
            webView2WPF.CoreWebView2.WebResourceResponseReceived += CoreWebView2_WebResourceResponseReceivedAsync;

            webView2WPF.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;

            webView2WPF.CoreWebView2.Navigate(frontURL);
        }
        private async void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            var success = e.IsSuccess;
        }
        private async Task Initiated()
        {
            // Passing webViewFolder as the user data folder keeps the browser profile under the DP
            // documents folder.
            var env = await CoreWebView2Environment.CreateAsync(null, webViewFolder);
            await webView2WPF.EnsureCoreWebView2Async(env);
        }
        #endregion

        #region EventsHandler
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closes toasts, then unhooks both CoreWebView2 handlers before disposing the control.
            ToastManager.CloseAllToasts();
            if (webView2WPF?.CoreWebView2 != null)
            {
                webView2WPF.CoreWebView2.WebResourceResponseReceived -= CoreWebView2_WebResourceResponseReceivedAsync;
                webView2WPF.CoreWebView2.NavigationCompleted -= CoreWebView2_NavigationCompleted;
            }
            webView2WPF?.Dispose();
        }

        private void CoreWebView2_WebResourceResponseReceivedAsync(Object sender, CoreWebView2WebResourceResponseReceivedEventArgs args)
        {

            var response = args.Response;
            // Only responses with an X-Method-Type header are inspected; all others are left
            // alone.
            if (response != null && response.Headers.Contains("X-Method-Type"))
            {
                // The body is read asynchronously and parsed in the awaiter's continuation, so
                // this handler returns at once.
                var inputStream = args.Response.GetContentAsync().GetAwaiter();
                inputStream.OnCompleted(() =>
                {
                    try
                    {
                        string JSONinput = Regex.Replace(new System.IO.StreamReader(inputStream.GetResult(), Encoding.UTF8).ReadToEnd(),
                              @"\\u([0-9A-Fa-f]{4})",
                              m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
                        // The expected body puts the file URL at data.Download.result; code is
                        // read but not examined.
                        var anonymousType = new { data = new { Download = new { code = new object(), result = new object() } } };
                        var data = JsonConvert.DeserializeAnonymousType(JSONinput, anonymousType);
                        // A response without a Download object is ignored. If result is missing,
                        // ToString or the Uri constructor throws, and the outer empty catch drops
                        // the response.
                        if (data != null && data.data != null && data.data.Download != null)
                        {
                            Uri uri = new Uri(data.data.Download.result.ToString());
                            // The file name is the last segment of the URL path; for example, a
                            // result ending in /files/pack.zip is saved as Download\pack.zip.
                            string filename = Path.GetFileName(uri.LocalPath);
                            var fileInfo = new FileInfo(downLoadFolderPath + "\\" + filename);
                            // Emptied before each download so the items search below sees only
                            // this archive's contents.
                            this.ClearFolder(downLoadFolderPath);
                            try
                            {
                                using (var client = new WebClient())
                                {
                                    ToastManager.ShowToast(this, "Скачивание", "info");
                                    client.DownloadProgressChanged += (s1, args1) => { };
                                    // Runs once the download ends; a cancelled download returns
                                    // here without unpacking.
                                    client.DownloadFileCompleted += async (s2, args2) =>
                                    {
                                        if (args2.Cancelled)
                                        {
                                            return;
                                        }
                                        ToastManager.ShowToast(this, "Подготовка данных...", "info");
                                        try
                                        {
                                            // Unpacks the outer archive beside itself, reading
                                            // entry names as UTF-8.
                                            ZipFile.ExtractToDirectory(fileInfo.FullName, fileInfo.DirectoryName, System.Text.Encoding.UTF8);
                                            // The first folder named items at any depth becomes
                                            // the working root; if none exists, First throws and
                                            // the error toast shows the message.
                                            var dirPath = fileInfo.Directory.GetDirectories("items", SearchOption.AllDirectories).First().FullName;
                                            // Each .7z under items is opened with ZipFile,
                                            // unpacked into its own folder, then deleted.
                                            foreach (var file in Directory.GetFiles(dirPath, "*.7z", SearchOption.AllDirectories))
                                            {
                                                ZipFile.ExtractToDirectory(file, new FileInfo(file).DirectoryName);
                                                File.Delete(file);
                                            }
                                            ToastManager.ShowToast(this, "Перемещение", "info");
                                            if (Directory.Exists(dirPath + "\\document"))
                                            {
                                                // Overwrite is true, so the folder merges into the
                                                // EPLAN documents path and replaces same-named
                                                // files. The macro and picture folders go to the
                                                // macros and images paths the same way, each only if
                                                // present.
                                                Microsoft.VisualBasic.FileIO.FileSystem.MoveDirectory(dirPath + "\\document", new PathInfo().Documents, true);
                                            }

                                            if (Directory.Exists(dirPath + "\\macro"))
                                            {
                                                Microsoft.VisualBasic.FileIO.FileSystem.MoveDirectory(dirPath + "\\macro", new PathInfo().Macros, true);
                                            }
                                            if (Directory.Exists(dirPath + "\\picture"))
                                            {
                                                Microsoft.VisualBasic.FileIO.FileSystem.MoveDirectory(dirPath + "\\picture", new PathInfo().Images, true);
                                            }
                                            // The partxml folder is imported last, and the
                                            // returned StatusReport chooses the success or error
                                            // toast.
                                            var status = await MainUserControl.ImportXML(new DirectoryInfo(dirPath + "\\partxml"));
                                            if (status.Ok)
                                                ToastManager.ShowToast(this, "Загрузка завершена...", "success");
                                            else
                                                ToastManager.ShowToast(this, status.Message, "error");

                                        }
                                        catch (Exception e1)
                                        {
                                            ToastManager.ShowToast(this, $"Ошибка. {e1.Message}", "error");
                                            return;
                                        }
                                    };
                                    // The returned task is not awaited; completion is handled only
                                    // through DownloadFileCompleted.
                                    client.DownloadFileTaskAsync(uri, fileInfo.FullName);
                                }
                            }
                            catch (Exception ex)
                            {
                                ToastManager.ShowToast(this, $"Ошибка. {ex.Message}", "error");
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                });
            }
        }

        /// <summary>
        /// Returns a default StatusReport, with Ok false and Message null, without reading dirInfo.
        /// </summary>
        private async Task<StatusReport> ImportXML(DirectoryInfo dirInfo)
        {
            return new StatusReport();
        }
        #endregion
    }
}
