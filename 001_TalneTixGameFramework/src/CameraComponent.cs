/*
 * Public view, inverse view and projection matrices; by default the camera sits at (0, 0, 2)
 * facing the origin, with a 60° field of view and 1.778 aspect.
 */
using System;
using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
	public class CameraComponent : FrameworkComponent
	{
		public Matrix View;
		public Matrix ViewInverse;
		public Matrix Projection;

		public CameraComponent() : base()
		{
			View = Matrix.CreateLookAt(new Vector3(0f, 0f, 2f), Vector3.Zero, Vector3.Up);
			ViewInverse = Matrix.Invert(View);
			Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(60f), 1.778f, 0.1f, 30f);
		}
	}
}
