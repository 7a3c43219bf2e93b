/*
 * Turns command-line switches into startup state, shows the splash screen, adds a trace listener
 * and sets German culture in the constructor. Restart hands the current session to a new process
 * of the same executable through switches that this constructor reads back into
 * DataModel.Instance. The static IsRestarting flag links Restart to OnExit, so the handed-over
 * session is not logged out on shutdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;

using ElneRel.SmartDispo.DBLogic;
using ElneRel.SmartDispo.DBLogic.GlobalData;

namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {

        private WWS.Trace.TraceListener traceListener;
        public App() {
            var args = ParseArgs();
            if(!args.ContainsKey("/nosplash")) {
                var splashScreen = new SplashScreen("Icons/UpdateLogin/Splashscreen.png");
                splashScreen.Show(true);
            }
            // All of /session, /exp and /server are needed; /exp holds ticks as written by
            // Restart, and if it does not parse nothing is stored, not even /loader.
            if(args.ContainsKey("/session") && args.ContainsKey("/exp") && args.ContainsKey("/server")) {
                long tick = 0;
                if(long.TryParse(args["/exp"], out tick)) {
                    DataModel.Instance.StartedByLoader = true;
                    DataModel.Instance.StartupSessionID = args["/session"];
                    DataModel.Instance.StartupExpire = new DateTime(tick, DateTimeKind.Local);
                    DataModel.Instance.ServerSetting = args["/server"];
                    if(args.ContainsKey("/loader")) {
                        DataModel.Instance.LoaderPath = args["/loader"];
                    }
                }
            }
            this.traceListener = new WWS.Trace.TraceListener(null);
            Trace.Listeners.Add(this.traceListener);
            // German culture is set for this thread only, the one running the constructor.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("de");
        }

        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e) {
            // Restart keeps the session alive for the new process, so logout is skipped while
            // restarting. Without any sign-in (login cancelled) there is no client.
            if(Model.Instance.Client?.CurrentUser != null && !IsRestarting) {
                Model.Instance.Client.Logout();
            }
            base.OnExit(e);
        }

        public static bool ResourceExists(string resourcePath) {
            return ResourceExists(System.Reflection.Assembly.GetExecutingAssembly(), resourcePath);
        }

        /// <summary>
        /// The path is lowercased before comparison, so the caller's casing is ignored; Contains
        /// stops enumerating at the first match.
        /// </summary>
        public static bool ResourceExists(System.Reflection.Assembly assembly, string resourcePath) {
            return GetResourcePaths(assembly).Contains(resourcePath.ToLowerInvariant());
        }

        /// <summary>
        /// Lists the keys of the "&lt;assembly name&gt;.g" resource, where WPF compiles its
        /// resources, for the current culture with parent fallback. The finally block releases the
        /// ResourceManager when enumeration ends or is stopped early.
        /// </summary>
        public static IEnumerable<object> GetResourcePaths(System.Reflection.Assembly assembly) {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            string resourceName = assembly.GetName().Name + ".g";
            var resourceManager = new System.Resources.ResourceManager(resourceName, assembly);
            try {
                var resourceSet = resourceManager.GetResourceSet(culture, true, true);
                foreach(DictionaryEntry resource in resourceSet) {
                    yield return resource.Key;
                }
            } finally {
                resourceManager.ReleaseAllResources();
            }
        }

        /// <summary>
        /// Shows the message and stack trace of the exception and of its first inner exception
        /// only; e.Handled is not set here.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            string error = "ERROR: " + e.Exception.Message + "\r\n";
            error += "StackTrace: " + e.Exception.StackTrace + "\r\n";
            if(e.Exception.InnerException != null) {
                error += "Inner ERROR: " + e.Exception.InnerException.Message + "\r\n";
                error += "StackTrace: " + e.Exception.InnerException.StackTrace + "\r\n";
            }
            MessageBox.Show(error, "Unerwarteter Ausnahmefehler");
        }

        /// <summary>
        /// Also sees the executable path at index 0. An argument without '=' or with more than one
        /// keeps only its first part, with an empty value, e.g. "/exp=5" gives ("/exp","5") but
        /// "/a=b=c" gives ("/a",""); a repeated key keeps its last value.
        /// </summary>
        private static Dictionary<string, string> ParseArgs() {
            var ret = new Dictionary<string, string>();
            foreach(var arg in Environment.GetCommandLineArgs()) {
                var split = arg.Split('=');
                if(split.Length == 2) {
                    ret[split[0]] = split[1];
                } else {
                    ret[split[0]] = "";
                }
            }
            return ret;
        }

        /// <summary>
        /// Names are trimmed, values are kept as they are, and parts without exactly one '=' are
        /// dropped.
        /// </summary>
        private static Dictionary<string, string> ParseCookie(string cookie) {
            var ret = new Dictionary<string, string>();
            foreach(var arg in cookie.Split(';')) {
                var split = arg.Split('=');
                if(split.Length == 2) {
                    ret[split[0].Trim()] = split[1];
                }
            }
            return ret;
        }

        /// <summary>
        /// Set only by Restart, just before shutdown; OnExit reads it to skip logout.
        /// </summary>
        public static bool IsRestarting {
            get;
            private set;
        }



        /// <summary>
        /// Runs only when the cookie's expires value parses as a date; otherwise nothing happens.
        /// Quotes are removed from each value so it cannot close its quoted argument early, and
        /// IsRestarting is set before Shutdown so OnExit sees it.
        /// </summary>
        public static void Restart() {
            //Restart Programm von LoaderRevision
            var cookie = ParseCookie(DataModel.Instance.DataCache.InternalClient.SessionCookie);
            // A missing cookie entry becomes an empty string; an empty expires then fails TryParse
            // and stops the restart.
            string sessionId = cookie.ContainsKey("SmartDispoSession") ? cookie["SmartDispoSession"] : "";
            string sessionExp = cookie.ContainsKey("expires") ? cookie["expires"] : "";
            DateTime dateTime = DateTime.Now;
            if(DateTime.TryParse(sessionExp, out dateTime)) {
                Process.Start(Environment.GetCommandLineArgs()[0], "/nosplash /session=\"" + sessionId.Replace("\"", "") + "\" /exp=" + dateTime.Ticks.ToString() + " /server=\"" + (DataModel.Instance.ServerSetting ?? "").Replace("\"", "") + "\""
                    + (DataModel.Instance.LoaderPath != null ? " /loader=\"" + DataModel.Instance.LoaderPath.Replace("\"", "") + "\"" : ""));
                IsRestarting = true;
                Current.Shutdown();
            }
        }

    }
}
