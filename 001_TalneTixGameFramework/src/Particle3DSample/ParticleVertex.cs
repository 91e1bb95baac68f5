using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Particle3DSample
{
	/// <summary>
	/// Custom vertex structure for drawing point sprite particles.
	/// </summary>

	struct ParticleVertex
	{
		/// <summary>
		/// Field order and sizes must match the declaration: Short2 4, Vector3 12, Vector3 12,
		/// Color 4, float 4 bytes, giving offsets 0, 4, 16, 28, 32 and 36 bytes in total.
		/// </summary>
		public Short2 Corner;
		public Vector3 Position;
		public Vector3 Velocity;
		public Color Random;
		public float Time;

		// Describe the layout of this vertex structure.
		public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
		(
			new VertexElement(0,  VertexElementFormat.Short2, VertexElementUsage.Position, 0),
			new VertexElement(4,  VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
			new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
			new VertexElement(28, VertexElementFormat.Color, VertexElementUsage.Color, 0),
			new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0)
		);
		
		// Describe the size of this vertex structure.
		public const int SizeInBytes = 36;
	}
}
