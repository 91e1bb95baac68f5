/*
 * Collects per-instance transforms and tints for one model and material, and uploads them to a
 * dynamic vertex buffer for instanced drawing. Add appends visible components and Clear resets the
 * count. GetVertexBuffer grows the GPU buffer to the array's capacity, and after an Add it sorts
 * the instances by distance to the active camera and uploads them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;

namespace TalneTix.GameFramework
{
	public class WrappedVertexBuffer : IDisposable
	{
		#region Constants

		private const int INITIAL_CAPACITY = 8;

		#endregion Constants

		#region Fields

		public int Count;

		public InstanceParameters[] Instances;

		public Material Material;

		public Model Model;

		public ModelAndMaterial ModelAndMaterial;

		private DynamicVertexBuffer m_Buffer;

		private ViewDistanceComparer m_DistanceComparer;

		private bool m_IsDirty;

		private GameBase m_Game;

		private string m_ModelName;

		#endregion Fields

		#region Constructors

		public WrappedVertexBuffer(GameBase game, Model model, Material material, ModelAndMaterial modelAndMaterial)
		{
			m_Game = game;
			Model = model;
			Material = material;
			ModelAndMaterial = modelAndMaterial;
			Instances = new InstanceParameters[INITIAL_CAPACITY];
			Count = 0;
			m_DistanceComparer = new ViewDistanceComparer();
			m_IsDirty = true;
		}

		#endregion Constructors

		#region Methods

		public void Add(InstancedModelComponent component)
		{
			if (!component.Visible)
			{
				return;
			}

			// Capacity doubles, for example from 8 to 16 on the ninth instance. GetVertexBuffer
			// then grows the GPU buffer to match.
			if (Count + 1 > Instances.Length)
			{
				Array.Resize(ref Instances, Instances.Length * 2);
			}

			Vector4 tint = component.InstanceTint;
			// A zero alpha means no tint was set on the component, so the material's tint is used.
			if (tint.W == 0)
			{
				tint = component.Material.Tint;
			}

			Instances[Count].Tint = tint;
			component.Owner.GetTransform(out Instances[Count].Transform);

			Count++;

			// Mark the buffer as dirty - it needs re-sorting.
			m_IsDirty = true;
		}

		public void Clear()
		{
			// Keeps the array and the GPU buffer. Later Adds overwrite the old entries.
			Count = 0;
		}

		public void Dispose()
		{
			if (m_Buffer != null)
			{
				m_Buffer.Dispose();
				m_Buffer = null;
			}
		}

		public DynamicVertexBuffer GetVertexBuffer()
		{
			// The buffer is sized to the array's capacity rather than to Count, so it is only
			// rebuilt when the array grows.
			if (m_Buffer == null || m_Buffer.VertexCount < Instances.Length)
			{
				CreateOrResizeBuffer(Instances.Length);
			}

			if (m_IsDirty)
			{
				m_DistanceComparer.ViewPosition = m_Game.RenderManager.ActiveCamera.Find<CameraComponent>().ViewInverse.Translation;
				// Only the first Count entries are sorted and uploaded. Discard lets the driver
				// supply fresh memory instead of waiting on the previous contents.
				System.Array.Sort(Instances, 0, Count, m_DistanceComparer);
				m_Buffer.SetData(Instances, 0, Count, SetDataOptions.Discard);
				m_IsDirty = false;
			}

			return m_Buffer;
		}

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
					m_ModelName = "WrappedVertexBuffer";
				}
			}

			return m_ModelName;
		}

		private void CreateOrResizeBuffer(int capacity)
		{
			if (m_Buffer != null)
			{
				m_Buffer.Dispose();
			}

			m_Buffer = new DynamicVertexBuffer(m_Game.GraphicsDevice, m_Game.RenderManager.InstanceVertexDeclaration, capacity, BufferUsage.WriteOnly);
		}

		#endregion Methods
	}
}
