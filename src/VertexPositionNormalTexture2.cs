/*
 * Defines a vertex layout for XNA drawing with a position, two normals and a texture coordinate,
 * so a shader can read the second normal as normal usage index 1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
	/// <summary>
	/// Vertex struct with Position, two Normals and Texture coordinate information.
	/// </summary>
	public struct VertexPositionNormalTexture2 : IVertexType
	{
		VertexDeclaration IVertexType.VertexDeclaration
		{
			get { return VertexDeclaration; }
		}
		public VertexPositionNormalTexture2(Vector3 position, Vector3 normal, Vector3 normal2, Vector2 textureCoordinate)
		{
			Position = position;
			Normal = normal;
			Normal2 = normal2;
			TextureCoordinate = textureCoordinate;
		}

		public Vector3 Position;
		public Vector3 Normal;
		public Vector3 Normal2;
		public Vector2 TextureCoordinate;

		/// <summary>
		/// Offsets are byte positions in field order: three 12-byte Vector3 values at 0, 12 and 24,
		/// then the Vector2 at 36, giving 44 bytes per vertex. Reordering the fields needs new
		/// offsets.
		/// </summary>
		public readonly static VertexDeclaration VertexDeclaration = new VertexDeclaration
		(
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
			new VertexElement(24, VertexElementFormat.Vector3, VertexElementUsage.Normal, 1),
			new VertexElement(36, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0
		));
	}
}
