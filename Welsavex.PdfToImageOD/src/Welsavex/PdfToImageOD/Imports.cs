using System;
using System.Runtime.InteropServices;

namespace Welsavex.PdfToImageOD
{
    /// <summary>
    /// Methods for handling PDF in C#.
    /// </summary>
    class Imports
    {
        ////////// Methods /////////////////

        ///[summary]
        /// Use this method to load an encrypted PDF with a password.
        ///[/summary]
        [ DllImport( "pdf2image",
             EntryPoint = "oakBegin",
             CallingConvention = CallingConvention.StdCall )]
        public static extern int oakBegin
        (
            [MarshalAs(UnmanagedType.LPStr)] String lpFileName,
            [MarshalAs(UnmanagedType.LPStr)] String lpOwnerPw,
            [MarshalAs(UnmanagedType.LPStr)] String lpUserPw
        );


        ///[summary]
        /// Closes an open PDF.
        ///[/summary]
        [DllImport("pdf2image",
             EntryPoint = "oakEnd",
             CallingConvention = CallingConvention.StdCall)]
        public static extern int oakEnd
        (
            int nHandle
        );


        ///[summary]
        /// Performs the conversion.
        ///[/summary]
        [DllImport("pdf2image",
             EntryPoint = "oakExport",
             CallingConvention = CallingConvention.StdCall)]
        public static extern int oakExport
        (
            int nHandle,
            int nPageNo
        );


        ///[summary]
        /// Sets up properties of the PDF.
        ///[/summary]
        [DllImport("pdf2image",
             EntryPoint = "oakSetup",
             CallingConvention = CallingConvention.StdCall)]
        public static extern int oakSetup
        (
            int nHandle,
            int nIndex,
            [MarshalAs(UnmanagedType.LPStr)] String lpValue,
            int nValue,
            int nOther
        );


        ///[summary]
        /// Gets the number of pages in the document.
        ///[/summary]
        [DllImport("pdf2image",
             EntryPoint = "oakGetPageTotal",
             CallingConvention = CallingConvention.StdCall)]
        public static extern int oakGetPageTotal
        (
            int nHandle,
            ref int nValue
        );

    }
}
