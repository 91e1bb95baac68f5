/*
 * Animation object that, on each update, maps accumulated time over Duration to a 0–1 position. It
 * asks the Interpolator for the value there and pushes it through the Setter. A negative
 * accumulated time stops updates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalneTix.GameFramework
{
	public class PropertyAnimation<ObjectType, PropertyType> : PropertyAnimation
	{
		public PropertySetter<ObjectType, PropertyType> Setter;
		public Interpolator<PropertyType> Interpolator;
		
		public PropertyAnimation(GameObject parent) : base("PropertyAnimation", parent)
		{
			AddComponent(new UpdateableComponent(OnUpdate));
			Reset();
		}
		
		public PropertyAnimation(GameObject parent,
			PropertySetter<ObjectType, PropertyType> setter,
			Interpolator<PropertyType> interpolator, float duration) : this(parent)
		{
			Setter = setter;
			Interpolator = interpolator;
			Duration = duration;
		}
		
		private void OnUpdate(GameTime gameTime)
		{
			//Don't do anything if we're finished
			if (m_AccumulatedTime < 0f) return;
			
			//Get position in animation
			float animationPosition = m_AccumulatedTime / Duration;
			// The value is set before time advances, so the first update applies position 0; with
			// Duration 2 and 1 s accumulated, the position is 0.5.
			animationPosition = MathHelper.Clamp(animationPosition, 0f, 1f);
			
			//Set value
			PropertyType value = Interpolator.GetValueAt(animationPosition);
			Setter.SetValue(value);
			
			//Update time
			m_AccumulatedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
			
			//Check if finished
			if (animationPosition == 1.0f)
			{
				Reset();
			}
		}
	}
}
