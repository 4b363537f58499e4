/*
 * Collects the image XObjects reachable from a PDF resource dictionary into a list of ImageData,
 * loading each one into a FreeImage bitmap. It recurses through form and group XObjects and
 * through mask entries, and a shared visiting set ends any cycle. While it reads an image's
 * entries, it raises the shared DpiY and renderOptions.MaxBitsPerComponent values.
 * GetBitmapFromColorSpace turns one image stream into a bitmap, writing raw samples to a temporary
 * PNM file when it has to. ExtractStreamData and CopyPixelRow are smaller helpers for getting
 * stream bytes and placing pixel samples.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using iTextSharp.text.pdf;
using FreeImageAPI;
using Welsavex.OCR.Definitions;
using Welsavex.OCR.Definitions.Interfaces;
using System.Drawing.Imaging;


namespace Welsavex.PdfToImage
{
	public partial class Generator : IDisposable, IPdfToImage
	{
		/// <summary>
		/// Entry point that starts the recursion with an empty visiting set and appends what it
		/// finds to the caller's list.
		/// </summary>
		private void CollectImages(PdfDictionary dictionary, PdfReader pdfReader, List<ImageData> images)
		{
			CollectImages(dictionary, pdfReader, images, new HashSet<PdfDictionary>());
		}

		/// <summary>
		/// The visiting set holds only the dictionaries on the current recursion path, added on
		/// entry and removed on every exit, so a dictionary reached by two separate paths is
		/// searched twice but one that leads back to itself is not.
		/// </summary>
		private void CollectImages(PdfDictionary dictionary, PdfReader pdfReader, List<ImageData> images, HashSet<PdfDictionary> visiting)
		{
			// Add fails only when this dictionary is already on the path; return without removing
			// it, because the outer frame still owns that entry.
			if (!visiting.Add(dictionary))
				return;

			foreach (PdfName key in ImageConverter.ImageUtilities.Converters.GetDictionaryKeys(dictionary, 941, 1003))
			{
				PdfObject pdfObj = ImageConverter.ImageUtilities.Converters.GetDictionaryValue(dictionary, key, 222, '¡');

				// Only values that pass this kind check are resolved and cast to a dictionary
				// below; the rest are skipped.
				if (!ImageConverter.ImageUtilities.CheckObjectKind(pdfObj, 911, 'ϳ'))
					continue;

				PdfDictionary pdfDict = (PdfDictionary)ResolvePdfObject(pdfObj, 'Ȣ', 598);

				// an image with a soft mask cannot be composed: drop what was collected
				if (ImageConverter.ImageUtilities.Converters.ContainsKey(pdfDict, PdfName.Smask, 768, 870))
				{
					// This level returns at once after clearing, so the remaining keys of this
					// dictionary are not searched, and the images of the outer levels carry on.
					ClearImages();

					if ((renderOptions.DebugFlags & 256) > 0)
						ImageConverter.PrintValue(BitmapUtilities.ResolveTableString('¾', 1985803083, null, 6), 514, 611);

					visiting.Remove(dictionary);

					return;
				}

				// The subtype picks the branch: images are loaded, forms and groups are searched,
				// and any other subtype is ignored.
				PdfName pdfSubType = (PdfName)ResolvePdfObject(ImageConverter.ImageUtilities.Converters.GetDictionaryValue(pdfDict, PdfName.Subtype, 38, 'Y'), 'Ǘ', 419);

				if (ImageConverter.AreEqual(PdfName.Image, pdfSubType, 926, 989))
				{
					string keyText = BitmapUtilities.ToText(key, '\u034F', 780);

					string strImgId = BitmapUtilities.ToText(pdfObj, 'O', 12);

					// The key's '/' is replaced, so the temp file name is built from TempFolder,
					// the page index and this key, which gives each image on a page its own file.
					keyText = ReplaceInString(keyText, '/', ' ', 907, '\u0382');

					string strTempFile = BitmapUtilities.JoinValues(new object[]
					{
						TempFolder,
						BitmapUtilities.ResolveTableString('x', 1985803049, null, 6),
						pageIndex,
						BitmapUtilities.ResolveTableString('Z', 1985803045, null, 2),
						keyText
					}, '2', 113);

					FIBITMAP freeImage = GetBitmapFromColorSpace(pdfObj, pdfDict, pdfReader, strTempFile);

					// An empty bitmap, which GetBitmapFromColorSpace returns for formats it does
					// not handle, drops this image without adding anything.
					if (IsBitmapEmpty(ref freeImage, 769, 826))
						continue;

					var localImageData = new ImageData
					{
						imageID = strImgId,

						name = BitmapUtilities.ToText(key, 'ϓ', 912),

						fibitmap = freeImage
					};

					// Only the branch at the PdfReader.GetPdfObject call sets this, so it is still
					// null for any entry visited before that one in the dictionary's key order.
					PdfDictionary maskDict = null;

					foreach (PdfName entryKey in ImageConverter.ImageUtilities.Converters.GetDictionaryKeys(pdfDict, 1023, 953))
					{
						string entryName = BitmapUtilities.ToText(entryKey, '΄', 967);

						if (entryName == null)
							continue;

						if (entryName == BitmapUtilities.ResolveTableString('¿', 1985803047, null, 4))
						{
							localImageData.width = GetIntValue(BitmapUtilities.GetNumberEntry(pdfDict, PdfName.Width, 895, 890), 'm', 14);

							// The result is truncated to an int before the integer division; for
							// example, width 1000 at Scale 2.0 with a rectangle value of 4 gives
							// 2000 / 4 = 500, and DpiY only ever grows to the largest such result.
							int newWidth = (int)(localImageData.width * renderOptions.Scale) / GetRectangleValue(ref renderOptions.ClipBounds, 105, '\u0001');

							if (DpiY < newWidth)
								DpiY = newWidth;
						}
						else if (entryName == BitmapUtilities.ResolveTableString('ä', 1985803034, null, 2))
						{
							localImageData.height = GetIntValue(BitmapUtilities.GetNumberEntry(pdfDict, PdfName.Height, 478, 475), 'ʑ', 754);

							// This branch uses resolution, not Scale; for example, height 800 at
							// resolution 300 with a rectangle value of 100 gives 2400, which
							// becomes DpiY if it is larger.
							int newHeight = (int)(localImageData.height * resolution) / GetRectangleValue(ref renderOptions.ClipBounds, 316, 'ŕ');

							if (DpiY < newHeight)
								DpiY = newHeight;
						}
						else if (entryName == BitmapUtilities.ResolveTableString('ö', 1985803015, null, 7))
						{
							int bitsPerComponent = GetIntValue(BitmapUtilities.GetNumberEntry(pdfDict, PdfName.Bitspercomponent, 232, 237), '·', 212);

							// The mapped format is stored, but the raw count is what gets compared
							// with the maximum below.
							localImageData.bitsPerComponent = GetPixelFormat(bitsPerComponent);

							// MaxBitsPerComponent is raised to the highest bits per component seen and
							// never lowered here.
							if (bitsPerComponent > renderOptions.MaxBitsPerComponent)
							{
								renderOptions.MaxBitsPerComponent = bitsPerComponent;

								ImageConverter.PrintValue(ConcatStrings(BitmapUtilities.ResolveTableString('V', 1985802888, null, 2), bitsPerComponent, 19, '\u0007'), 1007, 910);
							}
						}
						else if (entryName == BitmapUtilities.ResolveTableString('Ó', 1985802982, null, 4))
						{
							localImageData.imageMask = ImageConverter.GetBooleanValue(GetBooleanEntry(pdfDict, PdfName.Imagemask, 445, 440), 535, 613);
						}
						else if (entryName == BitmapUtilities.ResolveTableString('0', 1985802960, null, 7))
						{
							PdfArray decodeArr = (PdfArray)BitmapUtilities.GetArrayEntry(pdfDict, PdfName.Decode, '\u0001', 97);

							// Both decode values are copied only when the array exists and its
							// first two items pass the kind check; otherwise decode keeps its
							// existing contents.
							if (decodeArr != null && GetObjectLength(decodeArr, 1001, 'ϡ') > 0
								&& ImageConverter.ImageUtilities.CheckObjectKind(ImageConverter.GetArrayItem(decodeArr, 0, 633, 'Ɇ'), 783, 'Ͳ')
								&& ImageConverter.ImageUtilities.CheckObjectKind(ImageConverter.GetArrayItem(decodeArr, 1, 559, 'Ȑ'), 977, 'ά'))
							{
								localImageData.decode[0] = ImageConverter.ImageUtilities.Converters.GetNumberValue((PdfNumber)ImageConverter.GetArrayItem(decodeArr, 0, 785, '̮'), 682, 755);

								localImageData.decode[1] = ImageConverter.ImageUtilities.Converters.GetNumberValue((PdfNumber)ImageConverter.GetArrayItem(decodeArr, 1, 85, 'j'), 77, 20);
							}
						}
						else if (entryName == BitmapUtilities.ResolveTableString('¤', 1985802922, null, 7))
						{
							PdfDictionary resolvedDict = (PdfDictionary)ResolvePdfObject(pdfObj, 'Ϳ', 779);

							if (resolvedDict != null)
							{
								localImageData.mask = pdfDict.Get(PdfName.Mask).ToString();

								// The recursion appends into the same list, so anything found here
								// comes before this image, which is added only after the loop.
								this.CollectImages(resolvedDict, pdfReader, images, visiting);
							}
						}
						else if (entryName == BitmapUtilities.ResolveTableString('\u0013', 1985802916, null, 1))
						{
							maskDict = (PdfDictionary)PdfReader.GetPdfObject(pdfObj);

							if (maskDict != null)
							{
								this.CollectImages(maskDict, pdfReader, images, visiting);
							}
						}
						else if (entryName == BitmapUtilities.ResolveTableString('¸', 1985802910, null, 4))
						{
							PdfObject SMaskObj = pdfDict.Get(PdfName.Smask);
							localImageData.sMask = SMaskObj.ToString();

							this.CollectImages(maskDict, pdfReader, images, visiting);
						}
					}

					// The image is added after all of its entries have been read and after any
					// nested images found through them.
					images.Add(localImageData);
				}
				else if (PdfName.Form.Equals(pdfSubType) || PdfName.Group.Equals(pdfSubType))
				{
					// Forms and groups are searched through the XObjects of their own resources,
					// with the same visiting set, so a cycle through them also ends.
					PdfDictionary formResources = pdfDict.GetAsDict(PdfName.Resources);
					// Each lookup stops at the first missing dictionary, so a form without
					// resources or without XObjects adds nothing.
					PdfDictionary formXObjects = formResources == null ? null : formResources.GetAsDict(PdfName.Xobject);
					if (formXObjects != null)
						this.CollectImages(formXObjects, pdfReader, images, visiting);
				}
			}

			visiting.Remove(dictionary);
		}

		/// <summary>
		/// Loads an image XObject into FreeImage by its filter and colour space: JPEG data as it is,
		/// CCITT data through DecodeStreamBytes, and 8-bit grey or RGB or 1-bit samples decoded by
		/// iTextSharp and written to tempFile as a PNM image. Other images give a null bitmap.
		/// </summary>
		private FIBITMAP GetBitmapFromColorSpace(PdfObject pdfObj, PdfDictionary pdfDict, PdfReader pdfReader, string tempFile)
		{
			PrStream stream = (PrStream)ResolvePdfObject(pdfObj, 'x', 12);
			string filter = Convert.ToString(pdfDict.Get(PdfName.Filter));
			// The filter is matched as text with Contains, so a filter array that includes
			// DCTDecode is also passed to FreeImage raw.
			if (filter.Contains(PdfName.Dctdecode.ToString()))
				return ImageConverter.LoadFromStream(new System.IO.MemoryStream(PdfReader.GetStreamBytesRaw(stream)), 0, 0);
			if (filter.Contains(PdfName.Ccittfaxdecode.ToString()))
			{
				byte[] decoded = DecodeStreamBytes(stream, PdfReader.GetStreamBytesRaw(stream), pdfDict, tempFile, 0);
				// A null result from the decoder becomes an empty bitmap, which CollectImages then
				// skips.
				return decoded == null ? new FIBITMAP() : ImageConverter.LoadFromStream(new System.IO.MemoryStream(decoded), 0, 0);
			}
			int bits = GetIntValue(pdfDict.GetAsNumber(PdfName.Bitspercomponent), 'b', 0);
			string colorSpace = Convert.ToString(PdfReader.GetPdfObject(pdfDict.Get(PdfName.Colorspace)));
			byte[] samples = PdfReader.GetStreamBytes(stream);
			string header;
			// For example, 8-bit DeviceRGB at 640 by 480 gives the header "P6\n640 480\n255\n";
			// 1-bit data leaves out the maxval line, because PBM has none.
			if (bits == 8 && colorSpace == PdfName.Devicergb.ToString())
				header = "P6";
			else if (bits == 8 && colorSpace == PdfName.Devicegray.ToString())
				header = "P5";
			else if (bits == 1)
			{
				// In PBM a set bit is black, in PDF a 0 sample is.
				header = "P4";
				// Every byte is inverted, padding bits included; PDF and PBM both pad each row to
				// a whole byte, so the row layout still matches.
				for (int i = 0; i < samples.Length; i++)
					samples[i] = (byte)~samples[i];
			}
			else
				return new FIBITMAP();
			header = string.Format("{0}\n{1} {2}\n{3}", header, GetIntValue(pdfDict.GetAsNumber(PdfName.Width), 'w', 0), GetIntValue(pdfDict.GetAsNumber(PdfName.Height), 'h', 0), bits == 1 ? "" : "255\n");
			var file = new System.IO.MemoryStream();
			// The header is ASCII only, so its byte count equals header.Length.
			file.Write(BitmapUtilities.EncodeToBytes(BitmapUtilities.GetAsciiEncoding(0, 'a'), header, 0, 0), 0, header.Length);
			file.Write(samples, 0, samples.Length);
			// FreeImage reads the PNM back from the temp file path; if the write fails, an empty
			// bitmap is returned instead.
			if (!WriteBytesToFile(file.ToArray(), tempFile))
				return new FIBITMAP();
			return BitmapUtilities.LoadBitmapFile(tempFile, FREE_IMAGE_LOAD_FLAGS.DEFAULT, 0, 0);
		}

		/// <summary>
		/// The filter text starts as a table string and is replaced by the Alternate entry's text
		/// when there is one; the data stays null unless the Filter entry's text contains the
		/// second table string, in which case the raw bytes are Flate-decoded.
		/// </summary>
		private void ExtractStreamData(PdfStream pdfStream, PdfReader pdfReader, out string strFilter, out byte[] strByte)
		{
			var filter = BitmapUtilities.ResolveTableString('\u001B', 1985802867, null, 1);
			var data = default(byte[]);

			if (pdfStream.Get(PdfName.Alternate) != null)
			{
				filter = pdfStream.Get(PdfName.Alternate).ToString();
			}

			if (pdfStream.Get(PdfName.Filter) != null)
			{
				var pdfFilters = pdfStream.Get(PdfName.Filter);

				if (pdfFilters.ToString().Contains(BitmapUtilities.ResolveTableString('\u0089', 1985802858, null, 2)))
				{
					data = PdfReader.GetStreamBytesRaw((PrStream)pdfStream);

					data = PdfReader.FlateDecode(data);
				}
			}

			strFilter = filter;

			strByte = data;
		}

		/// <summary>
		/// Writes exactly one pixel: any sample count other than 3 or 4 leaves bgr untouched, and
		/// the caller must give bgr room for 3 or 4 bytes.
		/// </summary>
		private unsafe void CopyPixelRow(byte* bgr, byte* pixelIndex, byte[] imageData, int samplesPerPixel)
		{
			// The byte at pixelIndex picks the pixel, and it is scaled by the sample count; for example 5
			// with 3 samples starts at byte 15.
			var pixelOffset = *pixelIndex * samplesPerPixel;

			// Three-sample input is written in reverse order, so the first sample lands at bgr +
			// 2, matching the blue-green-red layout of the bitmap. Four-sample input is written
			// the same way, with its fourth sample at bgr + 3.
			if (samplesPerPixel == 3)
			{
				*(bgr + 2) = imageData[pixelOffset++];

				*(bgr + 1) = imageData[pixelOffset++];

				*bgr = imageData[pixelOffset];
			}
			else if (samplesPerPixel == 4)
			{
				*bgr = imageData[pixelOffset + 2];

				*(bgr + 1) = imageData[pixelOffset + 1];

				*(bgr + 2) = imageData[pixelOffset];

				*(bgr + 3) = imageData[pixelOffset + 3];
			}
		}
	}
}
