/*
 * Holds a named-pipe server stream with its reader, writer and listening thread, and closes them
 * on disposal. Static helpers wrap disposing, write checks, connection checks, client connects and
 * thread starts; each acts only when key XOR salt equals a fixed constant, otherwise doing nothing
 * or returning false.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Security.AccessControl;

namespace Welsavex.Communications
{
    public class PipeServerConnection : IDisposable
    {
        /// <summary>
        /// Public and null until set elsewhere; CloseStreams closes the stream fields and resets
        /// them to null.
        /// </summary>
        public NamedPipeServerStream pipeServer = null;
        public StreamReader streamReader = null;
        public StreamWriter streamWriter = null;
        public System.Threading.Thread listenThread = null;

        internal sealed class PipeServerHelpers
        {
            internal static void DisposeStream<T0>(T0 stream, char salt, int key) where T0 : Stream
            {
                switch ((key ^ salt) - 8)
                {
                    case 0:
                        stream.Dispose();
                        break;
                }
            }
            internal static bool CanWrite<T0>(T0 stream, char salt, char key) where T0 : Stream
            {
                // Any pair whose XOR is not 113 reports false, even for a writable stream.
                switch ((key ^ salt) - 113)
                {
                    case 0:
                        return stream.CanWrite;
                    default:
                        return false;
                }
            }
            // Hidden string (the pipe server's machine name): not decoded, so it is null.
            internal static string I(int key, int salt, string text)
            {
                return null;
            }
        }

        internal static bool IsConnected<T0>(T0 pipe, int key, int salt) where T0 : PipeStream
        {
            // Any pair whose XOR is not 23 reads as disconnected.
            switch ((key ^ salt) - 23)
            {
                case 0:
                    return pipe.IsConnected;
                default:
                    return false;
            }
        }

        internal static void Connect<T0>(T0 pipe, char salt, int key) where T0 : class
        {
            switch ((key ^ salt) - 88)
            {
                case 0:
                    ((NamedPipeClientStream)(object)pipe).Connect();
                    break;
            }
        }

        internal static void StartThread<T0, T1>(T1 thread, T0 data, int key, int salt) where T1 : class
        {
            switch ((key ^ salt) - 112)
            {
                case 0:
                    ((System.Threading.Thread)(object)thread).Start(data);
                    break;
            }
        }

        public void CloseStreams()
        {
            // Each field gets its own try, so one failure still lets the others close, and errors
            // are dropped. A field is nulled only after its Close returns.
            try
            {
                if (pipeServer != null)
                {
                    pipeServer.Close();
                    pipeServer = null;
                }
            }
            catch (Exception e)
            {
            }

            try
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                    streamReader = null;
                }
            }
            catch (Exception e)
            {
            }

            try
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter = null;
                }
            }
            catch (Exception e)
            {
            }
        }

        public void Dispose()
        {
            // Shares CloseStreams' behaviour, so a repeated call skips fields already nulled.
            this.CloseStreams();
        }
    }
}
