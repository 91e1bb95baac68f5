/*
 * Component that owns a physics Space and an IsActive flag. Dispose releases the space and nulls
 * it, so repeat calls do nothing.
 */
using BEPUphysics;

namespace TalneTix.GameFramework
{
	public class PhysicsSpaceComponent : FrameworkComponent, System.IDisposable
	{
		#region Fields

		public bool IsActive;
		public Space Space;

		#endregion Fields

		#region Constructors

		public PhysicsSpaceComponent()
		{
			IsActive = true;
			Space = new Space();
		}

		#endregion Constructors

		#region Methods

		public virtual void Dispose()
		{
			if (Space != null)
			{
				Space.Dispose();
				Space = null;
			}
		}

		#endregion Methods
	}
}
