/*
 * Starts the worker executable from the resource folder on a background thread and ties it to a
 * fresh named pipe. Unless autobahnDX is set, LaunchOcrWorkerProcess first counts running worker
 * processes against the key's limit. It then clears away any previous thread, process and pipe,
 * and creates a pipe named after the controller Guid with DecodeMessage and
 * PipeConnectionEventHandler attached. It starts LaunchProcess and waits until the pipe connects
 * or the state leaves Starting. LaunchProcess configures and starts the process with redirected
 * output, then blocks until the process exits.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

using Welsavex.OCR.Definitions;
using Welsavex.Ocr;

namespace Welsavex.OCR.Manager
{
    /// <summary>
    /// Bundles the two objects for ParameterizedThreadStart, which takes a single argument. The ref
    /// parameters are only read.
    /// </summary>
    internal class OcrProcessLauncherArguments
    {
        internal Messaging messagingObject;

        internal Controller welsavexOcrObject;

        internal OcrProcessLauncherArguments(
            ref Messaging messaging,
            ref Controller ocrObject
        )
        {
            messagingObject = messaging;
            welsavexOcrObject = ocrObject;
        }
    }

    internal class OcrProcessLauncher: IDisposable
    {
        internal Messaging messagingObject;

        private Controller welsavexOcrObject;

        internal OcrProcessLauncher(
            Messaging messagingObject,
            Controller welsavexOcrObject
        )
        {
            this.messagingObject = messagingObject;
            this.welsavexOcrObject = welsavexOcrObject;
        }

        internal Process[] UpdateProcessList()
        {
            // GetProcessesByName counts every process of that name on the machine, including
            // workers of other controllers.
            return (Process.GetProcessesByName("Welsavex.OCR.Processor"));
        }

        internal int GetNumberWelsavexOcrProcesses()
        {
            Process[] processlist = UpdateProcessList();

            return processlist.Length;
        }

        internal bool LicensedInstancesRemaining()
        {
            bool result = false;
            int instances = GetNumberWelsavexOcrProcesses();

            // Example: with NumberConcurrentOcrs 1, as in a trial key, one running worker already
            // makes 1 < 1 false, so no instance is left.
            if (instances < welsavexOcrObject.Key.NumberConcurrentOcrs)
            {
                result = true;
            }

            return result;
        }

        internal void LaunchOcrWorkerProcess()
        {
            // When the cap is reached nothing is started. The controller's setup timer then sets
            // Restart, and another attempt is counted.
            if (!welsavexOcrObject.autobahnDX && !LicensedInstancesRemaining())
            {
                if (welsavexOcrObject.EnableConsoleOutput)
                {
                    welsavexOcrObject.LogMessage(string.Format("All {0} licensed OCR instances are currently in use, waiting for ongoing OCR process to complete.", welsavexOcrObject.Key.NumberConcurrentOcrs));
                }
            }
            else
            {
                // Holds back sends and lost-pipe handling while the old pipe is torn down.
                messagingObject.LaunchingProcess = true;
                if (welsavexOcrObject.OcrProcessThread != null)
                {
                    Debug.WriteLine("LaunchOcrWorkerProcess welsavexOcrObject.OcrProcessThread != null");
                    // Stops the previous launcher thread, which may still be blocked in
                    // WaitForExit.
                    welsavexOcrObject.OcrProcessThread.Abort();
                }
                if (welsavexOcrObject.OcrProcess != null && !welsavexOcrObject.OcrProcess.HasExited)
                {
                    Debug.WriteLine("LaunchOcrWorkerProcess welsavexOcrObject.OcrProcess != null && !welsavexOcrObject.OcrProcess.HasExited");
                    // A previous worker that is still running is killed, with up to one second to
                    // exit.
                    welsavexOcrObject.OcrProcess.Kill();
                    welsavexOcrObject.OcrProcess.WaitForExit(1000);
                }
                if (!(messagingObject.PipeMessagingServer is null))
                {
                    Debug.WriteLine("LaunchOcrWorkerProcess messagingObject.PipeMessagingServer != null");
                    messagingObject.PipeMessagingServer.Disconnect();
                    messagingObject.PipeMessagingServer.Dispose();
                    messagingObject.PipeMessagingServer = null;
                }
                // The pipe name is the Guid string that the worker receives as /pipeName.
                messagingObject.PipeMessagingServer = new Communications.PipeMessagingServer(welsavexOcrObject.Guid.ToString());
                messagingObject.PipeMessagingServer.MessageReceived += new Communications.PipeMessagingServer.MessageReceivedHandler(messagingObject.DecodeMessage);
                messagingObject.PipeMessagingServer.PipeConnected += new Communications.PipeMessagingServer.PipeConnectionEventHandler(welsavexOcrObject.PipeConnectionEventHandler);

                OcrProcessLauncherArguments launcherArguments = new OcrProcessLauncherArguments(ref messagingObject, ref welsavexOcrObject);

                welsavexOcrObject.OcrProcessThread = new Thread(new ParameterizedThreadStart(LaunchProcess));
                // A background thread, so a launcher blocked on a long-running worker does not
                // keep the host alive.
                welsavexOcrObject.OcrProcessThread.IsBackground = true;
                welsavexOcrObject.OcrProcessThread.Start(launcherArguments);

                // Ends when the worker connects, or when the setup timer or a stop moves the state
                // off Starting. After that, sends are allowed again.
                while (!(messagingObject.PipeMessagingServer.pipeConnected) && (welsavexOcrObject.OcrProcessState == OcrProcessStatusEnum.Starting))
                {
                    Thread.Sleep(100);
                    Debug.WriteLine("LaunchOcrWorkerProcess waiting for connection");
                }

                messagingObject.LaunchingProcess = false;
            }
        }

        private void LaunchProcess(Object ocrProcessLauncherArgs)
        {
            OcrProcessLauncherArguments launcherArguments = (OcrProcessLauncherArguments)ocrProcessLauncherArgs;
            string resourcefolder = launcherArguments.welsavexOcrObject.GetResourceFolder();
            // GetResourceFolder always ends in a separator, so the file name is appended directly.
            string processPath = resourcefolder + "Welsavex.OCR.Processor.exe";

            string processArgs = launcherArguments.welsavexOcrObject.GetOcrWorkerProcessArgs();

            try
            {
                // Disposes the previous Process object before replacing it.
                launcherArguments.welsavexOcrObject.OcrProcess?.Dispose();
                launcherArguments.welsavexOcrObject.OcrProcess = new Process();
                launcherArguments.welsavexOcrObject.OcrProcess.StartInfo.FileName = processPath;
                // Taken from the ResourceFolder property, not from GetResourceFolder. When it is
                // empty, the worker starts in the current directory.
                launcherArguments.welsavexOcrObject.OcrProcess.StartInfo.WorkingDirectory = welsavexOcrObject.ResourceFolder;
                launcherArguments.welsavexOcrObject.OcrProcess.StartInfo.Arguments = processArgs;
                launcherArguments.welsavexOcrObject.OcrProcess.StartInfo.Verb = "Open";
                launcherArguments.welsavexOcrObject.OcrProcess.StartInfo.CreateNoWindow = true;
                launcherArguments.welsavexOcrObject.OcrProcess.StartInfo.RedirectStandardOutput = true;
                // UseShellExecute must be false for output redirection to work.
                launcherArguments.welsavexOcrObject.OcrProcess.StartInfo.UseShellExecute = false;
                launcherArguments.welsavexOcrObject.OcrProcess.StartInfo.RedirectStandardError = true;
                launcherArguments.welsavexOcrObject.OcrProcess.OutputDataReceived += new DataReceivedEventHandler(launcherArguments.messagingObject.ChildProcessStandardOutputDataHandler);
                launcherArguments.welsavexOcrObject.OcrProcess.ErrorDataReceived += new DataReceivedEventHandler(launcherArguments.messagingObject.ChildProcessStandardErrorDataHandler);

                launcherArguments.welsavexOcrObject.OcrProcess.Start();

                // Starts asynchronous line reads, so the two handlers receive the worker's console
                // output as it is written.
                launcherArguments.welsavexOcrObject.OcrProcess.BeginOutputReadLine();
                launcherArguments.welsavexOcrObject.OcrProcess.BeginErrorReadLine();

                while (!launcherArguments.messagingObject.PipeMessagingServer.pipeConnected && (launcherArguments.welsavexOcrObject.OcrProcessState == OcrProcessStatusEnum.Starting))
                {
                    Thread.Sleep(100);
                    Debug.WriteLine("LaunchProcess waiting for connection");
                }

                //Process will now wait until it closes
                launcherArguments.welsavexOcrObject.OcrProcess.WaitForExit();

                launcherArguments.welsavexOcrObject.OcrProcess.OutputDataReceived -= new DataReceivedEventHandler(launcherArguments.messagingObject.ChildProcessStandardOutputDataHandler);
                launcherArguments.welsavexOcrObject.OcrProcess.ErrorDataReceived -= new DataReceivedEventHandler(launcherArguments.messagingObject.ChildProcessStandardErrorDataHandler);
            }
            catch (Exception ex)
            {
                // Start failures, such as a missing executable, only reach debug output. The state
                // stays Starting until the setup timer asks for a restart.
                Debug.WriteLine("LaunchProcess exception " + ex.Message);
                Debug.WriteLine("LaunchProcess exception " + ex.StackTrace);
            }
        }

        public void Dispose()
        {
            // Only the pipe is released here; Controller.StopWorker handles the process.
            if (!(messagingObject.PipeMessagingServer is null))
            {
                messagingObject.PipeMessagingServer.Dispose();
            }
        }
    }
}
