/*
 * Runs a scan session as a state machine that derived scanner drivers fill in. SetScanRequest
 * requires Idle. It picks an output path, creates a fresh stream and hands the request to the
 * subclass's StartScan. The subclass then reports back through three calls. DoProcessInit records
 * the image format and moves ScanRequested to ScanRunning, DoProcessData pushes byte blocks into
 * the stream under a shared lock, and DoScanFinished sets ScanFinished or ScanError. Callers poll
 * RetrieveState, read the preview info and stream once running, collect the result after the end,
 * and call CloseScan to get back to Idle for the next request.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.ScanService;

namespace De.Lantavo.Scanner
{
    public abstract class LantavoScanCoreBase : ILantavoScanService, IDisposable
    {
        /// <summary>
        /// Lock shared by DoProcessData and DoProcessInit so stream writes and the preview-info
        /// update never run at the same time.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Single instance reused for every scan and filled by DoProcessInit; callers only ever
        /// receive deep clones of it.
        /// </summary>
        private readonly LantavoPreviewInfoResponse _imageInfoResponse = new LantavoPreviewInfoResponse();

        /// <summary>
        /// Only ever incremented, including for each rejected candidate name, so file numbers keep
        /// climbing across scans of one instance.
        /// </summary>
        private int _scanCounter;
        /// <summary>
        /// A new stream is created for every scan request; CloseScan drops the reference and
        /// Dispose disposes it.
        /// </summary>
        private Stream _currentStream;

        protected LantavoScanCoreBase()
        {
            ScanResult = new LantavoScanResult();
            // Starting at BlackWhite means the first Color request triggers a reset in
            // SetScanRequest.
            LastScanColorMode = LantavoColorMode.BlackWhite;
            State = LantavoScanState.Idle;
            ScannerState = new LantavoScannerStatus();
        }

        protected LantavoScanState State { get; set; }

        protected bool IsFollowUpScan { get; set; }

        protected LantavoColorMode LastScanColorMode { get; set; }

        protected LantavoScannerInfo CurrentInstalledScanner { get; set; }

        protected LantavoScanResult ScanResult { get; set; }

        protected LantavoScannerStatus ScannerState { get; set; }

        protected string CurrentFullPath { get; set; }

        protected Exception StateException { get; set; }

        #region ILantavoScanService Members

        public virtual LantavoScannerStatus RetrieveScannerStatus()
        {
            return ScannerState;
        }

        /// <summary>
        /// Always returns to Idle, but reports true only for a successful scan; a scan still
        /// running or ended in ScanError yields false.
        /// </summary>
        public bool CloseScan()
        {
            ScanResult.ScanSuccessful = false;
            _currentStream = null;
            StateException = null;

            var returnValue = State == LantavoScanState.ScanFinished;
            State = LantavoScanState.Idle;
            return returnValue;
        }

        public abstract bool LightNormalization();


        /// <summary>
        /// The device is only reset from Idle, yet the colour-mode memory and follow-up flag are
        /// cleared in every case; DoResetScanner's result is not used.
        /// </summary>
        public bool ResetScanner()
        {
            bool returnValue;
            if (State == LantavoScanState.Idle)
            {
                DoResetScanner();

                returnValue = true;
            }
            else
            {
                returnValue = false;
            }

            LastScanColorMode = LantavoColorMode.BlackWhite;
            IsFollowUpScan = false;
            return returnValue;
        }

        public LantavoPreviewInfoResponse RetrievePreviewInfo()
        {
            // The info is only meaningful after DoProcessInit has filled it, which is also what
            // moves the state to ScanRunning.
            if (State != LantavoScanState.ScanRunning && State != LantavoScanState.ScanFinished)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoScanResources.MethodCalledInWrongState,
                    string.Format(CultureInfo.InvariantCulture, "{0} or {1}", LantavoScanState.ScanRunning, LantavoScanState.ScanFinished), State));
            }

            return (LantavoNewTools.DeepClone(_imageInfoResponse));
        }

        /// <summary>
        /// Returns the live stream the driver is writing to, not a copy; before ScanRunning and
        /// after CloseScan the caller gets null.
        /// </summary>
        public Stream RetrievePreviewStream()
        {
            switch (State)
            {
                case LantavoScanState.ScanRunning:
                case LantavoScanState.ScanFinished:

                    return (_currentStream);

                default:

                    return (null);
            }
        }

        public LantavoScannerInformation RetrieveScannerInformation()
        {
            // we may have obviously no scanner installed!
            if (CurrentInstalledScanner == null)
            {
                // An empty information object rather than null, so callers need no null check.
                return (new LantavoScannerInformation());
            }

            // create LantavoScannerInformation to return
            return (new LantavoScannerInformation {
                DisplayName = CurrentInstalledScanner.ScannerDescription.DisplayName, 
                ColorDepths = CurrentInstalledScanner.ColorDepth, 
                IsAdvancedPaperSizeDetectionSystem = (CurrentInstalledScanner.WidthList == null), 
                MaximumLength = CurrentInstalledScanner.MaximumSize.Y, 
                MaximumWidth = CurrentInstalledScanner.MaximumSize.X, 
                FirmwareVersion = ScannerState.FirmwareVersion, 
                SerialNumber = ScannerState.SerialNumber
            });
        }

        public LantavoScanResult RetrieveScanResult()
        {
            if (State != LantavoScanState.ScanFinished && State != LantavoScanState.ScanError)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoScanResources.MethodCalledInWrongState,
                    string.Format(CultureInfo.InvariantCulture, "{0} or {1}", LantavoScanState.ScanFinished, LantavoScanState.ScanError), State));
            }

            LantavoNewTools.ConsoleWriteLine("| RetrieveScanResult()");


            // The size is read from disk at call time; a missing file or an I/O error leaves it at
            // 0 and only traces a warning.
            if (State == LantavoScanState.ScanFinished)
            {
                ScanResult.FullFileName = CurrentFullPath;
                ScanResult.FileSize = 0;
                if (!String.IsNullOrEmpty(CurrentFullPath))
                {
                    FileInfo info = new FileInfo(CurrentFullPath);
                    try
                    {
                        ScanResult.FileSize = info.Length;
                    }
                    catch (FileNotFoundException)
                    {
                        ScanResult.FileSize = 0;
                        LantavoTracer.TraceWarning("\"{0}\" does not exist or the Length property is called for a directory.", CurrentFullPath);
                    }
                    catch (IOException)
                    {
                        ScanResult.FileSize = 0;
                        LantavoTracer.TraceWarning("Refresh cannot update the state of the file or directory (\"{0}\").", CurrentFullPath);
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("CurrentFullPath is null or empty.");
                    
                }
            }
            else if (State == LantavoScanState.ScanError)
            {
                // fake an empty ScanResult with some tricks:
                ScanResult.FullFileName = String.Empty;

                // File.Exists is false for a null or empty path, so a failed preview scan reports
                // an empty file name.
                if (File.Exists(CurrentFullPath))
                {
                    ScanResult.FullFileName = CurrentFullPath;
                }
                ScanResult.FileSize = 0;
            }

            // A clone is returned so later scans, which reuse ScanResult, do not change what the
            // caller holds.
            return (LantavoNewTools.DeepClone(ScanResult));
        }

        public LantavoScanState RetrieveState()
        {
            return State;
        }

        public Exception RetrieveStateException()
        {
            return StateException;
        }

        public bool SetActiveScanner(LantavoScannerInfo scanner)
        {
            var returnValue = false;

            // check changed
            var currentIndex = CurrentInstalledScanner?.ScannerIndex ?? -1;
            // Scanners are compared by ScannerIndex, with null counting as -1. Reselecting the
            // same index does nothing and returns false.
            var newIndex = scanner?.ScannerIndex ?? -1;
            if (currentIndex != newIndex)
            {
                // close the current scanner, if we have one!
                if (CurrentInstalledScanner != null)
                {
                    // The old scanner is stopped before the new one is stored, so DoStopScanner
                    // still sees the previous scanner.
                    DoStopScanner();
                }

                CurrentInstalledScanner = scanner;
                // Passing null after a scanner was active stops it and calls DoInitScanner with no
                // current scanner.
                returnValue = DoInitScanner();
            }

            return returnValue;
        }

        public bool SetScannerSetting(LantavoScannerSetting scannerSetting)
        {
            if (scannerSetting == null)
            {
                throw new ArgumentNullException("scannerSetting");
            } 

            // The setting is only checked for null and never applied; the result is always false.
            return (false);
        }

        public abstract bool SetWidthDetection(LantavoCutMode cutMode);

        public bool SetScanRequest(LantavoScanRequest scanRequest)
        {
            if (scanRequest == null)
            {
                throw new ArgumentNullException("scanRequest");
            }

            if (State != LantavoScanState.Idle)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoScanResources.MethodCalledInWrongState, LantavoScanState.Idle, State));
            }

            // A reset happens whenever the mode switches into or out of Color, or stays in Color.
            // For example, Color then BlackWhite resets, while BlackWhite twice does not.
            if (scanRequest.ColorMode == LantavoColorMode.Color || LastScanColorMode == LantavoColorMode.Color)
            {
                // State is Idle here, so ResetScanner always performs the device reset; its
                // BlackWhite reset of the mode is overwritten just below.
                ResetScanner();
            }

            LastScanColorMode = scanRequest.ColorMode;
            State = LantavoScanState.ScanRequested;
            _currentStream = new LantavoSlidingStream();

            #region build new path

            // Preview scans get no file, so their data exists only in the stream.
            if (scanRequest.IsPreviewScan)
            {
                CurrentFullPath = string.Empty;
            }
            else
            {
                // Skips names already on disk. For example, with the counter at 0 and Scan_0.pgf
                // present, Scan_1.pgf is used and the counter ends at 2.
                do
                {
                    CurrentFullPath = Path.Combine(LantavoNewTools.GetTempPath(), LantavoNewToolsPortable.InvariantFormat("Scan_{0}.pgf", _scanCounter++));
                }
                while (File.Exists(CurrentFullPath));           
            }

            #endregion
            // The state, stream and path are set before StartScan so driver callbacks that arrive
            // during it already see them.
            StartScan(scanRequest);

            return true;
        }

        protected abstract void StartScan(LantavoScanRequest scanRequest);

        #endregion

        #region internal stuff

        /// <summary>
        /// Returns true only when the stream throws ObjectDisposedException, so the driver can stop
        /// sending. Having no stream, or writing successfully, returns false.
        /// </summary>
        protected bool DoProcessData(byte[] data, bool endOfData)
        {
            var returnValue = false;

            if (_currentStream != null)
            {
                lock (_syncRoot)
                {
                    try
                    {
                        // write data:
                        if (data != null)
                        {
                            _currentStream.Write(data, 0, data.Length);
                        }
                        
                        // write EOF information! 
                        if (endOfData)
                        {
                            _currentStream.Write(null, 0, 0);
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        returnValue = true;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Acts only while ScanRequested, so a second call once running is ignored, and so is a
        /// null format.
        /// </summary>
        protected void DoProcessInit(LantavoGraphicsDataFormat dataFormat)
        {
            if (dataFormat != null)
            {
                lock (_syncRoot)
                {
                    if (State == LantavoScanState.ScanRequested)
                    {
                        if (dataFormat.IsColor)
                        {
                            _imageInfoResponse.ColorModel = LantavoColorModel.RGB;
                            _imageInfoResponse.ColorsPerSample = 3;
                        }
                        else
                        {
                            _imageInfoResponse.ColorModel = LantavoColorModel.BlackWhite;
                            _imageInfoResponse.ColorsPerSample = 1;
                        }
                        // Samples are always reported as 8 bits per colour, whatever the format
                        // says.
                        _imageInfoResponse.BitsPerColor = 8;
                        _imageInfoResponse.DpiX = dataFormat.Resolution.HorizontalDpi;
                        _imageInfoResponse.DpiY = dataFormat.Resolution.VerticalDpi;
                        // Height and width are cast to unsigned, so a negative size would wrap to
                        // a large value.
                        _imageInfoResponse.RowsPerImage = (uint)dataFormat.Size.Height;
                        _imageInfoResponse.SamplesPerRow = (uint)dataFormat.Size.Width;
                        _imageInfoResponse.BytesPerRow = dataFormat.BytesPerLine;

                        // signal that we are ready with init
                        State = LantavoScanState.ScanRunning;
                    }
                }
            }
        }

        /// <summary>
        /// Moves a finished log into the target folder under a name built from the current tick
        /// count and the scan state, e.g. "Scan &lt;ticks&gt; ScanError.txt". Without a folder, the
        /// log is deleted instead.
        /// </summary>
        protected void SaveGffLogFile(string logFile, string logFileFolder)
        {
            if (!String.IsNullOrEmpty(logFile))
            {
                if (String.IsNullOrEmpty(logFileFolder))
                {
                    LantavoTracer.TraceWarning("Gff log file {0} deleted as no target folder is given", logFile);
                    File.Delete(logFile);
                }
                else
                {
                    if (File.Exists(logFile))
                    {
                        if (!Directory.Exists(logFileFolder))
                            Directory.CreateDirectory(logFileFolder);
                        // create new log file name
                        string newFile = Path.Combine(logFileFolder,
                            String.Format(CultureInfo.InvariantCulture, "Scan {0} {1}.txt", DateTime.Now.Ticks, State));
                        // File.Move fails when the destination exists, so any file with the same
                        // name is removed first.
                        if (File.Exists(newFile))
                        {
                            File.Delete(newFile);
                        }
                        File.Move(logFile, newFile);
                    }
                    else
                    {
                        LantavoTracer.TraceThisCannotHappen("Gff log file {0} not found", logFile);
                    }
                }
            }
        }

        /// <summary>
        /// Called by the driver to end a scan; RetrieveScanResult then accepts either resulting
        /// state.
        /// </summary>
        protected void DoScanFinished(bool success)
        {
            if (success)
            {
                State = LantavoScanState.ScanFinished;
            }
            else
            {
                State = LantavoScanState.ScanError;
            }
        }
       
        protected abstract bool DoResetScanner();

        protected abstract bool DoStopScanner();

        protected abstract bool DoInitScanner();

        /// <summary>
        /// Standard dispose pattern. Only the stream is released, and only when called from Dispose
        /// rather than a finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // release managed resources
                    if (_currentStream != null)
                    {
                        _currentStream.Dispose();
                        _currentStream = null;
                    }
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Makes repeated Dispose calls harmless.
        /// </summary>
        private bool _disposed;
        #endregion
    }
}
