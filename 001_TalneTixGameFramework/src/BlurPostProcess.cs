/*
 * Separable Gaussian blur drawn through a loaded effect. SetBlurRadius writes MAX_SAMPLES weights
 * to the shader. Each pass then writes matching one-texel-step offsets along one axis and draws
 * the input over the whole viewport. Weights stay on the effect, so set the radius before the
 * passes that should use it. Offsets are rebuilt by every pass in one shared array.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace TalneTix.GameFramework
{
	public class BlurPostProcess
	{
		private static readonly int MAX_SAMPLES = 6;

		private GameObject		    m_RootObject;
		private Vector2[]		    m_SampleOffsets;
		private Effect			    m_Shader;
		private SpriteBatch			m_SpriteBatch;

		public BlurPostProcess(GameObject rootObject, SpriteBatch spriteBatch)
		{
			m_RootObject = rootObject;
			m_SpriteBatch = spriteBatch;
			m_Shader = m_RootObject.GetContentManager().Load<Effect>("GameFrameworkContent/Effects/GaussianBlurPostProcess");
			m_SampleOffsets = new Vector2[MAX_SAMPLES];
		}

		public void ApplyHorizontalPass(Texture2D inputTexture)
		{
			// One texel in texture coordinates; for a 1280-wide input the offsets run 0, 1/1280 …
			// 5/1280.
			float xOffsetSize = 1.0f / inputTexture.Width;

			//Fill offsets array
			for (int i = 0; i < m_SampleOffsets.Length; i++)
			{
				m_SampleOffsets[i] = new Vector2(i * xOffsetSize, 0);
			}

			//Draw horizontal blur
			m_Shader.Parameters["gSampleOffsets"].SetValue(m_SampleOffsets);
			Apply(inputTexture);
		}

		public void ApplyVerticalPass(Texture2D inputTexture)
		{
			float yOffsetSize = 1.0f / inputTexture.Height;

			//Fill offsets array
			for (int i = 0; i < m_SampleOffsets.Length; i++)
			{
				m_SampleOffsets[i] = new Vector2(0, i * yOffsetSize);
			}

			//Draw vertical blur
			m_Shader.Parameters["gSampleOffsets"].SetValue(m_SampleOffsets);
			Apply(inputTexture);
		}

		public void SetBlurRadius(float blurRadiusPx)
		{
			//Get weights from gaussian distribution
			float[] weights = new float[MAX_SAMPLES];
			// sigma is the radius squared and stands where the variance sits in the formula below;
			// radius 1 gives weights of about 0.399 at i = 0 and 0.242 at i = 1.
			float sigma = blurRadiusPx * blurRadiusPx;
			for (int i = 0; i < weights.Length; i++)
			{
				double weight = 1.0 / Math.Sqrt(MathHelper.TwoPi * sigma) * Math.Exp(-(i * i) / (2.0f * sigma));
				weights[i] = (float)weight;
			}
			m_Shader.Parameters["gSampleWeights"].SetValue(weights);
		}

		private void Apply(Texture2D inputTexture)
		{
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
