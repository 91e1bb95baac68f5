/*
 * Builds a game object whose single sprite component draws the crosshair texture, and IsVisible
 * reads and writes that sprite's Visible flag, so hiding the crosshair hides the sprite.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TalneTix.GameFramework
{
    public class Crosshair : GameObject
    {
        private SpriteComponent m_Sprite;

        public bool IsVisible
        {
            set { m_Sprite.Visible = value; }
            get { return m_Sprite.Visible; }
        }

        public Crosshair(GameObject parent)
            : base("Crosshair", parent)
        {
            m_Sprite = new SpriteComponent();
            m_Sprite.Alpha = 1;
            m_Sprite.Position = new Vector2(0.5f, 0.5f);
            m_Sprite.Size = new Vector2(0.01125f, 0.02f);
            // The texture, alpha, position and size are all set before AddComponent registers the
            // sprite.
            m_Sprite.Texture = GetContentManager().Load<Texture2D>("GameFrameworkContent/Textures/Crosshair");
            AddComponent(m_Sprite);
        }
    }
}
