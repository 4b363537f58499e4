// Stand-in for the FreeImage .NET wrapper (FreeImageAPI, FreeImage.NET), which no registry serves.
// Only the members the project calls; the work is done by Debian's libfreeimage3
// (libfreeimage.so.3) through P/Invoke. An HBITMAP here is what Mono's Bitmap.GetHbitmap() returns.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace FreeImageAPI
{
    public enum FREE_IMAGE_FORMAT
    {
        FIF_UNKNOWN = -1,
        FIF_BMP = 0,
        FIF_TIFF = 18
    }

    [Flags]
    public enum FREE_IMAGE_LOAD_FLAGS
    {
        DEFAULT = 0
    }

    [Flags]
    public enum FREE_IMAGE_SAVE_FLAGS
    {
        DEFAULT = 0,
        TIFF_CCITTFAX4 = 0x2000,
        TIFF_JPEG = 0x8000
    }

    /// <summary>
    /// Handle of a bitmap held by libfreeimage.
    /// </summary>
    public struct FIBITMAP
    {
        private IntPtr data;

        public bool IsNull
        {
            get { return data == IntPtr.Zero; }
        }

        public void SetNull()
        {
            data = IntPtr.Zero;
        }

        public static bool operator ==(FIBITMAP a, FIBITMAP b)
        {
            return a.data == b.data;
        }

        public static bool operator !=(FIBITMAP a, FIBITMAP b)
        {
            return a.data != b.data;
        }

        public override bool Equals(object obj)
        {
            return obj is FIBITMAP && ((FIBITMAP)obj).data == data;
        }

        public override int GetHashCode()
        {
            return data.GetHashCode();
        }
    }

    public static class FreeImage
    {
        private const string Lib = "libfreeimage.so.3";

        [DllImport(Lib, EntryPoint = "FreeImage_GetFileType")]
        private static extern FREE_IMAGE_FORMAT GetFileType(string filename, int size);

        [DllImport(Lib, EntryPoint = "FreeImage_GetFIFFromFilename")]
        private static extern FREE_IMAGE_FORMAT GetFIFFromFilename(string filename);

        [DllImport(Lib, EntryPoint = "FreeImage_Load")]
        private static extern FIBITMAP Load(FREE_IMAGE_FORMAT fif, string filename, FREE_IMAGE_LOAD_FLAGS flags);

        [DllImport(Lib, EntryPoint = "FreeImage_Save")]
        private static extern bool SaveNative(FREE_IMAGE_FORMAT fif, FIBITMAP dib, string filename, FREE_IMAGE_SAVE_FLAGS flags);

        [DllImport(Lib, EntryPoint = "FreeImage_Unload")]
        public static extern void Unload(FIBITMAP dib);

        [DllImport(Lib, EntryPoint = "FreeImage_GetBPP")]
        public static extern uint GetBPP(FIBITMAP dib);

        [DllImport(Lib, EntryPoint = "FreeImage_Rotate")]
        private static extern FIBITMAP RotateNative(FIBITMAP dib, double angle, IntPtr backgroundColor);

        [DllImport(Lib, EntryPoint = "FreeImage_SetDotsPerMeterX")]
        private static extern void SetDotsPerMeterX(FIBITMAP dib, uint res);

        [DllImport(Lib, EntryPoint = "FreeImage_SetDotsPerMeterY")]
        private static extern void SetDotsPerMeterY(FIBITMAP dib, uint res);

        [DllImport(Lib, EntryPoint = "FreeImage_OpenMemory")]
        private static extern IntPtr OpenMemory(IntPtr data, uint size);

        [DllImport(Lib, EntryPoint = "FreeImage_CloseMemory")]
        private static extern void CloseMemory(IntPtr stream);

        [DllImport(Lib, EntryPoint = "FreeImage_GetFileTypeFromMemory")]
        private static extern FREE_IMAGE_FORMAT GetFileTypeFromMemory(IntPtr stream, int size);

        [DllImport(Lib, EntryPoint = "FreeImage_LoadFromMemory")]
        private static extern FIBITMAP LoadFromMemory(FREE_IMAGE_FORMAT fif, IntPtr stream, FREE_IMAGE_LOAD_FLAGS flags);

        [DllImport(Lib, EntryPoint = "FreeImage_SaveToMemory")]
        private static extern bool SaveToMemory(FREE_IMAGE_FORMAT fif, FIBITMAP dib, IntPtr stream, FREE_IMAGE_SAVE_FLAGS flags);

        [DllImport(Lib, EntryPoint = "FreeImage_AcquireMemory")]
        private static extern bool AcquireMemory(IntPtr stream, out IntPtr data, out uint size);

        // Frees the GDI+ bitmap behind a Mono HBITMAP.
        [DllImport("gdiplus", EntryPoint = "GdipDisposeImage")]
        private static extern int GdipDisposeImage(IntPtr image);

        public static FIBITMAP LoadEx(string filename)
        {
            return LoadEx(filename, FREE_IMAGE_LOAD_FLAGS.DEFAULT);
        }

        /// <summary>
        /// The real FreeImage.NET LoadEx throws FileNotFoundException for a missing file. This stub
        /// does no such check and returns the native result, which is a null handle for a file
        /// libfreeimage cannot open.
        /// </summary>
        public static FIBITMAP LoadEx(string filename, FREE_IMAGE_LOAD_FLAGS flags)
        {
            FREE_IMAGE_FORMAT fif = GetFileType(filename, 0);
            if (fif == FREE_IMAGE_FORMAT.FIF_UNKNOWN)
            {
                fif = GetFIFFromFilename(filename);
            }
            return fif == FREE_IMAGE_FORMAT.FIF_UNKNOWN ? new FIBITMAP() : Load(fif, filename, flags);
        }

        public static FIBITMAP LoadFromStream(Stream stream)
        {
            MemoryStream buffer = new MemoryStream();
            stream.CopyTo(buffer);
            byte[] bytes = buffer.ToArray();
            GCHandle pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            IntPtr memory = OpenMemory(pin.AddrOfPinnedObject(), (uint)bytes.Length);
            try
            {
                FREE_IMAGE_FORMAT fif = GetFileTypeFromMemory(memory, 0);
                return fif == FREE_IMAGE_FORMAT.FIF_UNKNOWN ? new FIBITMAP() : LoadFromMemory(fif, memory, FREE_IMAGE_LOAD_FLAGS.DEFAULT);
            }
            finally
            {
                CloseMemory(memory);
                pin.Free();
            }
        }

        public static bool Save(FREE_IMAGE_FORMAT type, FIBITMAP dib, string filename, FREE_IMAGE_SAVE_FLAGS flags)
        {
            return SaveNative(type, dib, filename, flags);
        }

        public static void UnloadEx(ref FIBITMAP dib)
        {
            if (!dib.IsNull)
            {
                Unload(dib);
                dib.SetNull();
            }
        }

        public static FIBITMAP Rotate(FIBITMAP dib, double angle)
        {
            return RotateNative(dib, angle, IntPtr.Zero);
        }

        /// <summary>
        /// Resolutions are given in dots per inch; libfreeimage keeps dots per meter.
        /// </summary>
        public static void SetResolutionX(FIBITMAP dib, uint res)
        {
            SetDotsPerMeterX(dib, (uint)(res / 0.0254 + 0.5));
        }

        public static void SetResolutionY(FIBITMAP dib, uint res)
        {
            SetDotsPerMeterY(dib, (uint)(res / 0.0254 + 0.5));
        }

        /// <summary>
        /// The bitmap goes to GDI+ as a BMP written by libfreeimage.
        /// </summary>
        public static Bitmap GetBitmap(FIBITMAP dib)
        {
            IntPtr memory = OpenMemory(IntPtr.Zero, 0);
            try
            {
                IntPtr data;
                uint size;
                if (!SaveToMemory(FREE_IMAGE_FORMAT.FIF_BMP, dib, memory, FREE_IMAGE_SAVE_FLAGS.DEFAULT) || !AcquireMemory(memory, out data, out size))
                {
                    return null;
                }
                byte[] bytes = new byte[size];
                Marshal.Copy(data, bytes, 0, (int)size);
                return new Bitmap(new MemoryStream(bytes));
            }
            finally
            {
                CloseMemory(memory);
            }
        }

        /// <summary>
        /// The hdc argument is ignored here, whereas the real wrapper uses it to create its DIB
        /// section.
        /// </summary>
        public static IntPtr GetHbitmap(FIBITMAP dib, IntPtr hdc, bool unload)
        {
            IntPtr hbitmap = IntPtr.Zero;
            using (Bitmap bitmap = GetBitmap(dib))
            {
                if (bitmap != null)
                {
                    hbitmap = bitmap.GetHbitmap();
                }
            }
            if (unload)
            {
                Unload(dib);
            }
            return hbitmap;
        }

        /// <summary>
        /// The real wrapper frees the handle with GDI's DeleteObject. This stub disposes the GDI+
        /// image and drops the status it returns, so a failure goes unreported.
        /// </summary>
        public static void FreeHbitmap(IntPtr hbitmap)
        {
            GdipDisposeImage(hbitmap);
        }
    }
}
