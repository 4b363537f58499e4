/*
 * Runs the recognition of one source through a separate worker process. ReadSource counts the
 * pages first; a PDF gets a rasteriser and any non-TIFF image is turned into a one-page TIFF.
 * Recognize then queues one job per page and pre-processing set, and polls OcrProcessState on the
 * calling thread: Restart launches the worker, Starting pushes the pending format request, and
 * Ready sends the next page. Worker answers arrive through Messaging into HandleOcrResultStatus,
 * under the FileOcrStatus lock. When every set of a page is final, PageFinished keeps the best set
 * and PageTracker releases pages in order to the PDF, text and RTF writers. Timers turn a stalled
 * setup or page into a restart. The run ends once launches are exhausted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;

using iTextSharp.text.pdf;
using Welsavex.OCR.Definitions;
using Welsavex.OCR.Definitions.Interfaces;
using Welsavex.OCR.OcrResultChecker;
using Welsavex.OCR.PdfHandler;
using Welsavex.OCR.RtfHandler;
using Welsavex.OCR.TxtHandler;
using Welsavex.Ocr.OcrEngine;
using Welsavex.Shared.Settings;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Welsavex.Tests")]

namespace Welsavex.OCR.Manager
{
    using PageOcrStatus = Welsavex.OCR.Definitions.FileOcrStatus;
    using PageStatusEnum = Welsavex.OCR.Definitions.OcrStatusEnum;

    /// <summary>
    /// Runs the recognition of a source: page files in the temp folder, the worker process and its
    /// messages, the best result of each page and the output files.
    /// </summary>
    internal class Controller : IDisposable
    {
        /// <summary>
        /// Launches allowed in a row that do not reach Ready. Messaging resets the counter to 0
        /// when the format handshake ends, so only consecutive failures count.
        /// </summary>
        private const int MaxLaunchAttempts = 3;

        /// <summary>
        /// Set once launches are exhausted. It ends the Recognize loop, makes Messaging.SetMessage
        /// drop new messages, and turns every unfinished page into OcrFailed. PreparePages clears
        /// it.
        /// </summary>
        internal bool _fatalError;
        internal bool autobahnDX = false;
        /// <summary>
        /// Loaded in Recognize. Its NumberConcurrentOcrs caps how many worker processes
        /// OcrProcessLauncher lets run.
        /// </summary>
        internal Key Key;
        /// <summary>
        /// The thread that starts the worker and then blocks until it exits. A thread that is no
        /// longer alive means the last worker has ended.
        /// </summary>
        internal Thread OcrProcessThread;
        internal Process OcrProcess;
        /// <summary>
        /// Names both the temp folder and the pipe. The worker receives it as /pipeName, so each
        /// Controller talks only to its own worker.
        /// </summary>
        internal Guid Guid = Guid.NewGuid();
        /// <summary>
        /// Volatile because timer callbacks, the pipe handlers and the launcher threads write it,
        /// while the Recognize loop polls it.
        /// </summary>
        internal volatile OcrProcessStatusEnum OcrProcessState = OcrProcessStatusEnum.Stopped;
        internal int ChildProcessLaunchAttempts;
        /// <summary>
        /// One-shot timer armed at each launch and stopped when the handshake ends. If it fires
        /// while still Starting, the loop relaunches.
        /// </summary>
        internal Timer OcrProcessSetupTimer;
        /// <summary>
        /// One-shot timer armed for each page sent. If it fires while Processing, the page counts
        /// as failed and the worker is restarted.
        /// </summary>
        internal Timer OcrProcessCommsTimer;
        /// <summary>
        /// The rotation from the last /done answer, written by Messaging.
        /// </summary>
        internal int CurrentPageRotation;
        // Lock object of the page list, taken by Messaging around HandleOcrResultStatus.
        internal List<PageOcrStatus> FileOcrStatus = new List<PageOcrStatus>();

        /// <summary>
        /// Raised from PageFinished with the page number, whether OCR passed, whether a page image
        /// exists, and whether the page was blank.
        /// </summary>
        internal event Welsavex.OCR.Api.PageCompletedEventHandler PageCompleted;

        private Messaging _messaging;
        private OcrProcessLauncher _launcher;
        private Parser _settings;
        private IPdfToImage _pdfToImage;
        private IPdfWriter _pdfWriter;
        private IFileWriter _txtWriter;
        private IFileWriter _rtfWriter;
        private PageTracker _pageTracker;
        /// <summary>
        /// Page jobs waiting to be sent, in page order and then set order. Second attempts are
        /// queued again at the end, and jobs that are already final are skipped when dequeued.
        /// </summary>
        private Queue<PageOcrStatus> _pending = new Queue<PageOcrStatus>();
        /// <summary>
        /// The chosen set for each page, keyed by page number. Its count is what ends the Recognize
        /// loop.
        /// </summary>
        private Dictionary<int, PageOcrStatus> _bestResults = new Dictionary<int, PageOcrStatus>();
        /// <summary>
        /// The job sent to the worker and not yet answered. WorkerLost fails it, and an answer for
        /// it sets the worker back to Ready.
        /// </summary>
        private PageOcrStatus _currentJob;
        private string _tempFolder;
        private string _sourceFile;
        private int _setupTimeout;
        private int _ocrTimeout;

        internal Controller()
        {
            // A subfolder per Controller Guid, so two controllers never share page files or
            // outputs.
            _tempFolder = Path.Combine(Path.GetTempPath(), "WelsavexOcr", Guid.ToString());
            _messaging = new Messaging(this);
            _launcher = new OcrProcessLauncher(_messaging, this);
            // Both timers start disarmed (due time Infinite) and are armed with Change.
            OcrProcessSetupTimer = new Timer(OnOcrProcessSetupTimeout, null, Timeout.Infinite, Timeout.Infinite);
            OcrProcessCommsTimer = new Timer(OnOcrTimeout, null, Timeout.Infinite, Timeout.Infinite);
        }

        internal string ResourceFolder { get; set; }
        internal string LicenseString { get; set; }
        internal int Language { get; set; }
        internal int StartPage { get; set; }
        internal int EndPage { get; set; }
        internal int NumberPages { get; private set; }
        internal bool EnablePdfOutput { get; set; }
        internal bool EnableTextOutput { get; set; }
        internal bool EnableRtfOutput { get; set; }
        internal int DebugOutput { get; set; }
        internal Welsavex.OCR.Api.PreProcessor PreProcessor { get; set; } = new Welsavex.OCR.Api.PreProcessor();
        internal bool EnableConsoleOutput { get { return DebugOutput > 0; } }
        internal string PdfOutputFile { get { return Path.Combine(_tempFolder, "output.pdf"); } }
        internal string TextOutputFile { get { return Path.Combine(_tempFolder, "output.txt"); } }
        internal string RtfOutputFile { get { return Path.Combine(_tempFolder, "output.rtf"); } }

        internal void LogMessage(string message)
        {
            Console.WriteLine(message);
        }

        internal string GetResourceFolder()
        {
            // Uses ResourceFolder when set, else the folder of this assembly. The result always
            // ends in a separator so callers can append file names directly; for example "C:\res"
            // becomes "C:\res\".
            string folder = String.IsNullOrEmpty(ResourceFolder) ? Path.GetDirectoryName(new Uri(typeof(Controller).Assembly.CodeBase).LocalPath) : ResourceFolder;
            return folder.EndsWith("\\") || folder.EndsWith("/") ? folder : folder + Path.DirectorySeparatorChar;
        }

        private Parser Settings
        {
            // Created on first use and reset by ReadSource, so the settings file is read again for
            // each new source.
            get { return _settings ?? (_settings = new Parser(GetResourceFolder() + "Properties.xml")); }
        }

        #region Source

        /// <summary>
        /// Reads the page count of a TIFF or BMP (pdf false) or a PDF source; a BMP is kept as a
        /// TIFF in the temp folder, since the worker reads its pages from a TIFF.
        /// </summary>
        internal bool ReadSource(string fileName, bool pdf)
        {
            Directory.CreateDirectory(_tempFolder);
            // Disposes the rasteriser of a previous PDF before replacing it, so an image source
            // does not keep using it.
            if (_pdfToImage != null)
            {
                _pdfToImage.Dispose();
                _pdfToImage = null;
            }
            _sourceFile = fileName;
            _settings = null;
            if (pdf)
            {
                _pdfToImage = CreatePdfToImage(fileName);
                NumberPages = _pdfToImage.PageCount;
            }
            else
            {
                using (Image image = Image.FromFile(fileName))
                {
                    // A TIFF is used in place and its frames are counted. Any other image that
                    // Image.FromFile can load is copied into a one-page TIFF in the temp folder.
                    if (image.RawFormat.Equals(ImageFormat.Tiff))
                    {
                        NumberPages = image.GetFrameCount(FrameDimension.Page);
                    }
                    else
                    {
                        _sourceFile = Path.Combine(_tempFolder, "source.tif");
                        using (Bitmap page = new Bitmap(image)) page.Save(_sourceFile, ImageFormat.Tiff);
                        NumberPages = 1;
                    }
                }
            }
            // False for a source with no pages. Recognize also refuses to run on one.
            return NumberPages > 0;
        }

        private IPdfToImage CreatePdfToImage(string fileName)
        {
            IPdfToImage generator;
            Welsavex.Shared.Settings.PreProcessing settings = Settings.GetSettings(0);
            // The settings of set 0 choose the rasteriser. A value of 1 selects the one given a
            // PdfReader, the page range 1 to NumberOfPages and the resolution limits; any other
            // value selects the file-only generator.
            if (settings.PdfToImage == 1)
            {
                PdfReader reader = new PdfReader(fileName);
                generator = new Welsavex.PdfToImageOD.Generator(fileName, 1, reader.NumberOfPages, settings.PdfToImageMinRes, settings.PdfToImageMaxRes, settings.PdfToImageIncludeText, reader);
            }
            else
            {
                generator = new Welsavex.PdfToImage.Generator(fileName);
            }
            generator.TempFolder = _tempFolder;
            generator.ResourceFolder = GetResourceFolder();
            generator.DebugOutput = DebugOutput;
            return generator;
        }

        #endregion Source

        #region Recognition

        /// <summary>
        /// Blocks the caller until every page in the range has a best result, or a fatal error
        /// occurs. Returns true only when some page has a result and no chosen result is OcrFailed
        /// or OcrImageExtractionFailed.
        /// </summary>
        internal bool Recognize(Welsavex.OCR.Api.PreProcessor preProcessor)
        {
            if (_sourceFile == null || NumberPages == 0)
            {
                return false;
            }
            PreProcessor = preProcessor;
            _setupTimeout = Settings.OcrProcessSetupTimeout;
            _ocrTimeout = Settings.OcrTimeout;
            _messaging.DebugOutput = DebugOutput;
            // The key comes from LicenseString when it is given, else from key.dat in the resource
            // folder. Both paths fall back to a trial key rather than throwing.
            Key = String.IsNullOrEmpty(LicenseString) ? License.GetKeyFromFile(GetResourceFolder()) : License.CreateKeyFromString(LicenseString);
            // Zero or less means the first page. An EndPage that is zero or past the end means the
            // last page. Example: with 10 pages, StartPage 3 and EndPage 0, pages 3 to 10 are run
            // and the loop waits for 8 results.
            int startPage = StartPage > 0 ? StartPage : 1;
            int endPage = (EndPage > 0 && EndPage <= NumberPages) ? EndPage : NumberPages;

            PreparePages(startPage, endPage);

            ChildProcessLaunchAttempts = 0;
            OcrProcessState = OcrProcessStatusEnum.Restart;
            // Restart is set just above, so the first pass always launches the worker.
            while (!_fatalError && _bestResults.Count < endPage - startPage + 1)
            {
                if (OcrProcessState == OcrProcessStatusEnum.Restart)
                {
                    LaunchWorker();
                }
                else if (OcrProcessState == OcrProcessStatusEnum.Starting)
                {
                    // the first output format goes once the worker has connected
                    _messaging.SendMessage();
                    // Polls every 100 ms until the worker connects and the pending format request
                    // can go out.
                    Thread.Sleep(100);
                }
                else if (OcrProcessState == OcrProcessStatusEnum.Ready)
                {
                    SendNextPage();
                }
                else
                {
                    Thread.Sleep(100);
                }
            }
            // The worker is stopped before the results are finalised, so no new answer can arrive
            // on the pipe during the sweep.
            StopWorker();

            // Locked because a pipe handler may still be inside HandleOcrResultStatus.
            lock (FileOcrStatus)
            {
                if (_fatalError)
                {
                    // pages the worker never answered fail
                    foreach (PageOcrStatus status in FileOcrStatus)
                    {
                        if (!IsFinal(status))
                        {
                            status.Status = PageStatusEnum.OcrFailed;
                            PageFinished(status.PageNumber);
                        }
                    }
                }
                CloseOutputs();
                // The values are copied to a List only to use Exists.
                return _bestResults.Count > 0 && !new List<PageOcrStatus>(_bestResults.Values).Exists(s => s.Status == PageStatusEnum.OcrFailed || s.Status == PageStatusEnum.OcrImageExtractionFailed);
            }
        }

        /// <summary>
        /// One page file {setId}_{page}.bmp in the temp folder for each page and pre-processing set.
        /// </summary>
        internal void PreparePages(int startPage, int endPage)
        {
            // Resets every piece of per-run state under the same lock that the answer handling
            // takes.
            lock (FileOcrStatus)
            {
                _pageTracker = new PageTracker(startPage, endPage);
                FileOcrStatus.Clear();
                _pending.Clear();
                _bestResults.Clear();
                _currentJob = null;
                _fatalError = false;
                // Example: pages 3 to 4 with 2 sets queue 0_3.bmp, 1_3.bmp, 0_4.bmp and 1_4.bmp.
                // PageOcrStatus reads the page number back from such a name.
                for (int page = startPage; page <= endPage; page++)
                {
                    for (int setId = 0; setId < Settings.NumberPreProcessorSets; setId++)
                    {
                        PageOcrStatus status = new PageOcrStatus(Path.Combine(_tempFolder, setId + "_" + page + ".bmp"));
                        status.SetID = setId;
                        FileOcrStatus.Add(status);
                        _pending.Enqueue(status);
                    }
                }
            }
        }

        private void LaunchWorker()
        {
            // After three launches that never reached Ready, the run becomes fatal and the loop
            // ends.
            if (ChildProcessLaunchAttempts >= MaxLaunchAttempts)
            {
                if (EnableConsoleOutput)
                    LogMessage("Controller: the OCR worker could not be started.");
                _fatalError = true;
                return;
            }
            // The last launcher thread has finished, so its Process is dropped and the launcher
            // does not try to kill it.
            if (OcrProcessThread != null && !OcrProcessThread.IsAlive)
            {
                // the last worker has ended, or never started
                OcrProcess = null;
            }
            ChildProcessLaunchAttempts++;
            // Set before launching, because both wait loops in OcrProcessLauncher run only while
            // the state is Starting.
            OcrProcessState = OcrProcessStatusEnum.Starting;
            // Queues "/hocr" as the first format request. The Recognize loop sends it once the
            // pipe connects, and DecodeMessage asks for the remaining formats.
            _messaging.SetMessage("/" + GetNextOutputFormat(""));
            OcrProcessSetupTimer.Change(_setupTimeout, Timeout.Infinite);
            // Returns without launching when the licence cap is reached. The setup timer then sets
            // Restart, and the next launch counts as another attempt.
            _launcher.LaunchOcrWorkerProcess();
        }

        private void SendNextPage()
        {
            lock (FileOcrStatus)
            {
                PageOcrStatus job = null;
                // Skips jobs that became final while waiting, for example through the fatal sweep.
                while (job == null && _pending.Count > 0)
                {
                    job = _pending.Dequeue();
                    if (IsFinal(job))
                    {
                        job = null;
                    }
                }
                // Nothing left to send. The state stays Ready, and the loop ends once the
                // outstanding answers complete the pages.
                if (job == null)
                {
                    return;
                }
                string source = _sourceFile;
                int tiffPage = job.PageNumber;
                // A PDF page is rasterised into pdf_N.tif on first use and reused by every set of
                // that page, so the worker always reads page 1 of that file.
                if (_pdfToImage != null)
                {
                    source = Path.Combine(_tempFolder, "pdf_" + job.PageNumber + ".tif");
                    tiffPage = 1;
                    if (!File.Exists(source) && !_pdfToImage.CreatePageImage(job.PageNumber, source))
                    {
                        // Only this set is marked. A later set of the same page tries to rasterise
                        // again, because no file was written.
                        job.Status = PageStatusEnum.OcrImageExtractionFailed;
                        PageFinished(job.PageNumber);
                        return;
                    }
                }
                // The job, state and timer are set before sending, so an answer that comes back at
                // once finds its _currentJob.
                _currentJob = job;
                OcrProcessState = OcrProcessStatusEnum.Processing;
                OcrProcessCommsTimer.Change(_ocrTimeout, Timeout.Infinite);
                // Example:
                // "/ocr=page*2|pp*true|tiff*C:\t\source.tif|autorotate*false|ocrsource*C:\t\0_2.bmp".
                // The ocrsource file name is what the answer carries back.
                _messaging.SetMessage(String.Format("/ocr=page*{0}|pp*true|tiff*{1}|autorotate*{2}|ocrsource*{3}", tiffPage, source, PreProcessor.Autorotate ? "true" : "false", job.FilePath));
                _messaging.SendMessage();
            }
        }

        private void StopWorker()
        {
            // Stopping makes the timer callbacks and PipeConnectionEventHandler ignore what
            // follows, since each checks for another state.
            OcrProcessState = OcrProcessStatusEnum.Stopping;
            OcrProcessSetupTimer.Change(Timeout.Infinite, Timeout.Infinite);
            OcrProcessCommsTimer.Change(Timeout.Infinite, Timeout.Infinite);
            _messaging.SendMessage("/terminate");
            try
            {
                // Waits up to 2 s for the worker to leave after /terminate, then kills it.
                if (OcrProcess != null && !OcrProcess.WaitForExit(2000))
                {
                    OcrProcess.Kill();
                }
            }
            catch (InvalidOperationException)
            {
                // the process never started
            }
            // Drops the pipe, so the next launch creates a fresh one.
            if (_messaging.PipeMessagingServer != null)
            {
                _messaging.PipeMessagingServer.Disconnect();
                _messaging.PipeMessagingServer.Dispose();
                _messaging.PipeMessagingServer = null;
            }
            OcrProcessState = OcrProcessStatusEnum.Stopped;
        }

        /// <summary>
        /// The worker's arguments: pipe name, folders, language, timeout and pre-processing options.
        /// </summary>
        internal string GetOcrWorkerProcessArgs()
        {
            StringBuilder args = new StringBuilder();
            // The paths are quoted because they may contain spaces. The trailing separator is
            // trimmed because a backslash right before the closing quote would escape that quote
            // in Windows argument parsing.
            args.AppendFormat("/pipeName={0} \"/resources={1}\" \"/tempfolder={2}\" /language={3} /debug={4} /timeout={5} /despeckle={6}",
                Guid, GetResourceFolder().TrimEnd('\\', '/'), _tempFolder, Language, DebugOutput, _ocrTimeout, PreProcessor.Despeckle);
            if (PreProcessor.Deskew)
                args.Append(" /deskew");
            if (PreProcessor.BoxSize > 0)
                args.Append(" /boxremoval=" + PreProcessor.BoxSize);
            if (PreProcessor.Binarize.HasValue)
                args.Append(" /binarize=" + PreProcessor.Binarize);
            if (PreProcessor.NoPictures)
                args.Append(" /nopictures");
            if (PreProcessor.Tables)
                args.Append(" /tables");
            // /optimiseocr is passed only when several pre-processing sets compete for each page.
            if (Settings.NumberPreProcessorSets > 1)
                args.Append(" /optimiseocr");
            return args.ToString();
        }

        /// <summary>
        /// The output format to ask for after the given one; "" after the last. hOCR is always
        /// asked for, since the page words and the PDF text come from it.
        /// </summary>
        internal string GetNextOutputFormat(string outputFormat)
        {
            List<string> formats = new List<string>() { "hocr" };
            if (EnableTextOutput)
                formats.Add("txt");
            if (EnableRtfOutput)
                formats.Add("rtf");
            // IndexOf gives -1 for "" or an unknown name, so the list restarts at "hocr". Example
            // with text and RTF enabled: "" gives hocr, hocr gives txt, txt gives rtf, and rtf
            // gives "".
            int index = formats.IndexOf(outputFormat) + 1;
            return index < formats.Count ? formats[index] : "";
        }

        internal int GetPageNumberFromFileName(string fileName)
        {
            return new PageOcrStatus(fileName).PageNumber;
        }

        internal void ReportPreprocessingFailure(string[] args)
        {
            // args is the '='-split first field of the answer. Joining from index 1 drops the
            // message name; for example "/PreProcessTiffPageFailed=0_3.bmp" logs "Pre-processing
            // failed for 0_3.bmp".
            LogMessage("Pre-processing failed for " + String.Join(" with return codes ", args, 1, args.Length - 1));
        }

        internal void PipeConnectionEventHandler(bool connected)
        {
            // A lost pipe while the worker is set up or busy means the worker has gone.
            if (!connected && !_messaging.LaunchingProcess && (OcrProcessState == OcrProcessStatusEnum.Ready || OcrProcessState == OcrProcessStatusEnum.Processing))
            {
                // A lost pipe during a launch is excluded, because the launcher disposes the old
                // pipe itself.
                WorkerLost();
            }
        }

        private void OnOcrProcessSetupTimeout(object state)
        {
            // A worker that has since reached Ready is left alone.
            if (OcrProcessState == OcrProcessStatusEnum.Starting)
            {
                if (EnableConsoleOutput)
                    LogMessage("Controller: the OCR worker did not start in time.");
                // The loop then calls LaunchWorker, which counts this as another attempt.
                OcrProcessState = OcrProcessStatusEnum.Restart;
            }
        }

        private void OnOcrTimeout(object state)
        {
            if (OcrProcessState == OcrProcessStatusEnum.Processing)
            {
                if (EnableConsoleOutput)
                    LogMessage("Controller: the OCR worker did not answer in time.");
                WorkerLost();
            }
        }

        private void WorkerLost()
        {
            lock (FileOcrStatus)
            {
                if (_currentJob != null)
                {
                    // The unanswered job goes through the same path as a worker failure: a first
                    // attempt is queued again and a second becomes OcrFailed. Timer callbacks
                    // reach here without the lock held, and the pipe handler already holds it,
                    // which is allowed because the lock is reentrant.
                    HandleOcrResultStatus(_currentJob.FilePath, (int)OcrResultEnum.Failed, null);
                }
                OcrProcessCommsTimer.Change(Timeout.Infinite, Timeout.Infinite);
                // Set last, so the relaunch sees the failed job already handled.
                OcrProcessState = OcrProcessStatusEnum.Restart;
            }
        }

        /// <summary>
        /// Takes the worker's answer for a page file: a failed first attempt is tried again, then
        /// the page's best set is picked once all its sets are in.
        /// </summary>
        internal void HandleOcrResultStatus(string fileName, int ocrResult, int[] scores)
        {
            // Matched by file name only, ignoring the folder part. An answer for an unknown file
            // is ignored.
            PageOcrStatus status = FileOcrStatus.Find(f => Path.GetFileName(f.FilePath) == Path.GetFileName(fileName));
            if (status == null)
            {
                return;
            }
            // Success needs all eight scores; Messaging builds them in this index order.
            if (ocrResult == (int)OcrResultEnum.Success)
            {
                status.Status = PageStatusEnum.OcrPassed;
                status.Rotation = scores[0];
                status.HeuristicsSC1 = scores[1];
                status.HeuristicsSC2 = scores[2];
                status.HeuristicsSC3 = scores[3];
                status.HeuristicsSC4 = scores[4];
                status.HeuristicsSC5 = scores[5];
                status.DictionaryLookupGoodWords = scores[6];
                status.DictionaryLookupBadWords = scores[7];
            }
            else if (ocrResult == (int)OcrResultEnum.OutputBlank)
            {
                status.Status = PageStatusEnum.BlankPageDetected;
            }
            else if (status.Status == PageStatusEnum.OcrFirstAttempt)
            {
                status.Status = PageStatusEnum.OcrSecondAttempt;
                _pending.Enqueue(status);
            }
            else
            {
                status.Status = PageStatusEnum.OcrFailed;
            }
            // Only the answer for the job in flight frees the worker.
            if (status == _currentJob)
            {
                _currentJob = null;
                OcrProcessCommsTimer.Change(Timeout.Infinite, Timeout.Infinite);
                // Only Processing goes back to Ready, so a Restart or Stopping set meanwhile is
                // not overwritten.
                if (OcrProcessState == OcrProcessStatusEnum.Processing)
                {
                    OcrProcessState = OcrProcessStatusEnum.Ready;
                }
            }
            if (IsFinal(status))
            {
                PageFinished(status.PageNumber);
            }
        }

        private static bool IsFinal(PageOcrStatus status)
        {
            // Unprocessed, OcrFirstAttempt and OcrSecondAttempt are pending; every other status,
            // including OutputToFinalFile, is final.
            return status.Status != PageStatusEnum.OcrFirstAttempt && status.Status != PageStatusEnum.OcrSecondAttempt && status.Status != PageStatusEnum.Unprocessed;
        }

        /// <summary>
        /// Once every set of a page is in: keeps the best, raises PageCompleted and adds the pages
        /// that are ready, in page order, to the outputs.
        /// </summary>
        private void PageFinished(int page)
        {
            List<PageOcrStatus> sets = FileOcrStatus.FindAll(f => f.PageNumber == page);
            // The ContainsKey check keeps a page from being chosen twice when a late answer or the
            // fatal sweep calls again.
            if (sets.Exists(f => !IsFinal(f)) || _bestResults.ContainsKey(page))
            {
                return;
            }
            PageOcrStatus best = ResultPicker.GetBestResult(sets);
            _bestResults[page] = best;
            _pageTracker.PageComplete(page);
            PageCompleted?.Invoke(page, best.Status == PageStatusEnum.OcrPassed, GetPageImagePath(best) != null, best.Status == PageStatusEnum.BlankPageDetected);
            int next;
            // Pages are added strictly in order. Example for range 1 to 3: if page 2 finishes
            // first, nothing is written; when page 1 finishes, pages 1 and 2 are added in turn.
            while ((next = _pageTracker.NextPageToAdd()) != -1)
            {
                AddPageToOutputs(_bestResults[next]);
            }
        }

        #endregion Recognition

        #region Outputs

        private void AddPageToOutputs(PageOcrStatus status)
        {
            string image = GetPageImagePath(status);
            // A blank page with no image file is left out of the PDF. A failed page still goes in
            // as an image when one exists.
            if (EnablePdfOutput && (image != null || status.Status == PageStatusEnum.OcrPassed))
            {
                if (_pdfWriter == null)
                {
                    // The PDF is created on the first page it receives, so no PDF exists when no
                    // page qualifies.
                    _pdfWriter = new SearchablePdfWriter();
                    _pdfWriter.Debug = DebugOutput;
                    _pdfWriter.CreateDocument(PdfOutputFile, GetResourceFolder(), Settings.UseWelsavexImagingFontSizing, LicenseString, Language, File.GetCreationTime(_sourceFile), null);
                }
                Words words = null;
                if (status.Status == PageStatusEnum.OcrPassed)
                {
                    // If the words cannot be read, the page is still added as an image only.
                    try
                    {
                        words = ReadWords(status);
                    }
                    catch (Exception ex)
                    {
                        if (EnableConsoleOutput)
                            LogMessage("Controller: reading the words of page " + status.PageNumber + " failed: " + ex.Message);
                    }
                }
                if (words == null)
                    _pdfWriter.AddPage(image);
                else if (image == null)
                    _pdfWriter.AddPage(words);
                else
                    _pdfWriter.AddPage(image, words);
            }
            // Text and RTF use the per-page file the worker left beside the page file, such as
            // 0_3.txt. A page without that file is skipped in that output.
            AddPageToFile(EnableTextOutput, ref _txtWriter, () => new TxtWriter(), TextOutputFile, Path.ChangeExtension(status.FilePath, ".txt"));
            AddPageToFile(EnableRtfOutput, ref _rtfWriter, () => new RtfWriter(), RtfOutputFile, Path.ChangeExtension(status.FilePath, ".rtf"));
            if (status.Status == PageStatusEnum.OcrPassed)
            {
                // Marks the page as written; IsFinal still treats it as final.
                status.Status = PageStatusEnum.OutputToFinalFile;
            }
        }

        /// <summary>
        /// The writer is passed by ref so the one created on the first page is stored in the
        /// Controller field.
        /// </summary>
        private void AddPageToFile(bool enabled, ref IFileWriter writer, Func<IFileWriter> create, string output, string page)
        {
            if (enabled && File.Exists(page))
            {
                if (writer == null)
                {
                    writer = create();
                    writer.Debug = DebugOutput;
                    writer.CreateDocument(output);
                }
                writer.AddPage(page);
            }
        }

        /// <summary>
        /// The writers are set to null so a later Recognize run starts new documents at the same
        /// fixed paths.
        /// </summary>
        internal void CloseOutputs()
        {
            if (_pdfWriter != null)
            {
                _pdfWriter.CloseDocument();
                _pdfWriter.Dispose();
                _pdfWriter = null;
            }
            if (_txtWriter != null)
            {
                _txtWriter.CloseDocument();
                _txtWriter = null;
            }
            if (_rtfWriter != null)
            {
                _rtfWriter.CloseDocument();
                _rtfWriter = null;
            }
        }

        internal bool SaveOutput(string output, string fileName, bool overwrite)
        {
            // False when that output was never created, either because the format was off or
            // because no page reached it.
            if (!File.Exists(output))
            {
                return false;
            }
            File.Copy(output, fileName, overwrite);
            return true;
        }

        #endregion Outputs

        #region Page results

        private string GetPageImagePath(PageOcrStatus status)
        {
            // The first existing file wins in the order jpg, tif, bmp; for 0_3.bmp, 0_3.jpg is
            // checked first.
            foreach (string extension in new string[] { ".jpg", ".tif", ".bmp" })
            {
                string path = Path.ChangeExtension(status.FilePath, extension);
                if (File.Exists(path))
                    return path;
            }
            return null;
        }

        private Words ReadWords(PageOcrStatus status)
        {
            string hocr = Path.ChangeExtension(status.FilePath, ".hocr");
            if (!File.Exists(hocr))
            {
                // A page without hOCR gives an empty word list, not an error.
                return new Words();
            }
            CuneiformVer1HocrParser parser = new CuneiformVer1HocrParser();
            parser.LoadFile(hocr);
            return (Words)parser.Words;
        }

        internal Image GetPageImage(int page)
        {
            PageOcrStatus status;
            string path = _bestResults.TryGetValue(page, out status) ? GetPageImagePath(status) : null;
            if (path == null)
            {
                return null;
            }
            // The image is copied into a new Bitmap, because Image.FromFile keeps the file locked
            // while the image lives. The caller owns and disposes the returned copy.
            using (Image image = Image.FromFile(path))
            {
                return new Bitmap(image);
            }
        }

        internal Words ReadPageWords(int page)
        {
            PageOcrStatus status;
            return _bestResults.TryGetValue(page, out status) ? ReadWords(status) : new Words();
        }

        /// <summary>
        /// The words of the page lying inside the region (all words for an empty region), a new
        /// line where a word starts left of the one before.
        /// </summary>
        internal string ReadPageString(int page, Rectangle region)
        {
            StringBuilder text = new StringBuilder();
            // Holds the right edge of the last appended word. Example: words spanning x 10–40,
            // 50–90 and 12–30 give "a b\nc", because the third starts left of 90.
            int right = 0;
            foreach (WordData word in ReadPageWords(page))
            {
                // Contains needs the whole word box inside the region; a word that only overlaps
                // is left out.
                if (region.IsEmpty || region.Contains(new Rectangle(word.Left(), word.Top(), word.GetWidth(), word.GetHeight())))
                {
                    text.Append(word.Left() < right ? "\n" : (text.Length > 0 ? " " : "")).Append(word.GetWord());
                    right = word.Right();
                }
            }
            return text.ToString();
        }

        #endregion Page results

        internal void DeleteTemporaryFiles()
        {
            if (Directory.Exists(_tempFolder))
            {
                // Deletes the page files and the outputs, so SaveOutput must run before this.
                Directory.Delete(_tempFolder, true);
            }
        }

        public void Dispose()
        {
            // The worker is stopped before the folder it writes into is deleted.
            if (OcrProcessState != OcrProcessStatusEnum.Stopped)
            {
                StopWorker();
            }
            OcrProcessSetupTimer.Dispose();
            OcrProcessCommsTimer.Dispose();
            if (_pdfToImage != null)
            {
                _pdfToImage.Dispose();
                _pdfToImage = null;
            }
            _launcher.Dispose();
            DeleteTemporaryFiles();
        }
    }
}
