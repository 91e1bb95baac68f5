/*
 * Renderable component holding a model, a material and a per-instance tint. ToString names it
 * after the model's second bone when there is one, and caches the name.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalneTix.GameFramework
{
	public class InstancedModelComponent : RenderableComponent
	{
		#region Fields

		public Material Material;

		public Model Model;

		public Vector4 InstanceTint;

		private string m_ModelName;

		#endregion Fields

		#region Constructors

		public InstancedModelComponent()
		{
			Material = null;

			Model = null;
			// A tint with zero W makes WrappedVertexBuffer.Add use the material's tint instead.
			InstanceTint = Vector4.Zero;
		}

		#endregion Constructors

		#region Methods

		public override string ToString()
		{
			if (m_ModelName == null)
			{
				if (Model != null && Model.Bones.Count > 1)
				{
					m_ModelName = Model.Bones[1].Name;
				}
				else
				{
					m_ModelName = "InstancedModelComponent";
				}
			}

			return m_ModelName;
		}

		#endregion Methods
	}
}
