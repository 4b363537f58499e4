/*
 * Holds one pre-processing set's number, attempt count and outcome, along with a list of Results
 * that starts empty.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

using Welsavex.OCR.Definitions;
using Welsavex.Ocr;

namespace Welsavex.OCR.Manager
{
    internal class PreProcessingOptionSet
    {
        internal List<Results> Results;

        private int _setId;

        private int _attempt;

        /// <summary>
        /// Uses OcrStatusEnum, the same status type the Controller uses for page files.
        /// </summary>
        private OcrStatusEnum _outcome;

        internal int SetID
        {
            get { return _setId; }
            set { _setId = value; }
        }

        internal int Attempt
        {
            get { return _attempt; }
            set { _attempt = value; }
        }

        internal OcrStatusEnum Outcome
        {
            get { return _outcome; }
            set { _outcome = value; }
        }

        internal PreProcessingOptionSet()
        {
            Results = new List<Results>();
        }
    }
}
