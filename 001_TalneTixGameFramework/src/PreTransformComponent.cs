/*
 * Component holding a world matrix, which is identity unless one is passed to the constructor.
 */
using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
	public class PreTransformComponent : FrameworkComponent
	{
		#region Fields

		public Matrix World;

		#endregion Fields

		#region Constructors

		public PreTransformComponent()
		{
			World = Matrix.Identity;
		}

		public PreTransformComponent(Matrix world) : this()
		{
			World = world;
		}

		#endregion Constructors
	}
}
