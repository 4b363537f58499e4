/*
 * Holds an input path and an output path for one image pre-processing step. Both are set together
 * by the constructor and can be replaced afterwards.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

using Welsavex.OCR.Definitions;
using Welsavex.Ocr;

namespace Welsavex.OCR.Manager
{
    internal class ImagePreprocessFiles
    {
        private string _input;

        private string _output;

        internal string Input
        {
            get { return _input; }
            set { _input = value; }
        }

        internal string Output
        {
            get { return _output; }
            set { _output = value; }
        }
        internal ImagePreprocessFiles(
            string input,
            string output
        )
        {
            Input = input;
            Output = output;
        }
    }
}
