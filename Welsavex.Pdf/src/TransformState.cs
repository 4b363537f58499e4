/*
 * Keeps a Matrix with cached rotation, scale and offset parts, derived from it or set to identity.
 */
using System.Drawing.Drawing2D;
using Welsavex.Pdf;

internal sealed partial class TransformState
{
    #region Private Variables
    public Matrix Transform;
    private float rotation;
    private float scaleX;
    private float scaleY;
    private float offsetX;
    private float offsetY;
    #endregion

      public TransformState(Matrix matrix)
    {
      // Stores the caller's Matrix reference, not a copy.
      Transform = matrix;
      DecomposeTransform();
    }

    public TransformState()
    {
      Transform = new Matrix();
      // The parts of an identity Matrix.
      rotation = 0; scaleX = 1; scaleY = 1; offsetX = 0; offsetY = 0;
    }
}
