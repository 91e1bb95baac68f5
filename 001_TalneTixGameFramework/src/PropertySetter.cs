/*
 * Small adapters that write a value of type PropertyType into one member of a Target object, so
 * callers can drive that member through SetValue without knowing which member it is. The concrete
 * setters here cover a text component's position and a sprite's alpha and size.
 */
using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    public abstract class PropertySetter<ObjectType, PropertyType>
    {
        public ObjectType Target;

        /// <summary>
        /// Leaves Target unset; it has to be assigned before SetValue is called.
        /// </summary>
        public PropertySetter() { }
        public PropertySetter(ObjectType target)
        {
            Target = target;
        }
        
        public abstract void SetValue(PropertyType value);
    }
    
	#region Text-related property setters
    public class TextPositionSetter : PropertySetter<TextComponent, Vector2>
    {
        public TextPositionSetter(TextComponent target)
            : base(target)
        {
        }

        public override void SetValue(Vector2 value)
        {
            Target.Position = value;
        }
    }
	#endregion

	#region Sprite-related property setters
    public class SpriteAlphaSetter : PropertySetter<SpriteComponent, float>
    {
        public SpriteAlphaSetter(SpriteComponent target)
            : base(target)
        {
        }

        public override void SetValue(float value)
        {
            Target.Alpha = value;
        }
    }

    public class SpriteSizeSetter : PropertySetter<SpriteComponent, Vector2>
    {
        public SpriteSizeSetter(SpriteComponent target)
            : base(target)
        {
        }

        public override void SetValue(Vector2 value)
        {
            Target.Size = value;
        }
    }
	#endregion
}
