using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Security.AccessControl;

namespace Welsavex.Communications
{
    public class PipeServerConnection : IDisposable
    {
        public NamedPipeServerStream pipeServer = null;
        public StreamReader streamReader = null;
        public StreamWriter streamWriter = null;

        public void CloseStreams()
        {
            // Each close sits in its own try block, so an error from one still lets the others
            // close; every error is discarded.
            try
            {
                if (pipeServer != null)
                {
                    pipeServer.Close();
                    // Clearing the field makes a later call skip this stream, so calling this
                    // repeatedly is harmless.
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
            this.CloseStreams();
        }
    }
}
