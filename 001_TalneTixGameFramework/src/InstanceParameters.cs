/*
 * Per-instance transform and tint, laid out sequentially so an array of them can be copied into a
 * vertex buffer.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
	[StructLayout(LayoutKind.Sequential)]
	public struct InstanceParameters
	{
		public Matrix Transform;
		public Vector4 Tint;

		public InstanceParameters(Matrix transform, Vector4 tint)
		{
			Transform = transform;
			Tint = tint;
		}
	}
}
