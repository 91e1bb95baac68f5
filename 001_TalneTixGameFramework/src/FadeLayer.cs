/*
 * Black sprite over the full area, attached to a parent, whose alpha follows a transition; Alpha
 * forwards to the sprite and reads 0 when there is none.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TalneTix.GameFramework
{
	public class FadeLayer : GameObject
	{
		private SpriteComponent m_Sprite;
		
		public float Alpha
		{
			get
			{
				return m_Sprite != null ? m_Sprite.Alpha : 0f;
			}
			set
			{
				if (m_Sprite != null) m_Sprite.Alpha = value;
			}
		}

		public FadeLayer(GameObject parent) : base("FadeLayer")
		{
			//Add as child of parent
			parent.Add(this);
			
			//Create sprite
			m_Sprite = new SpriteComponent();
			m_Sprite.Texture = GetContentManager().Load<Texture2D>("GameFrameworkContent/Textures/1PixelBlack");
			m_Sprite.Size = new Vector2(1f, 1f);
			m_Sprite.Position = m_Sprite.Size / 2f;
			m_Sprite.Alpha = 1f;
			AddComponent(m_Sprite);
        }
		
		public void OnTransitionChanged(float transitionPosition)
		{
			// Inverse of the transition: position 0 gives alpha 1 (opaque), 0.25 gives 0.75, and 1
			// is fully clear.
			Alpha = 1f - transitionPosition;
		}
	}
}
