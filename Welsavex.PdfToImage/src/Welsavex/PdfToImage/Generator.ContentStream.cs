/*
 * Reads a PDF page's content stream operator by operator through iTextSharp's PdfContentParser. As
 * it goes, it keeps the current transformation matrix, which is pushed by q, combined by cm and
 * popped by Q. When an image is drawn with Do, it stamps the image's entry in renderOptions.Images
 * with that matrix and its draw order. Text render mode 3 (invisible text) and rectangle operators
 * set per-page flags, and the invisible stretches can optionally be cut out of the stream. The
 * page's XObject dictionary is handed to CollectImages to build the image list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using Welsavex.OCR.Definitions.Interfaces;

using iTextSharp.text.pdf;

namespace Welsavex.PdfToImage
{
    public partial class Generator : IDisposable, IPdfToImage
    {   
        #region Element extraction (using iTextSharp)

        /// <summary>
        /// Processes the given page content stream object, removing hidden text if it's found.
        /// </summary>
        /// <param name="pageNumber"></param>
        public void ProcessPageContentStream(int pageNumber, bool removeHiddenText)
        {
            ContentState state = new ContentState();

            byte[] contentStreamBytes = pdfReader.GetPageContent(pageNumber);
            // The revised stream is assembled only from slices of the original bytes, so a buffer
            // of the original length is used; the exact-size copy is made at the end.
            byte[] tempBytes = new byte[contentStreamBytes.Length];

            bool inTr3Region = false;
            bool removedHidden = false;

            PdfContentParser parser = new PdfContentParser(new PrTokeniser(contentStreamBytes));

            List<PdfObject> operands = new List<PdfObject>();
            // The state shares the operands list itself, so state.IsNameMatch in the Do branch
            // sees whatever operands the latest Parse left there.
            state.Names = operands;
            string op = null;

            // Image modifications
            CTMModifications currentModifications = null;
            CTMModifications modifications = null;

            ImageData xobj = null;
            int order = 0;

            // Parse refills the list with an operation's operands followed by its operator, which
            // is why the operator is read from the last element; an empty list means the stream is
            // exhausted and ends the loop.
            parser.Parse(operands);

            int startTr3 = 0;
            int endTr3 = 0;
            int start1 = 0;
            int start2 = 0;

            int tempWrittenTo = 0;

            while (operands.Count > 0)
            {
                start1 = parser.Tokeniser.FilePointer;
                op = operands[operands.Count - 1].ToString();

                if (op == "Tm")
                {
                    // A Tm opens a candidate cut region, starting two bytes before the tokeniser
                    // position reached after reading the Tm.
                    startTr3 = start1 - 2;
                }

                if (op == "Tr")
                {
                    if (modifications == null)
                    {
                        modifications = new CTMModifications(renderOptions.RenderingCtm);
                    }

                    // Only operand 3, the PDF invisible render mode, switches the current state
                    // into a hidden region; any other mode switches it back out.
                    if (operands.Count > 1 && int.Parse(operands[0].ToString()) == 3)
                    {
                        // The removedHidden guard means MarkHiddenText runs at most once per
                        // stream.
                        if (!removedHidden)
                        {
                            MarkHiddenText();
                        }
                        removedHidden = true;
                        modifications.Tr3Region = true;
                    }
                    else
                    {
                        modifications.Tr3Region = false;
                    }
                }

                if (op == "re")
                {
                    // inTr3Region is never cleared, so it only acts as a once-only guard: the
                    // first re met outside a hidden state marks the page as having visible text.
                    if (!((inTr3Region) || ((modifications != null) && (modifications.Tr3Region))))
                    {
                        MarkVisibleText();
                        inTr3Region = true;
                    }

                    if (removeHiddenText)
                    {
                        // The cut region ends one byte past the re, clamped so it never runs
                        // beyond the stream.
                        endTr3 = Math.Min(parser.Tokeniser.FilePointer + 1, parser.Tokeniser.File.Length);

                        if (modifications == null)
                        {
                            modifications = new CTMModifications(renderOptions.RenderingCtm);
                        }

                        // For example, with start2 = 0, startTr3 = 40 and endTr3 = 90, bytes 0 to
                        // 39 are kept and tempWrittenTo becomes 40. The tokeniser then jumps to
                        // 90, so parsing resumes after the dropped bytes and start2 becomes 90.
                        if (modifications.Tr3Region && startTr3 >= start2 && startTr3 <= endTr3)
                        {
                            // Wind along the original content stream only taking the bits
                            // that we are interested in ...
                            parser.Tokeniser.File.Seek(start2);
                            parser.Tokeniser.File.Read(tempBytes, tempWrittenTo, startTr3 - start2);
                            tempWrittenTo += startTr3 - start2;
                            parser.Tokeniser.File.Seek(endTr3);
                            start2 = parser.Tokeniser.FilePointer;
                        }
                    }
                }

                // If no matrix has been set yet, the state is just replaced. Otherwise the current
                // state is recorded in renderOptions.Transforms and becomes the parent of a new
                // child state, which Q later returns to.
                if (op == "q")
                {
                    if ((modifications == null) || (modifications.TransformationMatrix == null))
                    {
                        modifications = new CTMModifications(renderOptions.RenderingCtm);
                    }
                    else
                    {
                        currentModifications = modifications;
                        renderOptions.Transforms.Add(currentModifications);
                        modifications = new CTMModifications(currentModifications);
                    }
                }
                else if (op == "cm" && operands.Count >= 7)
                {
                    // Six numeric operands plus the operator give seven entries; they are parsed
                    // culture-invariantly because PDF numbers always use a dot.
                    Matrix matrix = new Matrix(
                        float.Parse(operands[0].ToString(), CultureInfo.InvariantCulture),
                        float.Parse(operands[1].ToString(), CultureInfo.InvariantCulture),
                        float.Parse(operands[2].ToString(), CultureInfo.InvariantCulture),
                        float.Parse(operands[3].ToString(), CultureInfo.InvariantCulture),
                        float.Parse(operands[4].ToString(), CultureInfo.InvariantCulture),
                        float.Parse(operands[5].ToString(), CultureInfo.InvariantCulture));

                    if (modifications == null)
                    {
                        modifications = new CTMModifications();
                        modifications.TransformationMatrix = matrix;
                    }
                    else if (modifications.TransformationMatrix != null)
                    {
                        // System.Drawing's Multiply prepends by default, so the new matrix is
                        // applied before the existing one, matching how cm concatenates onto the
                        // CTM.
                        modifications.TransformationMatrix.Multiply(matrix);
                    }
                    else if (currentModifications == null)
                    {
                        modifications.TransformationMatrix = matrix;
                    }
                    else
                    {
                        // The parent's matrix is cloned so the parent keeps its own matrix when Q
                        // returns to it.
                        Matrix CM = currentModifications.TransformationMatrix.Clone();
                        CM.Multiply(matrix);

                        modifications.TransformationMatrix = CM;
                    }
                }
                else if (op == "Do")
                {
                    // Record the CTM on the image ...
                    xobj = renderOptions.Images.Find(state.IsNameMatch);
                    if (xobj != null)
                    {
                        // The draw order counts matched Do operations from zero in stream order.
                        xobj.drawOrder = order ++;
                        xobj.imageUsed = true;
                        // A state opened by q or Tr holds no matrix until a cm sets one; the
                        // image then keeps no transformation, as with no state at all.
                        if (modifications != null && modifications.TransformationMatrix != null)
                        {
                            // Record for the page ...
                            xobj.rawTransformations = new System.Drawing.Drawing2D.Matrix(modifications.TransformationMatrix.Elements[0], modifications.TransformationMatrix.Elements[1], modifications.TransformationMatrix.Elements[2], modifications.TransformationMatrix.Elements[3], modifications.TransformationMatrix.Elements[4], modifications.TransformationMatrix.Elements[5] );
                        }
                    }
                }
                else if (op == "Q")
                {
                    // Leaving a state always ends any hidden region. With no parent, a fresh empty
                    // state stands in, so a later cm starts from its own matrix alone.
                    modifications.Tr3Region = false;
                    if (modifications.Parent != null)
                    {
                        modifications = (CTMModifications)modifications.Parent;
                    }
                    else
                    {
                        modifications = new CTMModifications();
                    }
                }

                parser.Parse(operands);
            }

            if ((removedHidden) && (removeHiddenText))
            {
                // The tail from the last kept position to the end is appended. For example, with a
                // 200-byte stream, start2 = 90 and 40 bytes already kept, 110 more bytes are read,
                // for a total of 150.
                parser.Tokeniser.File.Seek(start2);
                parser.Tokeniser.File.Read(tempBytes, tempWrittenTo, parser.Tokeniser.File.Length - start2);

                parser.Tokeniser.File.Seek(endTr3);
                tempWrittenTo += parser.Tokeniser.File.Length - start2;

                // Create array of correct size ...
                byte[] revisedStream = new byte[tempWrittenTo];            
                Array.Copy(tempBytes, revisedStream, tempWrittenTo);

                // The page content is replaced only when a hidden region was found and removal was
                // requested; otherwise the stream is left unchanged.
                pdfReader.SetPageContent(pageNumber, revisedStream);
            }
        }

        private void MarkVisibleText()
        {
            // The flag is set only if the page number already exists as a key, so no new key is
            // added. The break leaves the loop before the enumeration would see the change to the
            // dictionary.
            foreach (KeyValuePair<int, bool> entry in pageFlags)
            {
                if (entry.Key == renderOptions.PageNumber)
                {
                    pageFlags[renderOptions.PageNumber] = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Like MarkVisibleText, this sets a flag only for a page key that already exists, but it
        /// writes to renderOptions.PageFlags rather than pageFlags.
        /// </summary>
        private void MarkHiddenText()
        {
            foreach (KeyValuePair<int, bool> entry in renderOptions.PageFlags)
            {
                if (entry.Key == renderOptions.PageNumber)
                {
                    renderOptions.PageFlags[renderOptions.PageNumber] = true;
                    break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Proceses all image XObject's and produces a list of images collected
        /// along wth some data about these images.
        /// </summary>
        /// <param name="pageNumber"></param>
        /// <param name="images"></param>
        /// <param name="pdfReader"></param>
        public void GetImagesFromPage(int pageNumber, List<ImageData> images, PdfReader pdfReader)
        {
            PdfDictionary pageDic;
            PdfObject xobject;
            PdfDictionary resources;            
            // This walks from the page dictionary to its Resources and then to the XObject entry,
            // using the pdfReader passed in rather than the class field.
            pageDic = pdfReader.GetPageN(pageNumber);
            resources = (PdfDictionary)pageDic.GetDirectObject(PdfName.Resources);
            xobject = (PdfDictionary)resources.GetDirectObject(PdfName.Xobject);

            // Pages whose XObject entry is absent add nothing, and the caller's images list is
            // left as it was.
            if ((xobject as PdfDictionary) != null)
            {
                CollectImages(xobject as PdfDictionary, pdfReader, images);
            }
        }        
    }
}
