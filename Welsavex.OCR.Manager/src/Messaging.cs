/*
 * Handles the controller's side of the pipe exchange with the worker. One pending message is kept:
 * SetMessage stores it, and the parameterless SendMessage sends it and clears it only on success,
 * so a message set before the pipe connects goes out on a later call. The other SendMessage sends
 * a one-off message that is not kept. DecodeMessage turns format replies into the handshake that
 * ends in Ready, and page replies into a result code and eight scores for
 * Controller.HandleOcrResultStatus. Both sends do nothing while the pipe is missing or
 * unconnected, or while a launch is under way.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Threading;

using Welsavex.Communications;
using Welsavex.OCR.Definitions;
using Welsavex.Shared.Settings.Enum;

namespace Welsavex.OCR.Manager
{
    internal class Messaging
    {
        /// <summary>
        /// The pending message; null or "" means nothing is pending.
        /// </summary>
        private string _currentMessage;
        private PipeMessagingServer _pipeMessagingServer;
        /// <summary>
        /// True while OcrProcessLauncher replaces the pipe and waits for the worker to connect.
        /// Sends are held back, and the Controller ignores lost-pipe events during that time.
        /// </summary>
        private bool _launchingProcess;

        private Controller _welsavexOcr;
        /// <summary>
        /// Bit flags: the Program bit enables message logging and the AppLogging bit enables
        /// send-failure logging.
        /// </summary>
        private int _debugOutput = 0;

        internal Messaging(Controller welsavexOcr)
        {
            _welsavexOcr = welsavexOcr;
        }

        internal bool LaunchingProcess
        {
            get { return _launchingProcess; }
            set { _launchingProcess = value; }
        }

        internal string CurrentMessage
        {
            get { return _currentMessage; }
            set { _currentMessage = value; }
        }

        internal int DebugOutput
        {
            get { return this._debugOutput; }
            set { this._debugOutput = value; }
        }

        internal PipeMessagingServer PipeMessagingServer
        {
            get { return _pipeMessagingServer; }
            set { _pipeMessagingServer = value; }
        }

        internal void SetMessage(string message)
        {
            // After a fatal error, new messages are dropped, so whatever was pending stays.
            if (!_welsavexOcr._fatalError)
            {
                if ((DebugOutput & (int)ProcessorDebug.Program) > 0)
                {
                    if (_welsavexOcr.EnableConsoleOutput)
                    {
                        _welsavexOcr.LogMessage("Message set to " + message);
                    }
                }
                _currentMessage = message;
            }
        }

        // send pending message
        internal bool SendMessage()
        {
            bool sendSuccessful = false;
            string message = null;

            message = CurrentMessage;

            // A message that cannot go out stays pending for the next call. The Recognize loop
            // calls this every 100 ms while Starting.
            if (!String.IsNullOrEmpty(message) && !(PipeMessagingServer is null) && PipeMessagingServer.pipeConnected && !LaunchingProcess)
            {
                try
                {
                    if (PipeMessagingServer.SendMessage(message))
                    {
                        if ((DebugOutput & (int)ProcessorDebug.Program) > 0)
                        {
                            if (_welsavexOcr.EnableConsoleOutput)
                            {
                                _welsavexOcr.LogMessage(message + " sent");
                            }
                        }
                        // Cleared only after a successful send, so the same request is not sent
                        // twice.
                        CurrentMessage = "";
                        sendSuccessful = true;
                    }
                }
                catch (System.Exception ex)
                {
                    // Pipe exceptions are swallowed, so the call returns false and the message
                    // stays pending. They are logged only with the AppLogging bit.
                    if ((_debugOutput & (int)ProcessorDebug.AppLogging) > 0)
                    {
                        _welsavexOcr.LogMessage("Controller: Failed to send " + message);
                        _welsavexOcr.LogMessage((ex.Message));
                        _welsavexOcr.LogMessage((ex.StackTrace));
                    }
                }
            }
            return sendSuccessful;
        }

        // send message passed as parameter
        internal void SendMessage(string message)
        {
            // A one-off message is not stored, so if the pipe is down it is not retried.
            if (message != "" && !(PipeMessagingServer is null) && PipeMessagingServer.pipeConnected && !LaunchingProcess)
            {
                try
                {
                    if (PipeMessagingServer.SendMessage(message))
                    {
                        if ((DebugOutput & (int)ProcessorDebug.Program) > 0)
                        {
                            if (_welsavexOcr.EnableConsoleOutput)
                            {
                                _welsavexOcr.LogMessage(message + " sent");
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    if ((_debugOutput & (int)ProcessorDebug.AppLogging) > 0)
                    {
                        _welsavexOcr.LogMessage("Controller: Failed to send " + message);
                        _welsavexOcr.LogMessage((ex.Message));
                        _welsavexOcr.LogMessage((ex.StackTrace));
                    }
                }
            }
        }

        internal void ChildProcessStandardOutputDataHandler(Object sendingProcess, DataReceivedEventArgs outLine)
        {
            // Worker stdout lines are echoed only when console output and some debug bit are on;
            // empty lines are dropped.
            if ((_welsavexOcr.EnableConsoleOutput) && (_debugOutput > 0))
            {
                if (!String.IsNullOrEmpty(outLine.Data))
                {
                    _welsavexOcr.LogMessage(outLine.Data);
                }
            }
        }

        internal void ChildProcessStandardErrorDataHandler(Object sendingProcess, DataReceivedEventArgs outLine)
        {
            if ((_welsavexOcr.EnableConsoleOutput) && (_debugOutput > 0))
            {
                if (!String.IsNullOrEmpty(outLine.Data))
                {
                    _welsavexOcr.LogMessage(outLine.Data);
                }
            }
        }

        internal void DecodeMessage(string message)
        {
            int[] results = null;
            // Stays Failed unless the reply is /done or /blank. A failed, timed-out or
            // pre-processing failure therefore reaches the Controller as Failed, and a first
            // attempt is retried, while a blank page becomes final at once.
            int ocrResult = (int)OcrResultEnum.Failed;

            if ((DebugOutput & (int)ProcessorDebug.Program) > 0)
            {
                if (_welsavexOcr.EnableConsoleOutput)
                {
                    _welsavexOcr.LogMessage("WelsavexOcr: " + message + " received");
                }
            }

            if (message.StartsWith("/hocr") || message.StartsWith("/txt") || message.StartsWith("/rtf") || message.StartsWith("/html"))
            {
                // Strips the slash, so "/hocr" becomes "hocr". Example with text output on:
                // "/hocr" sends "/txt", and "/txt" has no successor, which completes the
                // handshake.
                string nextOutputFormat = _welsavexOcr.GetNextOutputFormat(message.Replace("/", ""));
                if (nextOutputFormat != "")
                {
                    SendMessage("/" + nextOutputFormat);
                }
                else
                {
                    // send start processing message
                    _welsavexOcr.ChildProcessLaunchAttempts = 0;
                    // The handshake is complete: the attempt counter is reset just before this,
                    // the setup timer is stopped, and Ready lets the Recognize loop send the first
                    // page.
                    _welsavexOcr.OcrProcessSetupTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    _welsavexOcr.OcrProcessState = OcrProcessStatusEnum.Ready;
                }
            }
            else if (message.StartsWith("/done=") || message.StartsWith("/failed=") || message.StartsWith("/timeout=") || message.StartsWith("/preprocessingtimeout=") || message.StartsWith("/PreProcessTiffPageFailed=") || message.StartsWith("/blank="))
            {
                // The page timer is stopped first, so it cannot fire while this answer is being
                // handled.
                _welsavexOcr.OcrProcessCommsTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

                // Example: "/done=C:\t\0_3.bmp|rotation=90|sc1=12|goodwords=40|badwords=3". The
                // first field gives the file name; the others are key=value pairs.
                string[] options = message.Split('|');

                string[] args = options[0].Split('=');
                string fileName = "";
                if (args.Length > 1)
                {
                    fileName = args[1];
                }
                // The page number is used only in the log lines; the file name itself identifies
                // the job.
                int pageNr = _welsavexOcr.GetPageNumberFromFileName(System.IO.Path.GetFileNameWithoutExtension(fileName));

                if (message.IndexOf("/done=") == 0)
                {
                    if ((DebugOutput & (int)ProcessorDebug.Program) > 0)
                    {
                        if (_welsavexOcr.EnableConsoleOutput)
                        {
                            _welsavexOcr.LogMessage("OCR page " + pageNr + " success.");
                        }
                    }
                    // Index order: 0 rotation, 1 to 5 sc1 to sc5, 6 good words, 7 bad words. Keys
                    // that are missing stay 0, and unknown keys are ignored.
                    results = new int[8];

                    for (int i = 0; i < options.Length; i++)
                    {
                        string[] s = options[i].Split('=');
                        if (s[0] == "rotation")
                        {
                            // Rotation is parsed with the invariant culture and also kept on the
                            // Controller. The other scores are parsed with the current culture.
                            _welsavexOcr.CurrentPageRotation = Convert.ToInt16(s[1], System.Globalization.CultureInfo.InvariantCulture);
                            results[0] = _welsavexOcr.CurrentPageRotation;
                        }
                        else if (s[0] == "sc1")
                            results[1] = Convert.ToInt32(s[1]);
                        else if (s[0] == "sc2")
                            results[2] = Convert.ToInt32(s[1]);
                        else if (s[0] == "sc3")
                            results[3] = Convert.ToInt32(s[1]);
                        else if (s[0] == "sc4")
                            results[4] = Convert.ToInt32(s[1]);
                        else if (s[0] == "sc5")
                            results[5] = Convert.ToInt32(s[1]);
                        else if (s[0] == "goodwords")
                            results[6] = Convert.ToInt32(s[1]);
                        else if (s[0] == "badwords")
                            results[7] = Convert.ToInt32(s[1]);
                    }
                    ocrResult = (int)OcrResultEnum.Success;
                }
                else if (message.IndexOf("/PreProcessTiffPageFailed=") == 0)
                {
                    // File preprocessing failed
                    if ((DebugOutput & (int)ProcessorDebug.Program) > 0)
                    {
                        if (_welsavexOcr.EnableConsoleOutput)
                        {
                            _welsavexOcr.ReportPreprocessingFailure(args);
                        }
                    }
                }
                else if (message.IndexOf("/preprocessingtimeout=") == 0)
                {
                    // Preprocessing timeout
                    if ((DebugOutput & (int)ProcessorDebug.Program) > 0)
                    {
                        if (_welsavexOcr.EnableConsoleOutput)
                        {
                            _welsavexOcr.LogMessage("OCR page " + pageNr + " preprocessing timed out.");
                        }
                    }
                }
                else if (message.IndexOf("/failed=") == 0)
                {
                    if ((DebugOutput & (int)ProcessorDebug.Program) > 0)
                    {
                        if (_welsavexOcr.EnableConsoleOutput)
                        {
                            _welsavexOcr.LogMessage("OCR page " + pageNr + " failed.");
                        }
                    }
                }
                else if (message.IndexOf("/timeout=") == 0)
                {
                    if ((DebugOutput & (int)ProcessorDebug.Program) > 0)
                    {
                        if (_welsavexOcr.EnableConsoleOutput)
                        {
                            _welsavexOcr.LogMessage("OCR page " + pageNr + " engine timed out.");
                        }
                    }
                }
                else if (message.IndexOf("/blank=") == 0)
                {
                    // File is blank
                    ocrResult = (int)OcrResultEnum.OutputBlank;
                    if ((DebugOutput & (int)ProcessorDebug.Program) > 0)
                    {
                        if (_welsavexOcr.EnableConsoleOutput)
                        {
                            _welsavexOcr.LogMessage("Page " + pageNr + " is blank.");
                        }
                    }
                }

                // Takes the same lock the Controller uses, so this answer cannot interleave with
                // SendNextPage, PreparePages or WorkerLost. The finally releases it even if result
                // handling throws, for example while writing a page.
                Monitor.Enter(_welsavexOcr.FileOcrStatus);
                try
                {
                    _welsavexOcr.HandleOcrResultStatus(fileName, ocrResult, results);
                }
                finally
                {
                    Monitor.Exit(_welsavexOcr.FileOcrStatus);
                }

            }
        }
    }
}
