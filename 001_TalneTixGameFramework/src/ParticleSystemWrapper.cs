/*
 * Game object that owns a particle system of type T and attaches components that render it and
 * update it. The name-and-parent constructor builds T by reflection through a (Game,
 * ContentManager) constructor, using the parent's game and content manager, so T must declare one.
 * The other constructor takes an existing system.
 */
using Microsoft.Xna.Framework.Content;

using Particle3DSample;

namespace TalneTix.GameFramework
{
	public class ParticleSystemWrapper<T> : GameObject where T : ParticleSystem
	{
		#region Fields

		public T System;

		#endregion Fields

		#region Constructors

		public ParticleSystemWrapper(string name, GameObject parent) : base(name, parent)
		{
			System = (T)typeof(T).GetConstructor(new global::System.Type[] { typeof(Microsoft.Xna.Framework.Game), typeof(ContentManager) })
						.Invoke(new object[] { parent.Game, parent.GetContentManager() });
			this.FinishInitialization();
		}

		public ParticleSystemWrapper(string name, GameObject parent, T particleSystem) : base(name, parent)
		{
			this.System = particleSystem;
			FinishInitialization();
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Hands the system on: RenderManager draws it and the update loop steps it.
		/// </summary>
		private void FinishInitialization()
		{
			AddComponent(new ParticleRenderingComponent(System));
			AddComponent(new UpdateableComponent(System.Update));
		}

		#endregion Methods
	}
}
