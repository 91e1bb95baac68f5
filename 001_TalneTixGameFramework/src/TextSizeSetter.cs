/*
 * Applies a float to the Size of the given TextComponent.
 */
namespace TalneTix.GameFramework
{
	public class TextSizeSetter : PropertySetter<TextComponent, float>
	{
		public TextSizeSetter(TextComponent target) : base(target) { }
		
		public override void SetValue(float value)
		{
			Target.Size = value;
		}
	}
}
