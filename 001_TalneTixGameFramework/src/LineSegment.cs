/*
 * Places a line model between PointA and PointB, rebuilding its pre-transform whenever either
 * point is set. The model's Y is scaled to the segment length, then rotated so its down axis
 * points from A to B, then moved to the midpoint. Color passes through to the instance tint.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalneTix.GameFramework
{
	public class LineSegment : GameObject
	{
		private Vector3 m_PointA;
		private Vector3 m_PointB;
		
		InstancedModelComponent m_LineModel;
		PreTransformComponent m_LineTransform;
		
		public Vector4 Color
		{
			get
			{
				return m_LineModel.InstanceTint;
			}
			set
			{
				m_LineModel.InstanceTint = value;
			}
		}
		
		public Vector3 PointA
		{
			get
			{
				return m_PointA;
			}
			set
			{
				m_PointA = value;
				UpdateTransform();
			}
		}
		
		public Vector3 PointB
		{
			get
			{
				return m_PointB;
			}
			set
			{
				m_PointB = value;
				UpdateTransform();
			}
		}
	
		public LineSegment(GameObject parent) : base("LineSegment", parent)
		{
			m_LineModel = new InstancedModelComponent();
			m_LineModel.Material = Nearest<MaterialSetComponent>()["Default"];
			m_LineModel.Model = GetContentManager().Load<Model>("GameFrameworkContent/Models/Line");
			AddComponent(m_LineModel);
			
			m_LineTransform = new PreTransformComponent();
			AddComponent(m_LineTransform);
			
			m_PointA = new Vector3(0f, 0f, 0f);
			m_PointB = new Vector3(0f, 1f, 0f);
			UpdateTransform();
		}
		
		private void UpdateTransform()
		{
			//Get scale
			Vector3 direction = m_PointB - m_PointA;
			float length = direction.Length();
			m_LineTransform.World = Matrix.CreateScale(1f, length, 1f);
			
			//Get rotation
			direction /= length;
			// For the default points (0,0,0) and (0,1,0) the direction is up, its dot with Down is
			// -1 and the angle is π. The cross product is zero, so normalizing gives NaNs and the
			// axis falls back to Right: a half turn about X.
			float angle = (float)Math.Acos(Vector3.Dot(Vector3.Down, direction));
			Vector3 axis = Vector3.Cross(Vector3.Down, direction);
			axis.Normalize();
			
			//NaNs arise when axis is zero, fall back to a fixed axis
			if (float.IsNaN(axis.X)) axis = Vector3.Right;
			// A zero-length segment has no direction; no turn leaves it a point at the centre.
			if (float.IsNaN(angle)) angle = 0;
			
			m_LineTransform.World *= Matrix.CreateFromAxisAngle(axis, angle);
			
			//Get position
			Vector3 center = (m_PointA + m_PointB) / 2f;
			// Setting Translation after the product keeps the scale and rotation and places the
			// centre, e.g. (0, 0.5, 0) for the defaults.
			m_LineTransform.World.Translation = center;
		}
	}
}
