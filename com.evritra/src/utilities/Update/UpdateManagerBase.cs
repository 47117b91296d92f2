/*
 * Shared base for update managers. It holds the state and progress counters that subclasses fill
 * and callers read, and it keeps the WebClient that subclasses create. Its virtual check, download
 * and run steps do nothing until a subclass overrides them. The constructor subscribes to network
 * availability changes, so losing the network during a busy download calls the subclass's
 * DownloadUpdatesCancelAsync.
 */
using System;
using System.Net;
using com.evritra.utilities.Resources.Strings;
using System.Configuration;
using System.Net.NetworkInformation;
using System.Threading;

namespace com.evritra.utilities.Update
{
    public abstract class UpdateManagerBase
    {
        /// <summary>
        /// Ten-second wait that DelayDownloadCancellation uses between network checks.
        /// </summary>
        private const int TIMEDELAYUSERNOTIFICATION = 10000;

        public virtual event OnCheckCompleted CheckCompleted;
        public virtual event OnDownloadCompleted DownloadCompleted;
        public virtual event OnDownloadProgressChanged DownloadProgressChanged;

        /// <summary>
        /// Created by subclasses for each download; WebClientCleanup disposes it but leaves the
        /// reference set.
        /// </summary>
        protected WebClient webClientToDownload;

        protected double _bytesDownloaded;
        protected double _totalBytes;
        protected int _percentageDownloaded;
        protected object _source;
        protected string updateBaseURL = "";
        protected UpdateState _state;
        protected bool _isNetWorkAvailable = true;
        /// <summary>
        /// From here on, the static NetworkChange event holds a reference to each instance.
        /// </summary>
        public UpdateManagerBase()
        {
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(AvailabilityChanged);
        }

        public UpdateState State
        {
            get { return _state; }
        }

        public double BytesDownloaded
        {
            get { return _bytesDownloaded; }
        }

        public double TotalBytes
        {
            get { return _totalBytes; }
        }

        public int PercentageDownloaded
        {
            get { return _percentageDownloaded; }
        }

        protected bool IsNetWorkAvailable
        {
            get { return _isNetWorkAvailable; }
            set { _isNetWorkAvailable = value; }
        }

        public virtual void WebClientCleanup()
        {
            if (webClientToDownload != null)
            {
                webClientToDownload.Dispose();
            }
        }

        /// <summary>
        /// Builds three labelled lines from the last progress values, for example 2048, 4096 and 50
        /// under the resource labels; each line ends with a newline.
        /// </summary>
        public string GetProgressMessage()
        {
            return Resource.AutoUpdate_BytesReceivedMessage + " : " + _bytesDownloaded.ToString() + "\n" +
                   Resource.AutoUpdate_TotalBytesMessage + " : " + _totalBytes.ToString() + "\n" +
                   Resource.AutoUpdate_PercentDownloadMessage + " : " + _percentageDownloaded.ToString() + "\n";
        }

        /// <summary>
        /// Sets updateBaseURL only when appSettings has keys; otherwise it keeps its empty initial
        /// value.
        /// </summary>
        public virtual void LoadSettings()
        {
            if (ConfigurationSettings.AppSettings != null && ConfigurationSettings.AppSettings.HasKeys())
            {
                string strManifestUpdateURL = ConfigurationSettings.AppSettings.Get("AutoUpdateBaseURL");
                if (string.IsNullOrEmpty(strManifestUpdateURL))
                {
                    strManifestUpdateURL = "https://downloads.example/apps/WRITEit/Install/";
                }
                updateBaseURL = strManifestUpdateURL;
            }
        }

        public virtual ReturnType CheckUpdate(object source)
        {
            return ReturnType.Unknown;
        }

        public virtual ReturnType DownLoadUpdate(object source)
        {
            return ReturnType.Unknown;
        }

        public virtual CombinedReturnType RunUpdate(Object source)
        {
            return new CombinedReturnType();
        }


        public virtual void CheckUpdateAsync()
        {
        }

        public virtual ReturnType DownloadUpdateAsync(object source, string language = "")
        {
           return ReturnType.Unknown;
        }
        public virtual void RunUpdateAsync(object source)
        {

        }

        public virtual void DownloadUpdatesCancelAsync(object source)
        {

        }

        public object GetSource()
        {
            return _source;
        }

        /// <summary>
        /// Runs on a system thread when connectivity changes. A loss cancels only a busy download,
        /// and a return of the network only sets the flag back.
        /// </summary>
        private void AvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (e.IsAvailable == false)
            {
                _isNetWorkAvailable = false;
                if (webClientToDownload != null && webClientToDownload.IsBusy == true)
                {
                    DownloadUpdatesCancelAsync(_source);
                }
                else
                {
                    return;
                }
            }
            else
            {
                _isNetWorkAvailable = true;
            }
        }

        /// <summary>
        /// While the network is down, it checks up to four times with a ten-second sleep between
        /// checks, about thirty seconds in all, then returns.
        /// </summary>
        private void DelayDownloadCancellation()
        {
            int loopCount = 3;
            while (!IsNetWorkAvailable)
            {
                if (loopCount-- == 0)
                {
                    return;
                }
                Thread.Sleep(TIMEDELAYUSERNOTIFICATION);
            }
        }
    }
}
