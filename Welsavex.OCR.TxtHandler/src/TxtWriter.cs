/*
 * Collects the text of page files in memory and writes it out as one text file. CreateDocument
 * records the output path, each AddPage reads a whole page file and appends its text, and
 * CloseDocument writes everything gathered to that path. Pages are joined with no separator, and
 * nothing reaches disk before CloseDocument.
 */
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
        /// <summary>
        /// Read by CloseDocument as bit flags.
        /// </summary>
        public int Debug
        {
            get { return _dbgDebugInfo; }
            set { _dbgDebugInfo = value; }
        }

        public void CreateDocument(string outputFilePath)
        {
            // Only stored: the path is not opened or checked until CloseDocument.
            _strOutputPath = outputFilePath;
        }

        public void AddPage(string pageFilePath)
        {
            string pageText;

            // The whole file is read before appending, so a missing or unreadable page throws here
            // and adds nothing to the builder.
            using (StreamReader objReader = new StreamReader(pageFilePath))
            {
                pageText = objReader.ReadToEnd();
                objReader.Close();
            }

            _strbPages.Append(pageText);
        }

        public void CloseDocument()
        {
            try
            {
                {
                    // An empty path from the constructor makes the StreamWriter throw, which the
                    // catch below passes on to the caller.
                    using (StreamWriter writer = new StreamWriter(_strOutputPath))
                    {
                        try
                        {
                            writer.Write(_strbPages.ToString());
                            writer.Flush();
                            writer.Close();
                        }
                        finally
                        {
                            if (writer != null) writer.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only bit value 8 of Debug turns on printing. The exception is then passed on, so
                // a failed write always reaches the caller.
                if ((Debug & 8) > 0)
                    Console.WriteLine(ex.StackTrace);
                throw;
            }
        }

        public TxtWriter()
        {
            _strOutputPath = "";
            _strbPages = new StringBuilder();
            _dbgDebugInfo = 0;
        }

        /// <summary>
        /// Holds every page's text in call order. CloseDocument does not clear it, so a later close
        /// writes the same text again, plus any pages added since.
        /// </summary>
        private StringBuilder _strbPages;
        private string _strOutputPath;
        private int _dbgDebugInfo;
    }
    #endregion
}
