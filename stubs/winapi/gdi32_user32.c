/* Stand-in for the gdi32.dll call Welsavex.PdfToImage makes (DeleteObject); part of libwinapi.so,
 * mapped by the dllmap entry in Welsavex.PdfToImage.dll.config. Under Mono an HBITMAP is a GDI+
 * bitmap made by Bitmap.GetHbitmap(), so deleting it disposes that bitmap in libgdiplus. */
#include <dlfcn.h>

/* Frees the bitmap behind the handle; false for a null handle or when libgdiplus refuses it. */
int DeleteObject(void *hObject)
{
    static int (*dispose)(void *);
    if (hObject == 0)
        return 0;
    if (dispose == 0)
    {
        void *gdiplus = dlopen("libgdiplus.so.0", RTLD_LAZY);
        if (gdiplus == 0)
            return 0;
        dispose = (int (*)(void *))dlsym(gdiplus, "GdipDisposeImage");
        if (dispose == 0)
            return 0;
    }
    return dispose(hObject) == 0;
}
