using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using Welsavex.OCR.Definitions.Interfaces;

namespace Welsavex.OCR.TxtHandler
{
    #region Class TxtWriter

    public class TxtWriter : IFileWriter
    {
        public int Debug
        {
            get { return _dbgDebugInfo; }
            set { _dbgDebugInfo = value; }
        }

        public void CreateDocument(string outputFilePath)
        {
            _strOutputPath = outputFilePath as string;
        }

        /// <summary>
        /// The whole page file is read into memory and held until CloseDocument.
        /// </summary>
        public void AddPage(string pageFilePath)
        {
            Object objO;

            using (StreamReader objReader = new StreamReader(pageFilePath))
            {
                objO = objReader.ReadToEnd();
                objReader.Close();
            }

            // Pages are appended with no separator, so the last line of one page runs into the
            // first line of the next unless the page file ends with a newline.
            _strbPages.Append(objO as string);
        }

        public void CloseDocument()
        {
            try
            {
                {
                    // An empty path from the constructor makes the StreamWriter throw, which the
                    // catch below passes on to the caller.
                    using (IDisposable objIDisposable = new StreamWriter(_strOutputPath) as IDisposable)
                    {
                        try
                        {
                            (objIDisposable as StreamWriter).Write(_strbPages.ToString());
                            (objIDisposable as StreamWriter).Flush();
                            (objIDisposable as StreamWriter).Close();
                        }
                        finally
                        {
                            if ((objIDisposable as StreamWriter) != null) (objIDisposable as StreamWriter).Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only bit value 8 of Debug turns on printing. The exception is then passed on, so
                // a failed write always reaches the caller.
                if ((Debug & 8) > 0)
                    Console.WriteLine((ex as Exception).StackTrace);
                throw;
            }
        }

        public TxtWriter()
        {
            _strOutputPath = "" as string;
            _strbPages = new StringBuilder();
            _dbgDebugInfo = 0;
        }

        private StringBuilder _strbPages;
        private string _strOutputPath;
        private int _dbgDebugInfo;
    }
    #endregion
}
