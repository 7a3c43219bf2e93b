using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ElneRel.SmartDispo.DBLogic;
using Application = System.Windows.Application;

namespace WPF_Smart
{
	public partial class UpdateWindow
	{
		private string fname;
		private string DownloadedFile;
		private bool _abortDownload;
		private long TotalBytes;

		public UpdateWindow()
			{
			InitializeComponent();
			}

		/// <summary>
		/// Hides the content grid and makes the progress bar determinate. The temp file name is the
		/// text after the last slash of the installer URL, so ".../setup.exe" gives "setup.exe".
		/// The response is then handled off the UI thread in getDownloadResponseCallback.
		/// </summary>
		private void BtInstall_Click(object sender, RoutedEventArgs e)
			{
			gridContent.Visibility = Visibility.Collapsed;
			pbDownload.IsIndeterminate = false;
			var ac = DataModel.Instance.Client.ClientInstaller;
			fname = ac.Substring(ac.LastIndexOf("/") + 1);
			try
				{
				var req = (HttpWebRequest)WebRequest.Create(ac);
				req.Method = "GET";
				req.BeginGetResponse(getDownloadResponseCallback, req);
				}
			catch (Exception)
				{

				}
			}

		/// <summary>
		/// Sets the flag that the download loop checks after each chunk, so reading stops and
		/// Completed returns without starting the installer.
		/// </summary>
		private void BtCancel_Click(object sender, RoutedEventArgs e)
			{
			_abortDownload = true;
			DialogResult = false;
			}

		/// <summary>
		/// Runs on the UI thread and turns bytes read into a percentage: 4048 of 8096 total bytes
		/// gives 50.
		/// </summary>
		void Progress(long totalRead)
			{
			double progress = (double)totalRead / TotalBytes * 100;
			pbDownload.Value = progress;
			}

		/// <summary>
		/// Opens the downloaded file through the shell with "/startApp", then exits the application
		/// unless shutdown has already begun.
		/// </summary>
		private void Completed()
			{
			if (_abortDownload)
				return;
			try
				{
				var process = new System.Diagnostics.Process();
				process.StartInfo.FileName = DownloadedFile;
				process.StartInfo.UseShellExecute = true;
				process.StartInfo.Verb = "open";
				process.StartInfo.Arguments = "/startApp";
				process.Start();
				if (!Dispatcher.HasShutdownStarted)
					Application.Current.Shutdown(0);
				}
			catch (Exception)
				{

				}
			}

		/// <summary>
		/// Posted to the UI thread by the callback; it tells the user and closes the dialog with a
		/// false result.
		/// </summary>
		private void Failed(Exception ex)
			{
			MessageBox.Show("Der Download ist fehlgeschlagen!");
			DialogResult = false;
			}

		/// <summary>
		/// Runs on a background thread, so every UI update is posted through the Dispatcher.
		/// </summary>
		private void getDownloadResponseCallback(IAsyncResult asynchronousResult)
			{
			try
				{
				var request = (HttpWebRequest)asynchronousResult.AsyncState;
				var response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
				var responseStream = response.GetResponseStream();
				TotalBytes = response.ContentLength;
				DownloadedFile = Path.Combine(Path.GetTempPath(), fname);
				// Removes any earlier download first, because FileMode.CreateNew throws if the
				// file already exists.
				File.Delete(DownloadedFile);
				var stream = new FileStream(DownloadedFile, FileMode.CreateNew, FileAccess.ReadWrite);
				long totalRead = 0;
				int read;
				do
					{
					byte[] buffer = new byte[8096];
					read = responseStream.Read(buffer, 0, 8096);
					stream.Write(buffer, 0, read);
					totalRead += read;
					Dispatcher.BeginInvoke((Action)delegate { Progress(totalRead); });
					}
				while (read > 0 && !_abortDownload);
				stream.Close();
				Dispatcher.BeginInvoke((Action)delegate { Completed(); });
				}
			catch (Exception e) { this.Dispatcher.BeginInvoke((Action)(() => { Failed(e); })); }
			}



		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
			{
			try
				{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(DataModel.Instance.Client.ClientInstaller));
				}
			catch (Exception)
				{

				}
			}

		private void BtCopyText_Click(object sender, RoutedEventArgs e)
			{
			var UpdateText = TryFindResource("UpdateInfoText") as string;
			// The resource marks line breaks with _CRLF_, and string.Format fills {0} with the
			// available version and {1} with the installer link.
			if (UpdateText != null)
				Clipboard.SetText(string.Format(UpdateText.Replace("_CRLF_", "\r\n"), DataModel.Instance.Client.AvailableClientVersion, DataModel.Instance.Client.ClientInstaller));
			}

		private void MiCopyLink_Click(object sender, RoutedEventArgs e)
			{
			Clipboard.SetText(DataModel.Instance.Client.ClientInstaller);
			}

		private void MiOpenLink_Click(object sender, RoutedEventArgs e)
			{
			try
				{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(DataModel.Instance.Client.ClientInstaller));
				}
			catch (Exception)
				{

				}
			}
		}
}
