/*
 * Applies HDR post-processing to a rendered scene. It downscales the scene, measures average
 * luminance through a chain of shrinking single-channel targets, and adapts that value over time
 * against the previous frame's result. It then builds a blurred bloom image from the over-bright
 * parts and tone maps the scene with that bloom into the destination. InitializeTargets must run
 * before ApplyPost, because it sizes every intermediate target from the scene target. Calling it
 * again disposes the old targets and rebuilds them. When Enabled is false, ApplyPost only copies
 * the source.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalneTix.GameFramework
{
	public class HdrManager
	{
		#region Constants

		/// <summary>
		/// Blur radius handed once to the BlurPostProcess in the constructor.
		/// </summary>
		private static readonly float BLOOM_BLUR_RADIUS = 2.5f;

		#endregion Constants

		#region Fields

		/// <summary>
		/// When false, ApplyPost copies the source and returns without touching any luminance
		/// state.
		/// </summary>
		public bool Enabled;

		private Effect m_AdaptLuminanceEffect;

		private BlurPostProcess m_BlurProcessor;

		private RenderTarget2D m_BloomBlurTarget;

		private RenderTarget2D m_BloomFinalTarget;

		private float m_BloomThreshold;

		private Effect m_BloomThresholdEffect;

		private Effect m_CopyEffect;

		/// <summary>
		/// Two HdrBlendable targets at 1/4 and 1/16 of the scene's width and height. Index 1 also
		/// serves as scratch space for the horizontal blur pass.
		/// </summary>
		private RenderTarget2D[] m_DownscaleTargets;

		private Effect m_DownscaleEffect;

		private Effect m_GetLuminanceEffect;

		/// <summary>
		/// Set by InitializeTargets, so the first ApplyPost adapts against the measured luminance
		/// rather than against an empty previous target.
		/// </summary>
		private bool m_IsFirstFrame;

		/// <summary>
		/// All three luminance targets are 1x1 Single targets: this frame's raw value, the adapted
		/// value being written, and last frame's adapted value. The last two swap roles at the end
		/// of ApplyPost.
		/// </summary>
		private RenderTarget2D m_LuminanceCurrentFrame;

		private RenderTarget2D m_LuminanceCurrentAdapted;

		private RenderTarget2D m_LuminanceLastFrame;

		/// <summary>
		/// Square Single-format maps, each a quarter of the side of the previous one. The last slot
		/// is always 4x4.
		/// </summary>
		private RenderTarget2D[] m_LuminanceTargets;

		private float m_MiddleGrey;

		private float m_MaxLuminance;

		private GameObject m_RootObject;

		private SpriteBatch m_SpriteBatch;

		private Effect m_ToneMapEffect;

		#endregion Fields

		#region Constructors

		public HdrManager(GameObject rootObject, SpriteBatch spriteBatch)
		{
			Enabled = true;

			m_RootObject = rootObject;
			m_SpriteBatch = spriteBatch;

			m_DownscaleEffect = m_RootObject.GetContentManager().Load<Effect>("GameFrameworkContent/Effects/Downscale4Post");
			m_GetLuminanceEffect = m_RootObject.GetContentManager().Load<Effect>("GameFrameworkContent/Effects/GetLuminancePost");
			m_ToneMapEffect = m_RootObject.GetContentManager().Load<Effect>("GameFrameworkContent/Effects/ToneMapPost");
			m_AdaptLuminanceEffect = m_RootObject.GetContentManager().Load<Effect>("GameFrameworkContent/Effects/AdaptLuminancePost");
			m_BloomThresholdEffect = m_RootObject.GetContentManager().Load<Effect>("GameFrameworkContent/Effects/BloomThresholdPost");

			m_MiddleGrey = 0.25f;
			m_BloomThreshold = 0.3f;
			m_MaxLuminance = 0.5f;

			m_BlurProcessor = new BlurPostProcess(m_RootObject, m_SpriteBatch);
			m_BlurProcessor.SetBlurRadius(HdrManager.BLOOM_BLUR_RADIUS);

			m_CopyEffect = m_RootObject.GetContentManager().Load<Effect>("GameFrameworkContent/Effects/CopyPostProcess");
		}

		#endregion Constructors

		#region Methods

		public void ApplyPost(RenderTarget2D sourceTarget, RenderTarget2D destinationTarget, float frameElapsedSeconds)
		{
			if (!Enabled)
			{
				// Just copy the source to the destination.
				m_RootObject.Game.GraphicsDevice.SetRenderTarget(destinationTarget);
				// Point sampling with the copy effect stretches the source over the current
				// viewport bounds.
				m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, m_CopyEffect);
				m_SpriteBatch.Draw(sourceTarget, m_RootObject.Game.GraphicsDevice.Viewport.Bounds, Color.White);
				m_SpriteBatch.End();

				return;
			}

			// Downscale to 1/4 size.
			m_RootObject.Game.GraphicsDevice.SetRenderTarget(m_DownscaleTargets[0]);
			m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, m_DownscaleEffect);
			m_DownscaleEffect.Parameters["gSourceDimensions"].SetValue(new Vector2(sourceTarget.Width, sourceTarget.Height));
			m_SpriteBatch.Draw(sourceTarget, m_DownscaleTargets[0].Bounds, Color.White);
			m_SpriteBatch.End();

			// Downscale 1/4 -> 1/16.
			m_RootObject.Game.GraphicsDevice.SetRenderTarget(m_DownscaleTargets[1]);
			m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, m_DownscaleEffect);
			m_DownscaleEffect.Parameters["gSourceDimensions"].SetValue(new Vector2(m_DownscaleTargets[0].Width, m_DownscaleTargets[0].Height));
			m_SpriteBatch.Draw(m_DownscaleTargets[0], m_DownscaleTargets[1].Bounds, Color.White);
			m_SpriteBatch.End();

			// Get log-average luminance.
			// Render into the largest luminance map first.
			// From there onwards each successive luminance target is downscaled from the previous one.
			m_RootObject.Game.GraphicsDevice.SetRenderTarget(m_LuminanceTargets[0]);
			m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, m_GetLuminanceEffect);
			m_SpriteBatch.Draw(m_DownscaleTargets[1], m_LuminanceTargets[0].Bounds, Color.White);
			m_SpriteBatch.End();
			// Each pass shrinks the side by 4, for example 64x64 to 16x16 to 4x4.
			for (int i = 1; i < m_LuminanceTargets.Length; ++i)
			{
				m_RootObject.Game.GraphicsDevice.SetRenderTarget(m_LuminanceTargets[i]);
				m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, m_DownscaleEffect);
				m_DownscaleEffect.Parameters["gSourceDimensions"].SetValue(new Vector2(m_LuminanceTargets[i - 1].Width, m_LuminanceTargets[i - 1].Height));
				m_SpriteBatch.Draw(m_LuminanceTargets[i - 1], m_LuminanceTargets[i].Bounds, Color.White);
				m_SpriteBatch.End();
			}

			// Downscale the 4x4 luminance map to 1x1 for this frame.
			m_RootObject.Game.GraphicsDevice.SetRenderTarget(m_LuminanceCurrentFrame);
			m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, m_DownscaleEffect);
			m_DownscaleEffect.Parameters["gSourceDimensions"].SetValue(
				new Vector2(m_LuminanceTargets[m_LuminanceTargets.Length - 1].Width, m_LuminanceTargets[m_LuminanceTargets.Length - 1].Height));
			m_SpriteBatch.Draw(m_LuminanceTargets[m_LuminanceTargets.Length - 1], m_LuminanceCurrentFrame.Bounds, Color.White);
			m_SpriteBatch.End();

			// Adapt luminance
			// If this is the first frame, just use the current luminance for the "last frame".
			RenderTarget2D lastFrame = null;
			// With no history on the first frame, the current luminance stands in for the last
			// one, so adaptation starts from the measured value.
			if (m_IsFirstFrame)
			{
				lastFrame = m_LuminanceCurrentFrame;
				m_IsFirstFrame = false;
			}
			else
			{
				lastFrame = m_LuminanceLastFrame;
			}

			m_RootObject.Game.GraphicsDevice.SetRenderTarget(m_LuminanceCurrentAdapted);
			m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, m_AdaptLuminanceEffect);
			m_AdaptLuminanceEffect.Parameters["gFrameElapsedSeconds"].SetValue(frameElapsedSeconds);
			m_AdaptLuminanceEffect.Parameters["gCurrentLumTex"].SetValue(m_LuminanceCurrentFrame);
			m_AdaptLuminanceEffect.Parameters["gLastLumTex"].SetValue(lastFrame);
			// Both luminance textures reach the shader through the parameters set above.
			m_SpriteBatch.Draw(m_LuminanceCurrentFrame, m_LuminanceCurrentAdapted.Bounds, Color.White);
			m_SpriteBatch.End();

			// Bloom get
			// Get over-brightness at 1/16 size.
			m_RootObject.Game.GraphicsDevice.SetRenderTarget(m_BloomBlurTarget);
			m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, m_ToneMapEffect);
			m_ToneMapEffect.CurrentTechnique = m_ToneMapEffect.Techniques["ToneMap"];
			m_ToneMapEffect.Parameters["gCurrentLuminanceTex"].SetValue(m_LuminanceCurrentAdapted);
			m_ToneMapEffect.Parameters["gMiddleGrey"].SetValue(m_MiddleGrey);
			m_ToneMapEffect.Parameters["gMaxLuminance"].SetValue(m_MaxLuminance);
			m_SpriteBatch.Draw(m_DownscaleTargets[1], m_BloomBlurTarget.Bounds, Color.White);
			m_SpriteBatch.End();

			// Horizontal pass from blur target into downscale target 2 (same size).
			m_RootObject.Game.GraphicsDevice.SetRenderTarget(m_DownscaleTargets[1]);
			m_BlurProcessor.ApplyHorizontalPass(m_BloomBlurTarget);

			// Vertical pass from downscale target 2 into blur target (same size).
			m_RootObject.Game.GraphicsDevice.SetRenderTarget(m_BloomBlurTarget);
			m_BlurProcessor.ApplyVerticalPass(m_DownscaleTargets[1]);

			// Extract the over-brightness from the blur target into bloom final target.
			m_RootObject.Game.GraphicsDevice.SetRenderTarget(m_BloomFinalTarget);
			m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, m_BloomThresholdEffect);
			m_BloomThresholdEffect.Parameters["gBloomThreshold"].SetValue(m_BloomThreshold);
			m_SpriteBatch.Draw(m_BloomBlurTarget, m_BloomFinalTarget.Bounds, Color.White);
			m_SpriteBatch.End();

			// Render scene with blur on top into the destination target.
			m_RootObject.Game.GraphicsDevice.SetRenderTarget(destinationTarget);
			m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, m_ToneMapEffect);
			m_ToneMapEffect.CurrentTechnique = m_ToneMapEffect.Techniques["ToneMapWithBloom"];
			m_ToneMapEffect.Parameters["gCurrentLuminanceTex"].SetValue(m_LuminanceCurrentAdapted);
			m_ToneMapEffect.Parameters["gBloomTex"].SetValue(m_BloomFinalTarget);
			m_SpriteBatch.Draw(sourceTarget, m_RootObject.Game.GraphicsDevice.Viewport.Bounds, Color.White);
			m_SpriteBatch.End();

			// Swap last/current frames
			RenderTarget2D swap = m_LuminanceLastFrame;
			m_LuminanceLastFrame = m_LuminanceCurrentAdapted;
			m_LuminanceCurrentAdapted = swap;
		}

		public void InitializeTargets(RenderTarget2D mainSceneTarget)
		{
			// New targets carry no luminance history, so the next ApplyPost treats its frame as
			// the first.
			m_IsFirstFrame = true;
			// Null checks cover the first call, when no targets exist yet.
			if (m_DownscaleTargets != null)
			{
				foreach (RenderTarget2D target in m_DownscaleTargets)
				{
					if (!target.IsDisposed)
					{
						target.Dispose();
					}
				}
			}

			if (m_LuminanceTargets != null)
			{
				foreach (RenderTarget2D target in m_LuminanceTargets)
				{
					if (!target.IsDisposed)
					{
						target.Dispose();
					}
				}
			}

			if (m_BloomBlurTarget != null && !m_BloomBlurTarget.IsDisposed)
			{
				m_BloomBlurTarget.Dispose();
			}

			if (m_BloomFinalTarget != null && !m_BloomFinalTarget.IsDisposed)
			{
				m_BloomFinalTarget.Dispose();
			}

			if (m_LuminanceCurrentFrame != null && !m_LuminanceCurrentFrame.IsDisposed)
			{
				m_LuminanceCurrentFrame.Dispose();
			}

			if (m_LuminanceLastFrame != null && !m_LuminanceLastFrame.IsDisposed)
			{
				m_LuminanceLastFrame.Dispose();
			}

			if (m_LuminanceCurrentAdapted != null && !m_LuminanceCurrentAdapted.IsDisposed)
			{
				m_LuminanceCurrentAdapted.Dispose();
			}

			m_DownscaleTargets = new RenderTarget2D[2];
			// Integer division truncates. For example, 1280x720 gives 320x180 here and 80x45 on
			// the next line.
			m_DownscaleTargets[0] = new RenderTarget2D(m_RootObject.Game.GraphicsDevice, mainSceneTarget.Width / 4, mainSceneTarget.Height / 4, false, SurfaceFormat.HdrBlendable, DepthFormat.None);
			m_DownscaleTargets[1] = new RenderTarget2D(m_RootObject.Game.GraphicsDevice, mainSceneTarget.Width / 16, mainSceneTarget.Height / 16, false, SurfaceFormat.HdrBlendable, DepthFormat.None);
			m_BloomBlurTarget = new RenderTarget2D(m_RootObject.Game.GraphicsDevice, mainSceneTarget.Width / 16, mainSceneTarget.Height / 16, false, SurfaceFormat.HdrBlendable, DepthFormat.None);
			m_BloomFinalTarget = new RenderTarget2D(m_RootObject.Game.GraphicsDevice, mainSceneTarget.Width / 16, mainSceneTarget.Height / 16, false, SurfaceFormat.Color, DepthFormat.None);

			// Picks the smallest power-of-4 side of at least 4 that covers the 1/16 target. For
			// 80x45 the side goes 4, 16, 64, 256, giving 4 maps.
			int biggerDimension = System.Math.Max(m_DownscaleTargets[1].Width, m_DownscaleTargets[1].Height);
			int lumDimension = 4;
			int numLumMaps = 1;
			while (lumDimension < biggerDimension)
			{
				lumDimension *= 4;
				numLumMaps++;
			}

			m_LuminanceTargets = new RenderTarget2D[numLumMaps];
			lumDimension = 4;
			// Fills the array from the end, so index 0 is the largest map. With 4 maps the sides
			// are 256, 64, 16 and 4.
			for (int i = numLumMaps - 1; i >= 0; --i)
			{
				m_LuminanceTargets[i] = new RenderTarget2D(m_RootObject.Game.GraphicsDevice, lumDimension, lumDimension, false, SurfaceFormat.Single, DepthFormat.None);
				lumDimension *= 4;
			}

			m_LuminanceCurrentFrame = new RenderTarget2D(m_RootObject.Game.GraphicsDevice, 1, 1, false, SurfaceFormat.Single, DepthFormat.None);
			m_LuminanceLastFrame = new RenderTarget2D(m_RootObject.Game.GraphicsDevice, 1, 1, false, SurfaceFormat.Single, DepthFormat.None);
			m_LuminanceCurrentAdapted = new RenderTarget2D(m_RootObject.Game.GraphicsDevice, 1, 1, false, SurfaceFormat.Single, DepthFormat.None);
		}

		#endregion Methods
	}
}
