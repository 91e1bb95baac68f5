/*
 * Sprite data for rendering; by default it covers a 1×1 area centred at (0.5, 0.5), fully opaque
 * and visible.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalneTix.GameFramework
{
	public class SpriteComponent : RenderableComponent
	{
		public Texture2D	Texture;
		public Vector2		Position;
		public Vector2		Size;
		public float		Alpha;

		public SpriteComponent() : base()
		{
			Alpha		= 1f;
			Position	= new Vector2(0.5f, 0.5f);
			Size		= new Vector2(1f, 1f);
			Visible		= true;
		}
	}
}
