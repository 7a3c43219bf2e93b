/*
 * Dialog for choosing and checking the server address held in Model.Instance.ServerSetting. Save
 * runs CheckURL without the success message and closes with DialogResult true only when the
 * address passes a length check, a pattern check and a live version request. Test runs the same
 * checks and also reports success. A combo box copies the chosen known server into the setting and
 * is shown only when more than one server is known. Another button renames the temp-folder cache
 * database derived from the address. The host-lookup, ping and internet helpers report failures
 * through resource-string message boxes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using ElneRel.SmartDispo.Client;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for ServerNameInputWindow.xaml
    /// </summary>
    public partial class ServerNameInputWindow : Window
    {
        /// <summary>
        /// DataContext is set before InitializeComponent, so bindings created while the XAML loads
        /// already resolve against the shared Model.
        /// </summary>
        public ServerNameInputWindow()
        {
            DataContext = Model.Instance;
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }


        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckURL(false))
                return;
            // On failure CheckURL has already shown its warning and the window stays open.
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void TestButton_Click(object sender, RoutedEventArgs e)
        {
            CheckURL();
        }

        /// <summary>
        /// Checks run in order: null or shorter than two characters, then the pattern, then a live
        /// request. Each failure shows its own warning and returns false, and sayok only controls
        /// the final success message.
        /// </summary>
        public bool CheckURL(bool sayok = true)
        {
            var serverurl = Model.Instance.ServerSetting;


            if (serverurl == null)
            {
                MessageBox.Show((string)FindResource("KeineURL"), (string)FindResource("Fehler"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            if (serverurl.Length < 2)
            {
                MessageBox.Show((string)FindResource("KeineURL"), (string)FindResource("Fehler"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (!Regex.IsMatch(Model.Instance.ServerSetting, @"^(http(s?)\:\/\/)?[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*(:(0-9)*)*(\/?)([a-zA-Z0-9\-\.\?\,\'\/\\\+&amp;%\$#_]*)?$", RegexOptions.IgnorePatternWhitespace))
            {
                MessageBox.Show((string)FindResource("FalscheURL"), (string)FindResource("Fehler"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }


            // A client is built for the address and asked for its version; a null version is
            // treated as no server at that address.
            var sc = new ElneRel.SmartDispo.Client.ServiceClient(serverurl, true);
            var vert = sc.GetVersion();

            sc.Dispose();
            if (vert == null)
            {
                MessageBox.Show((string)FindResource("KeinServer"), (string)FindResource("Fehler"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (sayok)
                MessageBox.Show((string)FindResource("AllesOK"), (string)FindResource("InOrdnung"), MessageBoxButton.OK, MessageBoxImage.Information);

            return true;
        }

        /// <summary>
        /// Empty results and exceptions both show the same warning and return false.
        /// </summary>
        public bool DoGetHostAddresses(string hostname)
        {
            try
            {
                IPAddress[] ips = Dns.GetHostAddresses(hostname);

                if (ips.Count() == 0)
                {
                    MessageBox.Show((string)FindResource("FalscheURL"), (string)FindResource("Fehler"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                return true;
            }
            catch
            {
                MessageBox.Show((string)FindResource("FalscheURL"), (string)FindResource("Fehler"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
        }

        private bool PingAddress(string address)
        {
            Ping pingSender = new Ping();
            PingOptions options = new PingOptions();

            // Use the default Ttl value which is 128,
            // but change the fragmentation behavior.
            options.DontFragment = true;

            // Create a buffer of 32 bytes of data to be transmitted.
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            // Waits up to three seconds for the echo reply; any other status than Success shows
            // the no-ping warning.
            int timeout = 3000;
            PingReply reply = pingSender.Send(address, timeout, buffer, options);
            if (reply.Status == IPStatus.Success)
                return true;

            MessageBox.Show((string)FindResource("KeinPing"), (string)FindResource("Fehler"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;

        }

        private bool CheckInternet()
        {
            if (!ConnectedToInternet())
            {
                MessageBox.Show((string)FindResource("KeinInternet"), (string)FindResource("Fehler"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        internal static bool ConnectedToInternet()
        {

            for (int ttl = 1; ttl <= 30; ttl++)
            {
                Ping p = new Ping();
                var p0 = new PingOptions(ttl, true);

                byte[] buf = new byte[32];

                PingReply pr = null;




                try
                {
                    pr = p.Send("8.8.8.8", 10000, buf, p0);
                }
                catch (PingException e)
                {
                    return false;
                }

                if (pr.Status != IPStatus.TtlExpired && pr.Status != IPStatus.Success)
                    return false;

                // A reply without an address also fails this check, and the loop tries the next
                // hop.
                if (IsRoutableAddress(pr.Address))
                    return true;
            }

            return false;
        }

        private static bool IsRoutableAddress(IPAddress addr)
        {
            // If we got here, it means that we were talking to
            // some device at the other end that just returned the PingReply
            // in the normal protocol, but that's all we really care about.

            if (addr == null)
                return false;

            // Is this a weird address that is not globally routable?
            // http://en.wikipedia.org/wiki/Special:IPRanges

            if (addr.AddressFamily == AddressFamily.InterNetworkV6)
            {
                if (addr.IsIPv6LinkLocal)
                    return false;

                if (addr.IsIPv6SiteLocal)
                    return false;
            }
            else
            {
                // We would do the IEnumerable Any() and Contains() method but
                // since efficiency counts in network code, we'll do it manually.

                var bytes = addr.GetAddressBytes();
                if (bytes[0] == 10)             // Block of 16,777,216 addresses
                    return false;
                if (bytes[0] == 172 && bytes[1] >= 16 && bytes[1] <= 31)    // Block of 1,048,576 addresses
                    return false;
                if (bytes[0] == 192 && bytes[1] == 168)                     // Block of 65,536 addresses
                    return false;
            }

            return true;
        }

        private void cbKnownServers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbKnownServers.SelectedItem != null && cbKnownServers.SelectedItem is KnownServer)
            {
                var server = (KnownServer)cbKnownServers.SelectedItem;
                Model.Instance.ServerSetting = server.Server;
            }
        }

        /// <summary>
        /// Colons are stripped so a host:port address forms a valid file name; server:8080 gives
        /// SmartDispo_server8080.db in the temp folder.
        /// </summary>
        private string GetCacheDBFileName(string serveradress)
        {
            return Path.GetTempPath() + "SmartDispo_" + serveradress.Replace(":", "") + ".db";
        }

        /// <summary>
        /// The current address names the cache file. ServerSetting is switched to another fixed
        /// value while the file is renamed, then restored. The file gets the first unused .oldN
        /// suffix: with .old1 and .old2 present it becomes .old3. A failed move is ignored and
        /// leaves the file in place.
        /// </summary>
        private void DeleteCacheDBButton_Click(object sender, RoutedEventArgs e)
        {

            var oldsetting = Model.Instance.ServerSetting;
            var filename = GetCacheDBFileName(oldsetting);
            Model.Instance.ServerSetting = "tmpdb.de";

            if (File.Exists(filename))
            {
                var count = 1;
                while (File.Exists(filename + ".old" + count.ToString()))
                {
                    count++;
                }

                try
                {
                    File.Move(filename, filename + ".old" + count.ToString());
                }
                catch
                {
                }
            }

            Model.Instance.ServerSetting = oldsetting;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Zero or one known server collapses both known-server controls.
            var count = Model.Instance.Settings.KnownServers.Count;
            var v = count > 1 ? Visibility.Visible : Visibility.Collapsed;
            KnownServerTextblock.Visibility = v;
            cbKnownServers.Visibility = v;
        }
    }
}
