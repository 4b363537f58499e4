/*
 * Runs a named-pipe client that connects on a background thread. It passes each line read from the
 * server to MessageReceived subscribers and writes outgoing lines through SendMessage. The
 * constructor builds a PipeSession holding the pipe and starts the worker thread with it. The
 * worker connects, raises PipeConnected(true), attaches a StreamReader and loops reading lines.
 * SendMessage creates its StreamWriter lazily on the same duplex pipe. A null or empty line, or
 * any exception, marks the client disconnected and raises PipeConnected(false).
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.IO;
using System.Diagnostics.Tracing;

namespace Welsavex.Communications
{
    /// <summary>
    /// Holds the pipe and the reader and writer layered on it, and disposes whichever were created:
    /// the pipe first, then the reader, then the writer.
    /// </summary>
    internal sealed class PipeSession : IDisposable
    {
        public NamedPipeClientStream Pipe;
        public StreamReader Reader;
        public StreamWriter Writer;

        public void Dispose()
        {
            if (Pipe != null)
                PipeServerConnection.PipeServerHelpers.DisposeStream<Stream>(Pipe, 'ű', 377);

            if (Reader != null)
                PipeMessagingClient.PipeHelpers.CloseReader<TextReader>(Reader, 83, 45);

            if (Writer != null)
                Writer.Dispose();

        }
    }
}


namespace Welsavex.Communications
{
    public partial class PipeMessagingClient
    {
        public delegate void MessageReceivedHandler(string message);
        private MessageReceivedHandler _MessageReceived;
        public event MessageReceivedHandler MessageReceived
        {
            // Lock-free add that reads the current list, builds a combined one, and swaps it in
            // only if the field still holds what was read. If another thread changed the field
            // meanwhile, CompareExchange returns the newer value and the loop retries.
            add
            {
                MessageReceivedHandler _MessageReceived_;
                MessageReceivedHandler _MessageReceived__;
                do
                {
                    _MessageReceived_ = this._MessageReceived;
                    _MessageReceived__ = (MessageReceivedHandler)Delegate.Combine(_MessageReceived_, value);
                }
                while(_MessageReceived_ != System.Threading.Interlocked.CompareExchange(ref this._MessageReceived, _MessageReceived__, _MessageReceived_));
            }
            // Uses the same compare-and-swap retry as add. Removing a handler that is not in the
            // list leaves the list unchanged, so the swap succeeds on the first pass.
            remove
            {
                MessageReceivedHandler _MessageReceived_;
                MessageReceivedHandler _MessageReceived__;
                do
                {
                    _MessageReceived_ = _MessageReceived;
                    _MessageReceived__ = (MessageReceivedHandler)Delegate.Remove(_MessageReceived_, value);
                }
                while (_MessageReceived_ != System.Threading.Interlocked.CompareExchange(ref this._MessageReceived, _MessageReceived__, _MessageReceived_));
            }
        }

        public delegate void PipeConnectionEventHandler(bool value);
        private PipeConnectionEventHandler _PipeConnected;
        /// <summary>
        /// Raised with true once the connect succeeds, and with false when the read loop ends on an
        /// empty line or an exception.
        /// </summary>
        public event PipeConnectionEventHandler PipeConnected
        {
            add
            {
                PipeConnectionEventHandler _PipeConnected_;
                PipeConnectionEventHandler _PipeConnected__;
                do
                {
                    _PipeConnected_ = this._PipeConnected;
                    _PipeConnected__ = (PipeConnectionEventHandler)Delegate.Combine(_PipeConnected_, value);
                }
                while (_PipeConnected_ != System.Threading.Interlocked.CompareExchange(ref this._PipeConnected, _PipeConnected__, _PipeConnected_));
            }
            remove
            {
                PipeConnectionEventHandler _PipeConnected_;
                PipeConnectionEventHandler _PipeConnected__;
                do
                {
                    _PipeConnected_ = _PipeConnected;
                    _PipeConnected__ = (PipeConnectionEventHandler)Delegate.Remove(_PipeConnected_, value);
                }
                while (_PipeConnected_ != System.Threading.Interlocked.CompareExchange(ref this._PipeConnected, _PipeConnected__, _PipeConnected_));
            }
        }


        private System.Threading.Thread _clientThread;
        /// <summary>
        /// Written by the worker thread and read through Connected on other threads.
        /// </summary>
        private volatile bool _connected;

        /// <summary>
        /// Checked at the top of each loop pass. Clearing it stops the worker only after the
        /// current ReadLine returns, because that call blocks until a line or end of stream
        /// arrives.
        /// </summary>
        public volatile bool _keepOpen = true;

        internal sealed class PipeHelpers
        {
            internal static void WriteMessage<T0, T1>(T0 writer, T1 text, int key, char salt) where T0 : TextWriter where T1 : class
            {
              writer.WriteLine((string)(object)text);
            }
            internal static void CloseReader<T0>(T0 reader, short salt, int key) where T0 : TextReader
            {
              reader.Close();
            }
            internal static int GetLength<T0>(T0 text, char salt, int key) where T0 : class
            {
              return ((string)(object)text).Length;
            }
            internal static bool IsEmpty<T0>(T0 text, char salt, short key) where T0 : class
            {
              // True both for null, which ReadLine returns at end of stream, and for an empty
              // line, so the read loop treats both as a closed connection.
              return string.IsNullOrEmpty((string)(object)text);
            }
        }

        internal static Delegate CombineDelegates<T0, T1>(T1 first, T0 second, int key, char salt) where T0 : Delegate where T1 : Delegate
        {
            // With key 76 and salt '\0' the value is 0 and the delegates are combined. With key 77
            // it is 1 and second is removed from first. Any other value returns null.
            switch ((key ^ salt) - 76)
            {
                case 0:
                    return Delegate.Combine((Delegate)first, (Delegate)second);
                case 1:
                    return Delegate.Remove((Delegate)first, (Delegate)second);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads exactly one line, because the loop exits on its first pass; a null at end of
        /// stream is returned unchanged.
        /// </summary>
        internal static string ReadMessage<T0>(T0 reader, char salt, int key) where T0 : TextReader
        {
            string line;
            while (true)
            {
                line = reader.ReadLine();
                break;
            }
            return line;
        }

        internal static void SetIsBackground<T0>(T0 thread, bool value, int key, char salt) where T0 : class
        {
            // The constructor passes 455 and 'Ǿ' (510). Since 455 ^ 510 = 57, the case 0 branch
            // runs and the flag is set.
            switch ((key ^ salt) - 57)
            {
                case 0:
                    ((System.Threading.Thread)(object)thread).IsBackground = value;
                    break;
            }
        }

        /// <summary>
        /// Shared by the constructor, SendMessage and the worker thread, which all reach the pipe
        /// through it.
        /// </summary>
        PipeSession _streams;
        public PipeMessagingClient(string pipeName)
        {
            if (_streams != null)
                _streams.Dispose();

            _streams = new PipeSession();
            _connected = false;

            _clientThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(ClientThreadHandler));
            // A background thread does not keep the process alive once the foreground threads end.
            SetIsBackground<System.Threading.Thread>(_clientThread, true, 455, 'Ǿ');

            // InOut direction lets this one pipe carry both the worker's reads and SendMessage's
            // writes. The first argument supplies the server name.
            _streams.Pipe = new NamedPipeClientStream(PipeServerConnection.PipeServerHelpers.I(111291924, 2, null), pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            PipeServerConnection.StartThread<object, System.Threading.Thread>(_clientThread, _streams, 333, 317);
        }

        /// <summary>
        /// False until the worker's connect returns, and false again after the read loop ends.
        /// </summary>
        public bool Connected { get { return _connected; } }


        /// <summary>
        /// The writer is created on the first send only if the pipe passes the IsConnected check; until then
        /// every call returns without sending anything.
        /// </summary>
        public void SendMessage(String message)
        {
            if (_streams.Writer == null && PipeServerConnection.IsConnected<PipeStream>(_streams.Pipe, 531, 516))
                _streams.Writer = new StreamWriter(_streams.Pipe);

            if (_streams.Writer == null)
                return;

            // Checked on every send, so a pipe that broke after the writer was made drops the
            // message silently.
            if (!PipeServerConnection.PipeServerHelpers.CanWrite<Stream>(_streams.Pipe, 'Ơ', 'Ǒ') || !PipeServerConnection.IsConnected<PipeStream>(_streams.Pipe, 109, 122))
                return;

            _streams.Writer.WriteLine(message);
            // StreamWriter buffers text; Flush pushes the line onto the pipe now so the server can
            // read it without waiting for more output.
            _streams.Writer.Flush();
        }


        private void ClientThreadHandler(object data)
        {
            PipeSession session = (PipeSession)data;
            try
            {
                // An exception from the connect jumps to the catch block, which reports false.
                PipeServerConnection.Connect<NamedPipeClientStream>(session.Pipe, 'Ϛ', 898);
                _connected = true;
                if(_PipeConnected != null)
                  _PipeConnected(true);

                // Created on _streams, while the loop reads session.Reader, the session object the
                // constructor hands to StartThread.
                if (_streams.Reader == null)
                    _streams.Reader = new StreamReader(_streams.Pipe);

             while (_keepOpen)
             {
              // With no subscriber the loop spins without reading, so lines wait in the pipe until
              // a handler is added or _keepOpen is cleared.
              if (_MessageReceived == null)
                continue;

              string strContent;
              strContent = ReadMessage<TextReader>(session.Reader, '{', 103);

              // Example: the server closes its end, ReadLine returns null and IsEmpty is true, so
              // the client reports disconnected and leaves the loop.
              if (PipeHelpers.IsEmpty<string>(strContent, 'ɘ', 636))
              {
                _connected = false;
                if(_PipeConnected != null)
                 _PipeConnected(false);
                break;
              }

              if (PipeHelpers.GetLength<string>(strContent, '`', 13) > 0)
              {
               // Rechecked because another thread may have removed the handler since the check at
               // the top of the loop.
               if(_MessageReceived != null)
                _MessageReceived(strContent);
              }
             }
            }
            catch (Exception)
            {
                // A failed connect or a broken pipe ends the session too.
                _connected = false;
                if(_PipeConnected != null)
                  _PipeConnected(false);
            }
        }
    }
}
