/*
 * Hosts a WebView2 browser for a web portal inside a dialog and turns portal responses into local
 * imports. On load it reads the portal address from appsetting.json next to the add-in assembly,
 * clears the download folder and starts the browser with a user data folder under the host
 * Documents path. When a fetch response carries the X-Method-Type header, its JSON gives a file
 * URL. That file is downloaded into the download folder with a cancellable progress bar, then
 * unpacked. Its document, macro and picture folders are moved into the host's Documents, Macros
 * and Images paths, and every XML file under partxml is imported. Window_Closing and close both
 * detach the response handler and dispose the browser.
 */
using Eplan.EplSDK.WPF.Controls;
using Eplan.EplSDK.WPF.Controls.Persistency;
using Eplan.EplSDK.WPF.Interfaces;
using Eplan.EplSDK.WPF.Interfaces.DialogServices;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Eplan.EplApi.Base;
using Eplan.EplApi.DataModel;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace Eplan.EplAddin.TelsaNix
{
	/// <summary>
	/// Interaction logic for MainUserControl.xaml
	/// </summary>
	public partial class MainUserControl : UserControl, IDialog
    {
        private string[] msg;
        /// <summary>
        /// WebView2 user data folder, built from the host Documents path; the download folder lives
        /// inside it, so clearing downloads leaves browser data untouched.
        /// </summary>
        private static readonly string webViewFolder = new PathInfo().Documents + @"\DP\";
        private static readonly string downLoadFolderPath = webViewFolder + @"\Download";

        public string Caption { get; set; }
        public bool IsTabsheet { get; set; }
        public int UniqueBarID { get; set; }
        public IDialogComponent Component { get; set; }
        public object Context { get; set; }
        public IDialogStateManager DialogStateManager { get; set; }
        public IElementStateCollection ElementStateCollection { get; set; }


        /// <summary>
        /// UniqueBarID is the hash code of the type name "MainUserControl", so every instance gets
        /// the same ID.
        /// </summary>
        public MainUserControl()
        {
            ElementStateCollection = new ElementStateCollection();
            ElementStateCollection.Load("FrmMainWPF");
            InitializeComponent();
            Caption = "Портал Данных Вектор";
            IsTabsheet = false;
            string name = MethodInfo.GetCurrentMethod().DeclaringType.Name;
            UniqueBarID = name.GetHashCode();
        }
        // Событие загрузки страницы 
        private  void OnLoad(object sender, RoutedEventArgs e)
        {
            string portalURL = "https://dev.portal.example";
            FileInfo file = new FileInfo(AddinModule.strOriginalAssemblyPath);
            string path = $@"{file.DirectoryName}\appsetting.json";
            if (File.Exists(path))
            {
                try
                {
                    string config = File.ReadAllText(path);
                    var schema = new { AppSettings = new { Front_url = "", System_limits = new { User_conversion_max = 0 } } };
                    var data = JsonConvert.DeserializeAnonymousType(config, schema);
                    portalURL = data.AppSettings.Front_url;
                }
                catch (Exception) { }
            }

            // The query string asks the portal for its plugin mode, for example
            // "<Front_url>/?app-mode=plugin"; the same string is the base of the request filter in
            // InitBrowser.
            string frontURL = $"{portalURL}/?app-mode=plugin"; ;
            InitBrowser(frontURL);

            try
            {
                // Empties the downloads of a previous session; a failure here is ignored so the
                // browser still starts.
                ClearFolder(downLoadFolderPath);
            }
            catch { }
        }


        /// <summary>
        /// Detaches the response handler before disposing, so no late response can reach a disposed
        /// control; close repeats the same steps.
        /// </summary>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (webView2WPF?.CoreWebView2 != null)
            {
                webView2WPF.CoreWebView2.WebResourceResponseReceived -= CoreWebView2_WebResourceResponseReceivedAsync;
            }
            webView2WPF?.Dispose();
        }

        /// <summary>
        /// Result of ImportXML: Ok is false when at least one XML file failed, and Message then
        /// lists one line per failed file.
        /// </summary>
        public class StatusReport
        {
            public bool Ok { get; set; }
            public string Message { get; set; }
        }
        public class ResponseType
        {
            public LoginType Login { get; set; }
        }
        public class LoginType
        { 
            public string Token { get; set; }
        }
        /// <summary>
        /// Creates the folder if it is missing, then deletes its files and recursively empties and
        /// removes each subfolder; the folder given as the argument itself is kept.
        /// </summary>
        private void ClearFolder(string folderName)
        {
            DirectoryInfo dir = new DirectoryInfo(folderName);
            if (!dir.Exists) dir.Create();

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
        /// async void, so exceptions from starting WebView2 are not returned to OnLoad;
        /// CoreWebView2 is used only after Initiated completes because it is null before
        /// EnsureCoreWebView2Async finishes.
        /// </summary>
        public async void InitBrowser(string frontURL) 
        {
            await Initiated();
            //Фильтр запроса для перехвата ответов при экспорте данных
            webView2WPF.CoreWebView2.AddWebResourceRequestedFilter(frontURL + "/*", CoreWebView2WebResourceContext.Fetch);
            webView2WPF.CoreWebView2.WebResourceResponseReceived += CoreWebView2_WebResourceResponseReceivedAsync;
            //Переход на портал 
            webView2WPF.CoreWebView2.Navigate(frontURL);
        }
        private async Task Initiated()
        {
            var env = await CoreWebView2Environment.CreateAsync(null, webViewFolder);
            await webView2WPF.EnsureCoreWebView2Async(env);
        }
        /// <summary>
        /// Ignores responses without the X-Method-Type header; any failure while parsing the body
        /// is swallowed by the outer catch.
        /// </summary>
        private async void CoreWebView2_WebResourceResponseReceivedAsync(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            CoreWebView2WebResourceResponseView? response = e.Response;
            if (response != null && response.Headers.Contains("X-Method-Type"))
            {
                var stream = await e.Response.GetContentAsync();
                try
                {
                    string text = Regex.Replace(new StreamReader(stream, Encoding.UTF8).ReadToEnd(), @"\\u([0-9A-Fa-f]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString() ?? "");
                    // Only the data.Download.result path is read; result is an object so its
                    // ToString gives the URL text of whatever token the portal sent.
                    var schema = new { data = new { Download = new { result = new Object() } } };
                    var res = JsonConvert.DeserializeAnonymousType(text, schema);
                    
                    if (res != null && res.data != null && res.data.Download != null)
                    {
                        Uri urlPath = new Uri(res.data.Download.result.ToString());
                        // The file name is the last segment of the URL path without the query, so
                        // ".../files/export.zip?x=1" gives "export.zip".
                        string fileName = Path.GetFileName(urlPath.LocalPath);
                        var fileInfo = new FileInfo(downLoadFolderPath + @"\" + fileName);
                        // The download folder is emptied before each download, so extraction and
                        // the "items" search only see this archive.
                        ClearFolder(downLoadFolderPath);
                        try
                        {
                            using WebClient wc = new();
                            Progress oProgress1 = new Progress("SimpleProgress");
                            oProgress1.SetTitle("Скачивание");
                            oProgress1.SetAllowCancel(true);
                            oProgress1.ShowImmediately();
                            // Each progress event shows the percentage in the title; if the user
                            // cancelled, the part is closed and the WebClient is told to cancel,
                            // which sets Cancelled in the completion event.
                            wc.DownloadProgressChanged += (s1, args1) => {
                                try
                                {
                                    if (!oProgress1.Canceled())
                                    {
                                        oProgress1.SetTitle($"{args1.ProgressPercentage}%");
                                        oProgress1.BeginPart(0.1, "");
                                        oProgress1.EndPart();
                                    }
                                    else
                                    {
                                        oProgress1.EndPart(true);
                                        wc.CancelAsync();
                                    }

                                }
                                catch (Exception ex)
                                {
                                    oProgress1.EndPart(true);
                                    wc.CancelAsync();
                                    new Decider().Decide(EnumDecisionType.eOkDecision, "Ошибка. " + ex.Message, "Внимание", EnumDecisionReturn.eOK, EnumDecisionReturn.eOK);
                                }
                            };
                            //Выполнение после загрузки
                            wc.DownloadFileCompleted += async (s2, args2) =>
                            {
                                //Если закачка не отменена.
                                if (!args2.Cancelled)
                                {
                                    oProgress1.EndPart(true);
                                    //Progress отображает процесс выполнения
                                    Progress oProgress2 = new Progress("SimpleProgress");
                                    oProgress2.SetTitle("Подготовка данных...");
                                    oProgress2.SetAllowCancel(true);
                                    oProgress2.ShowImmediately();
                                    try
                                    {
                                    
                                        oProgress2.BeginPart(25, "Разпаковка архивов");
                                        System.IO.Compression.ZipFile.ExtractToDirectory(fileInfo.FullName, fileInfo.DirectoryName ?? "", Encoding.UTF8);
                                        // Takes the first folder named "items" at any depth below
                                        // the download folder; if none exists First throws and the
                                        // catch below shows the error.
                                        var itemsPath = fileInfo.Directory.GetDirectories("items", System.IO.SearchOption.AllDirectories).First().FullName;
                                        // Inner .7z files are opened with ZipFile, so they must be
                                        // in zip format; each archive is deleted once it has been
                                        // extracted next to itself.
                                        foreach (var files in Directory.GetFiles(itemsPath, "*.7z", System.IO.SearchOption.AllDirectories))
                                        {
                                            System.IO.Compression.ZipFile.ExtractToDirectory(files, new FileInfo(files).DirectoryName);
                                            System.IO.File.Delete(files);
                                        }
                                        oProgress2.EndPart();
                                        oProgress2.BeginPart(50, "Перемещение");
                                        // Each of the three folders is optional; MoveDirectory
                                        // with overwrite true merges into the target path and
                                        // replaces files that have the same name.
                                        if (Directory.Exists(itemsPath + @"\document")) FileSystem.MoveDirectory(itemsPath + @"\document", new PathInfo().Documents, true);
                                        if (Directory.Exists(itemsPath + @"\macro")) FileSystem.MoveDirectory(itemsPath + @"\macro", new PathInfo().Macros, true);
                                        if (Directory.Exists(itemsPath + @"\picture")) FileSystem.MoveDirectory(itemsPath + @"\picture", new PathInfo().Images, true);

                                        // A cancel only skips the XML import; files already moved
                                        // stay in place.
                                        if (oProgress2.Canceled())
                                        {
                                            oProgress2.EndPart(true);
                                        }
                                        else
                                        {
                                            oProgress2.EndPart(true);

                                            // A missing partxml folder makes GetFiles throw, and
                                            // the catch below shows the message.
                                            StatusReport statusReport = await ImportXML(new DirectoryInfo(itemsPath + @"\partxml"));
                                            if (statusReport.Ok)
                                            {
                                                new Decider().Decide(EnumDecisionType.eOkDecision, "Загрузка завершена...", "Внимание", EnumDecisionReturn.eOK, EnumDecisionReturn.eOK);
                                            } else {
                                                new Decider().Decide(EnumDecisionType.eOkDecision, statusReport.Message ?? "", "Внимание", EnumDecisionReturn.eOK, EnumDecisionReturn.eOK);

                                            }
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        oProgress2.EndPart(true);
                                        new Decider().Decide(EnumDecisionType.eOkDecision, "Ошибка. " + ex.Message, "Внимание", EnumDecisionReturn.eOK, EnumDecisionReturn.eOK);
                                    }
                                }
                            };
                            wc.DownloadFileTaskAsync(urlPath, fileInfo.FullName);
                        }
                        catch (Exception ex)
                        {
                            new Decider().Decide(EnumDecisionType.eOkDecision, "Ошибка. " + ex.Message, "Внимание", EnumDecisionReturn.eOK, EnumDecisionReturn.eOK);
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }
        /// <summary>
        /// Only top-level *.xml files are processed, each with a new interpreter run on a worker
        /// thread so the UI thread is not blocked; an empty folder gives Ok true with an empty
        /// message.
        /// </summary>
        internal static async Task<StatusReport> ImportXML(DirectoryInfo dirInfo)
        {
            StatusReport statusReport = new StatusReport { Ok = true, Message = "" };
            string outMessage = "";


            foreach (var file in dirInfo.GetFiles("*.xml"))
            {
               var Im = new RuleInterpreterDefault();
                //Метод обработки XML
                bool bresult = await Task.Run(() => Im.Run(file));
                if (!bresult) outMessage += $"Изделие {file.Name} не импортировано\n";

            }

            // Ok is derived from the collected text, so a single failed file makes the whole
            // report fail while the other files still get imported.
            statusReport.Ok = string.IsNullOrEmpty(outMessage);
            statusReport.Message = outMessage;
            return statusReport;
        }
        public void init()
        {

        }

        /// <summary>
        /// Always reports the dialog as valid; init, reload and save do nothing.
        /// </summary>
        public bool isValid()
        {
            return true;
        }

        public void reload()
        {

        }

        public void save()
        {

        }

        /// <summary>
        /// Same cleanup as Window_Closing: unsubscribe first, then dispose the browser.
        /// </summary>
        public void close()
        {
            if (webView2WPF?.CoreWebView2 != null)
            {
                webView2WPF.CoreWebView2.WebResourceResponseReceived -= CoreWebView2_WebResourceResponseReceivedAsync;
            }
            webView2WPF?.Dispose();
        }
    }
}
