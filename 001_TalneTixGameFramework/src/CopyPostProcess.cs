/*
 * Copies a texture onto the whole viewport by drawing it through a shader effect that the
 * constructor loads from the framework content. Apply wraps one sprite draw in Begin and End.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TalneTix.GameFramework
{
    public class CopyPostProcess
    {
        private GameObject m_RootObject;
        private Effect m_Shader;
        private SpriteBatch m_SpriteBatch;

        public CopyPostProcess(GameObject rootObject, SpriteBatch spriteBatch)
        {
            m_RootObject = rootObject;
            m_SpriteBatch = spriteBatch;
            m_Shader = m_RootObject.GetContentManager().Load<Effect>(@"GameFrameworkContent/Effects/CopyPostProcess");
        }

        public void Apply(Texture2D inputTexture)
        {
            // Immediate sort mode applies the effect to this draw, and opaque blending makes the
            // result replace what is underneath.
            m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, m_Shader);
            m_SpriteBatch.Draw(inputTexture, m_RootObject.Game.GraphicsDevice.Viewport.Bounds, Color.White);
            m_SpriteBatch.End();
        }
    }
}
