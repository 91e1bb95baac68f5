/*
 * Single-pass post process: loads one effect and draws the input texture across the whole viewport
 * through it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalneTix.GameFramework
{
	public class TestPostProcess
	{
		private GameObject		    m_RootObject;
		private Effect			    m_Shader;
		private SpriteBatch			m_SpriteBatch;

		public TestPostProcess(GameObject rootObject, SpriteBatch spriteBatch)
		{
			m_RootObject = rootObject;
			m_SpriteBatch = spriteBatch;
			m_Shader = m_RootObject.GetContentManager().Load<Effect>("GameFrameworkContent/Effects/TestPostProcess");
		}

		public void Apply(Texture2D inputTexture)
		{
			// Immediate mode applies the effect as each draw is issued, and Opaque blending
			// replaces the target's pixels.
			m_SpriteBatch.Begin(
				SpriteSortMode.Immediate,
				BlendState.Opaque,
				null,
				null,
				null,
				m_Shader);

			m_SpriteBatch.Draw(inputTexture, m_RootObject.Game.GraphicsDevice.Viewport.Bounds, Color.White);

			m_SpriteBatch.End();
		}
	}
}
