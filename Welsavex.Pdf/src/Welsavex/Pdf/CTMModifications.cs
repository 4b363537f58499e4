using System.Drawing;
using System.Drawing.Drawing2D;

namespace Welsavex.Pdf
{
	/// <summary>
	/// Class holding user defined CTM modifications;
	/// </summary>
	public class CTMModifications
	{
        /// <summary>
        /// Default constructor
        /// </summary>
        public CTMModifications()
        {
        }

        /// <summary>
        /// Update the rendering CTM of the root element 
        /// </summary>
        /// <param name="renderingCTM">Updated Rendering CTM</param>
        public CTMModifications(float[] renderingCTM)
        {
            // Keeps the caller's array itself; later edits to it change this CTM.
            _renderingCTM = renderingCTM;
        }

        /// <summary>
        /// Null marks the root of the modification chain.
        /// </summary>
        private CTMModifications _parent = null;              
        /// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent">Parent CTMmodification</param>
		public CTMModifications(CTMModifications parent)
		{
			_parent = parent;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent">Parent CTMmodification</param>
		/// <param name="name">CTM name</param>
		public CTMModifications(CTMModifications parent, string name)
		{
			_parent = parent;
			_name = name;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">CTM name</param>
		public CTMModifications(string name)
		{
			_name = name;
		}
		private Matrix _transformationMatrix = null;
		/// <summary>
		/// Transformation matrix updated from user application
		/// </summary>
		public System.Drawing.Drawing2D.Matrix TransformationMatrix
		{
			get
			{
				return _transformationMatrix;
			}
			set
			{
				_transformationMatrix = value;
			}
		}
		/// <summary>
		/// Pareent CTMmodification
		/// </summary>
		public CTMModifications Parent
		{
			get
			{
				return _parent;
			}
		}
		private string _name;
        /// <summary>
        /// CTM name
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }
        private bool _tr3Region = false;
        /// <summary>
        /// Gets or sets the flag which saves whether the modification lies in invisible text (text render mode 3)
        /// </summary>
        public bool Tr3Region
        {
            get
            {
                return _tr3Region;
            }
            set
            {
                _tr3Region = value;
            }
        }

        /// <summary>
        /// Expected to hold six values a, b, c, d, e, f; the setter stores the reference without
        /// copying.
        /// </summary>
        private float[] _renderingCTM = null;
        /// <summary>
        /// Rendering CTM
        /// </summary>
        public float[] RenderingCTM
        {
            get
            {
                return _renderingCTM;
            }
            set
            {
                _renderingCTM = value;
            }
        }
        /// <summary>
        /// Calculates ans sets the RenderingCTM
        /// </summary>
        /// <param name="parentMatrix"></param>
        /// <param name="newMatrix"></param>
        public void SetRenderingCTM(float[] parentMatrix, float[] newMatrix)
        {
            // An existing array is overwritten in place, so anyone holding it sees the new values.
            if (_renderingCTM == null)
            {
                _renderingCTM = new float[6];
            }
            // Parent's linear part is read into locals before any write, so parentMatrix may be
            // the same array as _renderingCTM; its e and f are still unwritten when read.
            float a1 = parentMatrix[0];
            float b1 = parentMatrix[1];
            float c1 = parentMatrix[2];
            float d1 = parentMatrix[3];
            // Result is newMatrix times parentMatrix. Example: parent (2,0,0,2,10,20) and new
            // (1,0,0,1,5,5) give (2,0,0,2,20,30).
            _renderingCTM[0] = newMatrix[0] * a1 + newMatrix[1] * c1;
            _renderingCTM[1] = newMatrix[0] * b1 + newMatrix[1] * d1;
            _renderingCTM[2] = newMatrix[2] * a1 + newMatrix[3] * c1;
            _renderingCTM[3] = newMatrix[2] * b1 + newMatrix[3] * d1;
            _renderingCTM[4] = newMatrix[4] * a1 + newMatrix[5] * c1 + parentMatrix[4];
            _renderingCTM[5] = newMatrix[4] * b1 + newMatrix[5] * d1 + parentMatrix[5];
            // Each entry is capped to plus or minus 1e10, so infinities become finite; NaN fails
            // both tests and is kept.
            for (int i = 0; i < 6; ++i)
            {
                if (_renderingCTM[i] > 1.0e10f)
                    _renderingCTM[i] = 1.0e10f;
                else if (_renderingCTM[i] < -1.0e10f)
                    _renderingCTM[i] = -1.0e10f;
            }
        }
	}
}
