/*
 * Turns one encoded PDF image stream into image bytes by passing it through external programs.
 * DecodeStreamBytes walks the image dictionary and fills local decoding settings from its Decode,
 * DecodeParms, Width, Height and other entries. It then writes the stream bytes to a file next to
 * tempFile, runs a program from ResourceFolder with a command built from those settings, and reads
 * that program's output file back. RunConverter runs a second program from ResourceFolder with an
 * overlay name, a column count and a page count, and reports whether it exited with code 0. Both
 * methods check bit 16384 of renderOptions.DebugFlags, which makes a failure end the whole process
 * with exit code -2 instead of returning.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Welsavex.OCR.Definitions.Interfaces;
using FreeImageAPI;
using iTextSharp.text;
using iTextSharp.text.pdf;


using System.Diagnostics.CodeAnalysis;
namespace Welsavex.PdfToImage
{
    public partial class Generator : IDisposable, IPdfToImage 
    {
        /// <summary>
        /// Returns the bytes the external program writes, or null when that program exits nonzero
        /// or its output file cannot be read. The settings gathered from pageDic only affect the
        /// command line; decodedBytes is written out unchanged.
        /// </summary>
        private byte[] DecodeStreamBytes(PdfStream pdfStream, byte[] decodedBytes, PdfDictionary pageDic, string tempFile, int decodeParmsIndex)
        {
            var height = 0;
            var width = 0;
            var bits = 0;
            // These defaults follow the PDF CCITTFaxDecode defaults, with K 0, EndOfBlock true and
            // the other flags false, so entries missing from DecodeParms keep them.
            var k = 0;//CCITT
            var length = 0;
            var planes = 1;
            var rows = 0;
            var columns = 0;
            bool blackIs1 = false, invertDecode = false, endOfBlock = true;
            bool endOfLine = false, encodedByteAlign = false;
            string filter = null;
            byte[] img = null;
            try
            {
                // Each dictionary key is turned to text and looked up in NameMap, and the number
                // it maps to picks the switch case below; keys that give null text or have no map
                // entry are skipped.
                foreach (PdfName key in pageDic.Keys)
                {
                    string keyName = BitmapUtilities.ToText(key, 'ͬ', 815);
                    if (keyName == null)
                        continue;

                    // NameMap is static and is built only on the first key seen, then reused by
                    // this and every later call; each table string maps to one case number of the
                    // switch.
                    if (ImageConverter.NameMap == null)
                    {
                        var names = new Dictionary<string, int>(9);
                        names.Add(BitmapUtilities.ResolveTableString('-', 1985802963, null, 4), 0);
                        names.Add(BitmapUtilities.ResolveTableString('e', 1985802949, null, 8), 1);
                        names.Add(BitmapUtilities.ResolveTableString('\u000E', 1985803042, null, 1), 2);
                        names.Add(BitmapUtilities.ResolveTableString('J', 1985803014, null, 6), 3);
                        names.Add(BitmapUtilities.ResolveTableString('\u009D', 1985802677, null, 2), 4);
                        names.Add(BitmapUtilities.ResolveTableString('J', 1985803037, null, 5), 5);
                        names.Add(BitmapUtilities.ResolveTableString('\u0089', 1985802668, null, 6), 6);
                        names.Add(BitmapUtilities.ResolveTableString('à', 1985802657, null, 1), 7);
                        names.Add(BitmapUtilities.ResolveTableString('Ä', 1985803017, null, 7), 8);
                        ImageConverter.NameMap = names;
                    }

                    int keyIndex;
                    if (!ImageConverter.NameMap.TryGetValue(keyName, out keyIndex))
                        continue;

                    switch (keyIndex)
                    {
                        case 0:
                            PdfArray array = pageDic.GetAsArray(PdfName.Decode);
                            // The Decode pair is read as numbers only when CheckObjectKind accepts
                            // both of its first two entries; otherwise invertDecode keeps its
                            // false default.
                            if (array != null && array.Size > 0
                                && ImageConverter.ImageUtilities.CheckObjectKind(array[0], 54, 'K')
                                && ImageConverter.ImageUtilities.CheckObjectKind(array[1], 624, 'ȍ'))
                            {
                                double upper = ((PdfNumber)array[0]).DoubleValue;
                                double lower = ((PdfNumber)array[1]).DoubleValue;
                                // Inversion is only taken when the first Decode entry exceeds the
                                // second and tempFile fails the check, so a Decode of [1 0] inverts
                                // while [0 1] does not.
                                if (upper > lower && !BitmapUtilities.StringMatches(tempFile, BitmapUtilities.ResolveTableString('¾', 1985802646, null, 0), 588, 527))
                                    invertDecode = true;
                            }
                            break;

                        case 1:
                            PdfDictionary decParms = null;
                            // The text form of the DecodeParms entry is matched against table
                            // strings to tell an array, a direct dictionary, or some other object
                            // apart, and each shape is unwrapped in its own way.
                            string parms = BitmapUtilities.ToText(pageDic.Get(PdfName.Decodeparms), '^', 29);
                            if (BitmapUtilities.StringMatches(parms, BitmapUtilities.ResolveTableString('\0', 1985802873, null, 8), 636, 574))
                            {
                                // When DecodeParms is an array, the entry is chosen by decodeParmsIndex,
                                // so decodeParmsIndex must be a valid index into that array or the indexer
                                // throws.
                                decParms = (PdfDictionary)((PdfArray)pageDic.Get(PdfName.Decodeparms)).ArrayList[decodeParmsIndex];
                            }
                            else if (BitmapUtilities.StringMatches(parms, BitmapUtilities.ResolveTableString('»', 1985802637, null, 3), 119, 53))
                            {
                                // PdfReader.GetPdfObject resolves an indirect reference to the
                                // object it points to, so a DecodeParms given by reference is
                                // still read as a dictionary.
                                decParms = (PdfDictionary)PdfReader.GetPdfObject(pageDic.Get(PdfName.Decodeparms));
                            }
                            else
                            {
                                PdfObject obj = pageDic.Get(PdfName.Decodeparms);
                                if (ImageConverter.ImageUtilities.CheckObjectKind(obj, 243, '\u008F'))
                                    decParms = (PdfDictionary)PdfReader.GetPdfObject(obj);
                            }

                            // Without a usable DecodeParms dictionary, all CCITT settings keep
                            // their defaults.
                            if (decParms == null)
                                break;

                            foreach (PdfName parmKey in decParms.Keys)
                            {
                                string parmName = BitmapUtilities.ToText(parmKey, '˺', 697);
                                if (parmName == null)
                                    continue;

                                // TagMap is built lazily in the same way as NameMap and maps each
                                // DecodeParms key name to one of seven cases.
                                if (ImageConverter.TagMap == null)
                                {
                                    var tags = new Dictionary<string, int>(7);
                                    tags.Add(BitmapUtilities.ResolveTableString('A', 1985802624, null, 3), 0);
                                    tags.Add(BitmapUtilities.ResolveTableString('¯', 1985802603, null, 4), 1);
                                    tags.Add(BitmapUtilities.ResolveTableString('\u008D', 1985802598, null, 6), 2);
                                    tags.Add(BitmapUtilities.ResolveTableString('\u0097', 1985802579, null, 1), 3);
                                    tags.Add(BitmapUtilities.ResolveTableString('\u0089', 1985802567, null, 1), 4);
                                    tags.Add(BitmapUtilities.ResolveTableString('\u0097', 1985802558, null, 0), 5);
                                    tags.Add(BitmapUtilities.ResolveTableString('q', 1985802546, null, 7), 6);
                                    ImageConverter.TagMap = tags;
                                }

                                int parmIndex;
                                if (!ImageConverter.TagMap.TryGetValue(parmName, out parmIndex))
                                    continue;

                                switch (parmIndex)
                                {
                                    case 0:
                                        // The values are read without null checks, so each matched
                                        // entry must have the expected PDF type (boolean or
                                        // number) for its property read to succeed.
                                        encodedByteAlign = decParms.GetAsBoolean(PdfName.Encodedbytealign).BooleanValue;
                                        break;
                                    case 1:
                                        blackIs1 = decParms.GetAsBoolean(PdfName.Blackis1).BooleanValue;
                                        break;
                                    case 2:
                                        endOfBlock = decParms.GetAsBoolean(PdfName.Endofblock).BooleanValue;
                                        break;
                                    case 3:
                                        endOfLine = decParms.GetAsBoolean(PdfName.Endofline).BooleanValue;
                                        break;
                                    case 4:
                                        rows = decParms.GetAsNumber(PdfName.Rows).IntValue;
                                        break;
                                    case 5:
                                        columns = decParms.GetAsNumber(PdfName.Columns).IntValue;
                                        break;
                                    case 6:
                                        k = decParms.GetAsNumber(PdfName.K).IntValue;
                                        break;
                                }
                            }
                            break;

                        case 2:
                            // Width and Height go straight into the command and also feed the
                            // resolution calculation below.
                            width = pageDic.GetAsNumber(PdfName.Width).IntValue;
                            break;
                        case 3:
                            bits = pageDic.GetAsNumber(PdfName.Bitspercomponent).IntValue;
                            break;
                        case 5:
                            height = pageDic.GetAsNumber(PdfName.Height).IntValue;
                            break;
                        case 6:
                            filter = BitmapUtilities.ToText(pageDic.Get(PdfName.Filter), '̫', 872);
                            break;
                        case 7:
                            length = pageDic.GetAsNumber(PdfName.LENGTH).IntValue;
                            break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            // The compression code comes only from K. For example, K -1 gives 4, K 0 keeps 3, and
            // K 4 gives 2.
            var compression = 3;
            if (k < 0)
                compression = 4;
            else if (k != 0)
                compression = 2;

            // The raw encoded bytes are written beside tempFile first, because the converter reads
            // its input from disk and not from memory.
            WriteBytesToFile(decodedBytes, tempFile + BitmapUtilities.ResolveTableString('F', 1985802540, null, 2));

            // The horizontal value scales width by renderOptions.Scale, truncates it to int and
            // divides it by an int from GetRectangleValue on ClipBounds. For example, width 1700
            // at Scale 2.0 gives 3400, and dividing by 17 gives 200. A divisor of zero throws
            // DivideByZeroException.
            int xRes = (int)(width * renderOptions.Scale) / GetRectangleValue(ref renderOptions.ClipBounds, 135, 'ï');
            // The vertical value scales height by the resolution field, not by
            // renderOptions.Scale, and uses its own GetRectangleValue divisor; the integer
            // division truncates here as well.
            int yRes = (int)(height * resolution) / GetRectangleValue(ref renderOptions.ClipBounds, 121, '\u0010');

            // An inverting Decode flips the parsed BlackIs1 value. For example, BlackIs1 true with
            // Decode [1 0] is passed to the program as 0.
            if (invertDecode)
                blackIs1 = !blackIs1;

            // The command fills one format string with two file paths derived from tempFile, the
            // size, compression, planes, both resolutions and the four CCITT flags, with each flag
            // written as 1 or 0.
            var cmd = string.Format(BitmapUtilities.ResolveTableString('S', 1985802543, null, 6),
                tempFile + BitmapUtilities.ResolveTableString('¼', 1985802541, null, 3),
                tempFile + BitmapUtilities.ResolveTableString('¶', 1985802442, null, 7),
                width,
                height,
                compression,
                planes,
                xRes,
                yRes,
                blackIs1 ? 1 : 0,
                endOfBlock ? 1 : 0,
                encodedByteAlign ? 1 : 0,
                endOfLine ? 1 : 0);
            // A nonzero exit code returns img while it is still null, and the output file is not
            // read.
            if (RunProcess(ResourceFolder + BitmapUtilities.ResolveTableString('¤', 1985802433, null, 5), cmd) != 0)
                return img;

            try
            {
                // The output path uses a different suffix on tempFile from the input path, so the
                // program's result is read from its own file.
                img = File.ReadAllBytes(tempFile + BitmapUtilities.ResolveTableString('<', 1985802446, null, 3));
            }
            catch (Exception)
            {
                // Bit 16384 of DebugFlags turns a missing output file into a process exit with code
                // -2, so the caller never sees a null here when that bit is set.
                if ((renderOptions.DebugFlags & 16384) > 0)
                {
                    Environment.Exit(-2);
                }
                // When the debug bit is clear, a read failure is reported to the caller only as a
                // null result.
                img = null;
            }

            return img;
        }

        /// <summary>
        /// Returns true only when the converter exits with code 0; on any other code it returns
        /// false, or ends the process with -2 when DebugFlags bit 16384 is set.
        /// </summary>
        private bool RunConverter(string overlayName, int columns, int documentPages)
        {
            bool ret = false;

            var converter = ResourceFolder + BitmapUtilities.ResolveTableString('\u000E', 1985802387, null, 4);
            // Arguments alternate between a table string and the value that follows it, and
            // overlayName appears twice; JoinValues joins them into one argument string in this
            // order.
            var args = new object[]
            {
                BitmapUtilities.ResolveTableString('-', 1985802375, null, 1),
                overlayName,
                BitmapUtilities.ResolveTableString('\u009D', 1985802373, null, 4),
                overlayName,
                BitmapUtilities.ResolveTableString('Y', 1985802354, null, 0),
                columns,
                BitmapUtilities.ResolveTableString('È', 1985802338, null, 4),
                documentPages
            };
            if (RunProcess(converter, BitmapUtilities.JoinValues(args, '̎', 845)) == 0)
            {
                ret = true;
            }
            else if ((renderOptions.DebugFlags & 16384) > 0)
            {
                Environment.Exit(-2);
            }
            return ret;
        }
    }
}
