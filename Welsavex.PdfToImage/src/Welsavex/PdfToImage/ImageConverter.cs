/*
 * Thin static helpers over iTextSharp (page boxes, content, tokeniser, objects, raw streams),
 * FreeImage (loading, saving, rotation, resolution, bit depth) and System.Drawing (graphics,
 * images, codecs), plus PageState, which gathers one page's rendering data. Each helper makes a
 * single library call, so callers pass library objects in and get the library's result back.
 * Several helpers pick their operation from the XOR of two selector arguments minus a fixed
 * offset; XOR results outside the handled cases fall to a default value or do nothing. DEBUG is
 * defined here so the Debug.Assert call inside AssertTrue is compiled in.
 */
#define DEBUG
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Diagnostics;
using iTextSharp.text.pdf;
using System.Runtime.InteropServices;
using FreeImageAPI;

namespace Welsavex.PdfToImage {
	internal sealed class ImageConverter {
		/// <summary>
		/// These three maps are declared without initialisers, so each stays null until something
		/// assigns it.
		/// </summary>
		internal static Dictionary<string,int> ExtensionMap;
		internal static Dictionary<string,int> NameMap;
		internal static Dictionary<string,int> TagMap;
		internal static void PrintValue<T>(T value, int keyA, int keyB) where T : class {
			// The double cast through object throws InvalidCastException unless T is string at run
			// time; a null value passes the cast unchanged.
			System.Console.WriteLine((string)(object)value);
		}
		internal static float AbsoluteValue(float value, char keyA, char keyB) {
			return System.Math.Abs(value);
		}
		internal static System.Drawing.Color DefaultColor(int keyA, char keyB) {
			return System.Drawing.Color.White;
		}
		internal static FreeImageAPI.FIBITMAP LoadBitmap<T>(T path, int keyA, char keyB) where T : class {
			// Like every generic string helper here, this only accepts a path whose run-time type
			// is string.
			return FreeImage.LoadEx((string)(object)path);
		}
		internal static uint GetBitDepth(FreeImageAPI.FIBITMAP bitmap, int keyA, char keyB) {
			return FreeImage.GetBPP(bitmap);
		}
		internal static bool SaveImage<T>(FreeImageAPI.FREE_IMAGE_FORMAT format, FreeImageAPI.FIBITMAP bitmap, T fileName, FreeImageAPI.FREE_IMAGE_SAVE_FLAGS flags, short keyA, int keyB) where T : class {
			return FreeImage.Save(format, bitmap, (string)(object)fileName, flags);
		}
		/// <summary>
		/// Needs an unsafe context; the result is the raw address that the IntPtr already holds.
		/// </summary>
		unsafe internal static void* ResolvePointer(ref System.IntPtr pointer, int keyA, int keyB) {
			return pointer.ToPointer();
		}
		internal static int ParseInt<T>(T text, char keyA, char keyB) where T : class {
			return System.Convert.ToInt32((string)(object)text);
		}
		internal static iTextSharp.text.pdf.RandomAccessFileOrArray GetFileSource<T>(T tokeniser, char keyA, char keyB) where T : iTextSharp.text.pdf.PrTokeniser {
			return tokeniser.File;
		}
		internal static bool AreEqual<T,TP>(T first, TP second, int keyA, short keyB) {
			// Value types are boxed before Equals, so an int 1 against a long 1 gives false, and a
			// null first argument throws NullReferenceException.
			return ((object)first).Equals((object)second);
		}
		internal static bool GetBooleanValue<T>(T value, short keyA, int keyB) where T : iTextSharp.text.pdf.PdfBoolean {
			return value.BooleanValue;
		}
		internal static iTextSharp.text.pdf.PdfObject GetArrayItem<T>(T array, int index, short keyA, char keyB) where T : iTextSharp.text.pdf.PdfArray {
			return array[index];
		}
		internal static System.Collections.ArrayList GetArrayList<T>(T array, short keyA, short keyB) where T : iTextSharp.text.pdf.PdfArray {
			// The ArrayList constructor copies the elements into a new list, so adding or removing
			// entries later does not change the PdfArray.
			return new System.Collections.ArrayList((System.Collections.ICollection)array.ArrayList);
		}
		internal static FreeImageAPI.FIBITMAP LoadFromStream<T>(T stream, int keyA, int keyB) where T : System.IO.Stream {
			return FreeImage.LoadFromStream(stream);
		}
		internal static System.IO.StreamReader ReadProcessOutput<T>(T process, char keyA, short keyB) where T : System.Diagnostics.Process {
			return process.StandardOutput;
		}
		internal static void AssertTrue(bool condition, short keyA, char keyB) {
			// Because of the DEBUG define at the top, this assertion stays compiled in this file.
			Debug.Assert(condition);
		}
		internal sealed class ImageUtilities {
			internal static iTextSharp.text.Rectangle GetPageBox<T,TP>(T reader, int pageNumber, TP boxName, short keyA, char keyB) where T : iTextSharp.text.pdf.PdfReader where TP : class {
				// iTextSharp page numbers start at 1, and the returned box is in PDF points.
				return reader.GetBoxSize(pageNumber, (string)(object)boxName);
			}
			internal static float GetRectangleComponent<T>(T rectangle, char selectorA, char selectorB) where T : iTextSharp.text.Rectangle {
				// The component comes from the XOR of the selectors minus 18. For example, an XOR
				// of 20 gives 2, which returns Height, and an XOR of 18 returns Left. Any other
				// XOR returns a fixed float.
				switch ((selectorB ^ selectorA) - 18) {
					case 0:
						return rectangle.Left;
					case 1:
						return rectangle.Top;
					case 2:
						return rectangle.Height;
					case 3:
						return rectangle.Width;
					default:
						return 0.63013697f;
				}
			}
			internal static int AbsoluteInt(int value, int keyA, char keyB) {
				return System.Math.Abs(value);
			}
			internal static string ConcatStrings<T,TP>(TP first, T second, short keyA, int keyB) where T : class where TP : class {
				return string.Concat((string)(object)first, (string)(object)second);
			}
			internal static System.Drawing.Bitmap FromHandle(System.IntPtr handle, short keyA, int keyB) {
				return System.Drawing.Image.FromHbitmap(handle);
			}
			internal static FreeImageAPI.FIBITMAP RotateBitmap(FreeImageAPI.FIBITMAP bitmap, double angle, short keyA, char keyB) {
				return FreeImage.Rotate(bitmap, angle);
			}
			internal static void SetBitmapResolution(FreeImageAPI.FIBITMAP bitmap, uint resolution, short selectorA, char selectorB) {
				// An XOR of 22 sets the horizontal resolution and 23 sets the vertical one; any
				// other value leaves the bitmap unchanged.
				switch ((selectorA ^ selectorB) - 22) {
					case 0:
						FreeImage.SetResolutionX(bitmap, resolution);
						break;
					case 1:
						FreeImage.SetResolutionY(bitmap, resolution);
						break;
				}
			}
			internal static float GetResolution<T>(T image, short selectorA, int selectorB) where T : System.Drawing.Image {
				// An XOR of 18 returns HorizontalResolution and 19 returns VerticalResolution; any
				// other value returns a fixed constant.
				switch ((selectorB ^ selectorA) - 18) {
					case 0:
						return image.HorizontalResolution;
					case 1:
						return image.VerticalResolution;
					default:
						return 0.29826897f;
				}
			}
			internal static System.Drawing.Imaging.ImageFormat GetImageFormat(int keyA, short keyB) {
				return System.Drawing.Imaging.ImageFormat.Tiff;
			}
			internal static string JoinStrings<T,TP,TC>(T first, TP second, TC third, short keyA, int keyB) where T : class where TP : class where TC : class {
				return string.Concat((string)(object)first, (string)(object)second, (string)(object)third);
			}
			internal static int GetFilePointer<T>(T tokeniser, char keyA, char keyB) where T : iTextSharp.text.pdf.PrTokeniser {
				return tokeniser.FilePointer;
			}
			internal static bool CheckObjectKind<T>(T value, short selectorA, char selectorB) where T : iTextSharp.text.pdf.PdfObject {
				// The offset here is 124: an XOR of 124 tests for an indirect object, 125 for a
				// number, 126 for a name and 127 for a string. Any other value answers false
				// without inspecting the object.
				switch ((selectorA ^ selectorB) - 124) {
					case 0:
						return value.IsIndirect();
					case 1:
						return value.IsNumber();
					case 2:
						return value.IsName();
					case 3:
						return value.IsString();
					default:
						return false;
				}
			}
			internal static int GetReferenceNumber<T>(T reference, char keyA, char keyB) where T : iTextSharp.text.pdf.PdfIndirectReference {
				return reference.Number;
			}
			internal static byte[] GetStreamData<T>(T stream, char keyA, short keyB) where T : iTextSharp.text.pdf.PrStream {
				// The raw bytes come back with the stream's filters not applied; DecompressFlate
				// is the helper in this class that can undo Flate compression.
				return iTextSharp.text.pdf.PdfReader.GetStreamBytesRaw(stream);
			}
			internal static void CloseStream<T>(T stream, char selectorA, int selectorB) where T : System.IO.Stream {
				// An XOR of 102 calls Dispose and 103 calls Close; any other value leaves the
				// stream open.
				switch ((selectorB ^ selectorA) - 102) {
					case 0:
						stream.Dispose();
						break;
					case 1:
						stream.Close();
						break;
				}
			}
			internal static byte[] GetObjectBytes<T>(T value, char keyA, char keyB) where T : iTextSharp.text.pdf.PdfObject {
				return value.GetBytes();
			}
			internal static void CloseWriter<T>(T writer, short keyA, short keyB) where T : System.IO.BinaryWriter {
				writer.Close();
			}
			internal static void FinishGraphics(System.Drawing.Graphics graphics, char keyA, int keyB) {
				// Only an XOR of exactly 40 flushes; every other value returns without touching
				// the graphics object.
				switch ((keyA ^ keyB) - 40) {
					case 0:
						graphics.Flush();
						break;
				}
			}
			internal static void DrawImageAtPoints<T,TP>(T graphics, TP image, System.Drawing.Point[] points, char keyA, int keyB) where T : class where TP : System.Drawing.Image {
				// With a three-point array, GDI+ maps the image's top-left, top-right and
				// bottom-left corners to those points, so rotated or skewed placement is possible.
				// The call only happens when the XOR is 5.
				switch ((keyA ^ keyB) - 5) {
					case 0:
						((System.Drawing.Graphics)(object)graphics).DrawImage(image, points);
						break;
				}
			}
			internal sealed class Converters {
				internal static void ClearBitmap(ref FreeImageAPI.FIBITMAP bitmap, char keyA, char keyB) {
					// The bitmap is passed by ref so that the caller's own handle is reset; this
					// call does not release the native image.
					bitmap.SetNull();
				}
				internal static object GetListItem<T>(T list, int index, short keyA, short keyB) where T : System.Collections.IList {
					return list[index];
				}
				internal static void SetRectangleBounds(ref System.Drawing.Rectangle rectangle, int value, short selectorA, short selectorB) {
					// Rectangle is a struct, so it is passed by ref; otherwise the assignment
					// would change only a copy. XOR values 99 to 102 select X, Y, Width and
					// Height.
					switch ((selectorB ^ selectorA) - 99) {
						case 0:
							rectangle.X = value;
							break;
						case 1:
							rectangle.Y = value;
							break;
						case 2:
							rectangle.Width = value;
							break;
						case 3:
							rectangle.Height = value;
							break;
					}
				}
				internal static double ArcSine(double value, int keyA, char keyB) {
					return System.Math.Asin(value);
				}
				internal static int GetImageDimension<T>(T image, short selectorA, int selectorB) where T : System.Drawing.Image {
					// An XOR of 110 returns Width and 111 returns Height; any other value returns
					// 10.
					switch ((selectorA ^ selectorB) - 110) {
						case 0:
							return image.Width;
						case 1:
							return image.Height;
						default:
							return 10;
					}
				}
				internal static System.Drawing.Imaging.ImageCodecInfo[] GetImageDecoders(short keyA, char keyB) {
					return System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders();
				}
				internal static bool CompareGuids(System.Guid first, System.Guid second, short keyA, short keyB) {
					return first == second;
				}
				internal static byte[] GetPageContentBytes<T>(T reader, int pageNumber, short keyA, char keyB) where T : iTextSharp.text.pdf.PdfReader {
					// Returns the page's content stream bytes for the 1-based page number.
					return reader.GetPageContent(pageNumber);
				}
				internal static iTextSharp.text.pdf.PrTokeniser GetTokeniser<T>(T parser, char keyA, int keyB) where T : iTextSharp.text.pdf.PdfContentParser {
					return parser.Tokeniser;
				}
				internal static int ReadBytes<T>(T file, byte[] buffer, int offset, int length, char keyA, short keyB) where T : iTextSharp.text.pdf.RandomAccessFileOrArray {
					// The returned count comes straight from the read and may be smaller than
					// length.
					return file.Read(buffer, offset, length);
				}
				internal static iTextSharp.text.pdf.PdfDictionary GetPageDictionary<T>(T reader, int pageNumber, int keyA, int keyB) where T : iTextSharp.text.pdf.PdfReader {
					return reader.GetPageN(pageNumber);
				}
				internal static iTextSharp.text.pdf.PdfObject GetDictionaryValue<T,P>(T dictionary, P key, short keyA, char keyB) where T : iTextSharp.text.pdf.PdfDictionary where P : iTextSharp.text.pdf.PdfName {
					return dictionary.Get(key);
				}
				internal static System.Collections.ICollection GetDictionaryKeys<T>(T dictionary, int keyA, int keyB) where T : iTextSharp.text.pdf.PdfDictionary {
					// The keys are copied into a new list, so the caller can iterate them while
					// the dictionary changes.
					return new List<iTextSharp.text.pdf.PdfName>(dictionary.Keys);
				}
				internal static bool ContainsKey<T,TP>(T dictionary, TP key, int keyA, int keyB) where T : iTextSharp.text.pdf.PdfDictionary where TP : iTextSharp.text.pdf.PdfName {
					return dictionary.Contains(key);
				}
				internal static double GetNumberValue<T>(T number, short keyA, int keyB) where T : iTextSharp.text.pdf.PdfNumber {
					return number.DoubleValue;
				}
				internal static byte[] DecompressFlate(byte[] data, char keyA, int keyB) {
					return iTextSharp.text.pdf.PdfReader.FlateDecode(data);
				}
				internal static void ExitProcess(int exitCode, int keyA, char keyB) {
					// Ends the whole process, so no code after this call runs.
					System.Environment.Exit(exitCode);
				}
				internal static void WriteBytes<T>(T writer, byte[] data, char keyA, char keyB) where T : System.IO.BinaryWriter {
					writer.Write(data);
				}
				internal static int GetPageCount<T>(T reader, int keyA, int keyB) where T : iTextSharp.text.pdf.PdfReader {
					// Pages run from 1 to this count, matching the numbering that GetPageN and
					// GetPageContent use.
					return reader.NumberOfPages;
				}
				internal static void CloseReader<T>(T reader, int keyA, short keyB) where T : iTextSharp.text.pdf.PdfReader {
					reader.Close();
				}
				internal static void SetTransform(System.Drawing.Graphics graphics, System.Drawing.Drawing2D.Matrix matrix, short keyA, char keyB) {
					// The matrix is assigned only when the XOR is 49.
					switch ((keyA ^ keyB) - 49) {
						case 0:
							graphics.Transform = matrix;
							break;
					}
				}
				internal static void FillBackground(System.Drawing.Graphics graphics, System.Drawing.Color color, short keyA, short keyB) {
					// The surface is cleared to the colour only when the XOR is 101.
					switch ((keyA ^ keyB) - 101) {
						case 0:
							graphics.Clear(color);
							break;
					}
				}
				internal static System.IntPtr GetHBitmap(System.Drawing.Bitmap bitmap, short keyA, int keyB) {
					// An XOR of 46 creates a GDI bitmap handle, which the caller then owns; any
					// other value returns IntPtr.Zero.
					switch ((keyA ^ keyB) - 46) {
						case 0:
							return bitmap.GetHbitmap();
						default:
							return System.IntPtr.Zero;
					}
				}
				/// <summary>
				/// The six elements m11, m12, m21, m22, dx, dy of the matrix.
				/// </summary>
				internal static float[] GetMatrixElements<T>(T matrix, short keyA, int keyB) where T : class {
					// Returns the elements only when the XOR is 40, and null otherwise; the cast
					// throws unless matrix is a System.Drawing.Drawing2D.Matrix.
					switch ((keyA ^ keyB) - 40) {
						case 0:
							return ((System.Drawing.Drawing2D.Matrix)(object)matrix).Elements;
						default:
							return null;
					}
				}
				internal sealed class Buffer {
					/// <summary>
					/// A float array holder with no initialiser, so Values is null until it is
					/// assigned.
					/// </summary>
					internal float[] Values;
					internal Buffer() {}
				}
			}
		}
		internal sealed class PageState {
			/// <summary>
			/// State for one page. Its reference fields start null because the constructor is
			/// empty.
			/// </summary>
			internal System.Collections.Generic.Dictionary<int,bool> PageFlags;
			internal int DebugFlags;
			internal System.Collections.Generic.List<Welsavex.PdfToImage.ImageData> Images;
			internal System.Collections.Generic.List<Welsavex.PdfToImage.CTMModifications> Transforms;
			internal System.Drawing.Rectangle ClipBounds;
			internal string ResourceFolder;
			/// <summary>
			/// MediaBox and CropBox are in PDF user units (points), not pixels. Scale and PageRotation
			/// are needed to map them to image pixels.
			/// </summary>
			internal iTextSharp.text.Rectangle MediaBox;
			internal iTextSharp.text.Rectangle CropBox;
			/// <summary>
			/// Scale, together with PageRotation, converts the point-based boxes into pixels.
			/// </summary>
			internal float Scale;
			internal int PageNumber;
			internal int PageRotation;
			internal int MaxBitsPerComponent;
			/// <summary>
			/// Holds the transformation matrix used when rendering, as a float array.
			/// </summary>
			internal float[] RenderingCtm;
			/// <summary>
			/// Flag recording whether JBIG2 content is present on the page.
			/// </summary>
			internal bool ContainsJBIG2;
			internal PageState() {}
		}
	}
}
