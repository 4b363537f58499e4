/*
 * Represents one node in a tree of transformation states. Each node may point to a parent and
 * carry a name, a System.Drawing matrix, a region flag and a six-element rendering matrix held in
 * a buffer. SetRenderingCTM combines a new matrix with the parent's, so the stored matrix is the
 * accumulated transform. Parent and name are set only by constructors, while the other state can
 * be changed through properties.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using iTextSharp.text.pdf;
using FreeImageAPI;
namespace Welsavex.PdfToImage
{
	/// <summary>Класс для представления изменений CTM</summary>
	public class CTMModifications
	{
		/// <summary>
		/// Set only by constructors; null marks a root node.
		/// </summary>
		private CTMModifications parent;
		private Matrix transformationMatrix;
		private string name;
		private bool tr3Region;
		private ImageConverter.ImageUtilities.Converters.Buffer buffer = new ImageConverter.ImageUtilities.Converters.Buffer();

		public CTMModifications()
		{
			buffer.Values = null;
		}
		
		public CTMModifications(float[] renderingCTM)
		{
			buffer.Values = null;
			buffer.Values = renderingCTM;
		}
		
		public CTMModifications(CTMModifications parent)
		{
			buffer.Values = null;
			this.parent = parent;
		}
		
		public CTMModifications(CTMModifications parent, string name)
		{
			buffer.Values = null;
			this.parent = parent;
			this.name = name;
		}
		
		public CTMModifications(string name)
		{
			buffer.Values = null;
			this.name = name;
		}
		
		/// <summary>Матрица преобразования</summary>
		public Matrix TransformationMatrix
		{
			get
			{
				return transformationMatrix;
			}
			set
			{
				transformationMatrix = value;
			}
		}
		
		/// <summary>Родительская матрица для текущей</summary>
		public CTMModifications Parent
		{
			get
			{
				return parent;
			}
		}
		
		public string Name
		{
			get
			{
				return name;
			}
		}
		
		public bool Tr3Region
		{
			get
			{
				return tr3Region;
			}
			set
			{
				tr3Region = value;
			}
		}
		
		public float[] RenderingCTM
		{
			get
			{
				return buffer.Values;
			}
			set
			{
				buffer.Values = value;
			}
		}
		
		/// <summary>
		/// Stores newMatrix times parentMatrix in the affine order a b c d e f, so newMatrix is
		/// applied first and the parent after; both arrays need at least six elements.
		/// </summary>
		public void SetRenderingCTM(float[] parentMatrix, float[] newMatrix)
		{
			// Allocates storage only when none exists; otherwise the current array is overwritten
			// in place.
			if (buffer.Values == null)
			{
				buffer.Values = new float[6];
			}
			float parentA = parentMatrix[0];
			float parentB = parentMatrix[1];
			float parentC = parentMatrix[2];
			float parentD = parentMatrix[3];
			buffer.Values[0] = newMatrix[0] * parentA + newMatrix[1] * parentC;
			buffer.Values[1] = newMatrix[0] * parentB + newMatrix[1] * parentD;
			buffer.Values[2] = newMatrix[2] * parentA + newMatrix[3] * parentC;
			buffer.Values[3] = newMatrix[2] * parentB + newMatrix[3] * parentD;
			// For parent [2,0,0,2,10,20] and new [1,0,0,1,5,5], the translation becomes 5*2+10=20
			// and 5*2+20=30.
			buffer.Values[4] = newMatrix[4] * parentA + newMatrix[5] * parentC + parentMatrix[4];
			buffer.Values[5] = newMatrix[4] * parentB + newMatrix[5] * parentD + parentMatrix[5];
			// Each entry is clamped to the range -1E+10 to 1E+10.
			for (int i = 0; i < 6; i++)
			{
				if (buffer.Values[i] > 1E+10)
				{
					buffer.Values[i] = 1E+10f;
				}
				else if (buffer.Values[i] < -1E+10)
				{
					buffer.Values[i] = -1E+10f;
				}
			}
		}
	}
}
