/*
 * Vertex type carrying position, normal and color, whose declaration describes a 28-byte vertex
 * for MonoGame buffers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
	/// <summary>
	/// Vertex struct with Position, Normal and Color information.
	/// </summary>
	public struct VertexPositionNormalColor : IVertexType
	{
		VertexDeclaration IVertexType.VertexDeclaration
		{
			get { return VertexDeclaration; }
		}
		public VertexPositionNormalColor(Vector3 position, Vector3 normal, Color color)
		{
			Position = position;
            Normal = normal;
			Color = color;
		}

		public Vector3 Position;
		public Vector3 Normal;
		public Color Color;
		
		/// <summary>
		/// These offsets follow the field order: two 12-byte Vector3 fields, then a packed
		/// four-byte Color at byte 24.
		/// </summary>
		public readonly static VertexDeclaration VertexDeclaration = new VertexDeclaration
		(
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
			new VertexElement(24, VertexElementFormat.Color, VertexElementUsage.Color, 0
		));
	}
}
