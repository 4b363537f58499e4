/*
 * Holds two file streams and an untyped list of spooled items, with no methods.
 */
using System.IO;
using System.Collections;

internal sealed class FileSpool
{
    #region Private Variables
    private FileStream spoolStream;
    private FileStream indexStream;
    private ArrayList spooledItems = new ArrayList();
    #endregion
}
