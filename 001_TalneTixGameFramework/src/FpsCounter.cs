/*
 * Shows a smoothed frame rate as shadowed white text near the top left, refreshed on every update
 * through an UpdateableComponent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;

namespace TalneTix.GameFramework
{
	public class FpsCounter : GameObject
	{
		private const float FRAME_WINDOW = 10f;
		private const float CURRENT_RATE_WEIGHT = 0.1f;
		private const float LAST_RATE_WEIGHT = 0.9f;
		
		private float m_LastFrameRate;
		private TextComponent m_Text;
		
		public FpsCounter(GameObject parent) : base("FpsCounter", parent)
		{
			//Make Text
			m_Text = new TextComponent(10);
			m_Text.Color = Color.White;
			m_Text.Alpha = 1.0f;
			m_Text.Font = GetContentManager().Load<SpriteFont>("GameFrameworkContent/Fonts/DebugFont");
			m_Text.HorizontalAlignment = TextHorizontalAlignment.Left;
			m_Text.Position = new Vector2(0.02f, 0.02f);
			m_Text.Size = 0.03f;
			m_Text.Visible = true;
			m_Text.IsShadowed = true;
			AddComponent(m_Text);
			
			//Add updateable
			UpdateableComponent updateable = new UpdateableComponent();
			updateable.OnUpdate = OnUpdate;
			AddComponent(updateable);
			
			//Init variable
			m_LastFrameRate = 0f;
		}
		
		/// <summary>
		/// Each call folds the current rate into an exponential moving average that starts from 0.
		/// With a last value of 60 and a current value of 30 it becomes 57. At a steady 60 fps it
		/// only reaches about 39 after ten frames.
		/// </summary>
		private void OnUpdate(GameTime gameTime)
		{
			//Get current framerate
			float currentFramerate = 1.0f / (float)gameTime.ElapsedGameTime.TotalSeconds;
			if (float.IsInfinity(currentFramerate)) return; //Happens when the game first starts
			
			//Update average
			m_LastFrameRate = m_LastFrameRate * LAST_RATE_WEIGHT + currentFramerate * CURRENT_RATE_WEIGHT;
			
			//Write to string
			m_Text.TextBuilder.Length = 0;
			// The builder was emptied by setting its length, so it is reused rather than
			// reallocated each frame.
			m_Text.TextBuilder.Append("FPS: ");
			m_Text.TextBuilder.Concat(m_LastFrameRate, 0);
		}
	}
}
