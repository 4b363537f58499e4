using System;
using System.Runtime.CompilerServices;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Welsavex.Communications;

namespace Welsavex.Communications
{
    public class PipeMessagingServer : IDisposable
    {
        // This event will trigger when a new message arrives through the pipe
        public event MessageReceivedHandler MessageReceived;
        // This delegate defines the handler for the event arguments
        public delegate void MessageReceivedHandler(string message);

        // Same here, we want an event and a handler for informing the connection status
        public event PipeConnectionEventHandler PipeConnected;
        public delegate void PipeConnectionEventHandler(bool value);

        // This event handler and delegate are used to trigger messages through the pipe
        public delegate void SendMessageEventHandler(string message);

        // This is the underlying connection
        PipeServerConnection pipe;
        public bool pipeConnected = false;

        public PipeMessagingServer(string pipeName)
        {
            // Listening starts from the constructor, so handlers attached afterwards can miss a
            // connection that happens immediately.
            Initialise(pipeName);
        }

        public void Initialise(string pipeName)
        {
            pipeConnected = false;
            pipe = new PipeServerConnection();

            // The listen thread is a background task that waits for an incoming pipe connection
            pipe.listenThread = new Thread(new ParameterizedThreadStart(Listen));
            pipe.listenThread.IsBackground = true;

            // Only one instance of this pipe name can exist at a time, so a second Initialise with
            // the same name while the old stream is open will fail to create the stream.
            pipe.pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

            // And start it
            pipe.listenThread.Start(pipe);
        }

        //Sends a string to the client process
        public bool SendMessage(string message)
        {
            bool success = false;
            try
            {
                // Write to the pipe
                if (pipe.streamWriter == null)
                    pipe.streamWriter = new StreamWriter(pipe.pipeServer);
                if (!pipe.pipeServer.IsConnected)
                    return false;
                if (!pipe.pipeServer.CanWrite)
                    return false;
                pipe.streamWriter.WriteLine(message);
                // Flush pushes the line into the pipe straight away instead of leaving it in the
                // writer's buffer.
                pipe.streamWriter.Flush();
                success = true;
            }
                // Catch the IOException that is raised if the pipe is broken or disconnected.
            catch (Exception)
            {
            }
            return success;
        }

        //Disconnect the pipe.
        public void Disconnect()
        {
            try
            {
                if (pipe.streamReader != null)
                    pipe.streamReader.Close();
                if (pipe.streamWriter != null)
                {
                    pipe.streamWriter.Close();
                }
                if (pipe.pipeServer != null)
                    pipe.pipeServer.Close();

            }
            catch (Exception)
            {
            }
        }

        //Listener thread, gets passed the connection object from the NamedServerStream, waits for the client to connect, then blocks and waits
        //to receive incoming data.

        private void Listen(object data)
        {
            bool toHandle;
            try
            {
                //Holder for connection object
                PipeServerConnection serverConnection = (PipeServerConnection)data;

                //Blocks and waits for client to connect. Don't need to consider the async version, since will only connect from background thread.
                //Will be notified through the pipe if the client connects.
                serverConnection.pipeServer.WaitForConnection();

                // Events are raised on the listen thread, not the caller's thread, so handlers
                // that touch UI must marshal back themselves.
                pipeConnected = true;
                if (PipeConnected != null)
                {
                    PipeConnected(true);
                }

                // Create a streamReader so we can handle reads as TextReaders
                using (StreamReader messageReader = new StreamReader(serverConnection.pipeServer))
                {
                    string message;
                    // Then loop waiting on read
                    while (true)
                    {
                        toHandle = false;
                        message = messageReader.ReadLine();
                        // ReadLine returns null when the client closes its end, which is the only
                        // normal way out of this loop.
                        if (message == null)
                        {
                            pipeConnected = false;
                            if (PipeConnected != null)
                            {
                                PipeConnected(false);
                            }
                            break;
                        }
                        else if (message.Length > 0) toHandle = true;
                        // If the Read is interrupted, read returns a null
                        if (toHandle)
                        {
                            // Empty lines are read and dropped here, so a client sending a bare
                            // newline raises no event.
                            if (MessageReceived != null)
                            {
                                MessageReceived(message);
                            }
                        }
                    }
                }
            }
            // Catch the IOException that is raised if the pipe is broken or disconnected.
            catch (Exception)
            {
                // Any failure, including closing the stream from Disconnect while blocked in
                // WaitForConnection or ReadLine, lands here and reports a disconnect, so
                // PipeConnected(false) can fire without a prior PipeConnected(true).
                pipeConnected = false;
                if (PipeConnected != null)
                {
                    PipeConnected(false);
                }
            }
        }

        public void Dispose()
        {
            pipe.Dispose();
        }
    }
}
