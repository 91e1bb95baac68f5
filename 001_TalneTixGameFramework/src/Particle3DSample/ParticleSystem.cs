/*
 * Keeps a fixed-size CPU copy of particle vertices and draws every live particle in one indexed
 * call, leaving motion and sizing to the effect, which reads each vertex's birth time, velocity
 * and random values. The constructor asks the subclass for settings, loads the texture and effect,
 * and builds vertex and index buffers that never change size. AddParticle appends at the end,
 * Update drops expired particles from the front, and Draw re-uploads the live vertices only when
 * either has changed them. Until SetCamera is called, view and projection are all-zero matrices.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Particle3DSample
{
    /// <summary>
    /// Keeps up to MaxParticles live particles, each a quad of four vertices that the particle
    /// effect turns to face the camera and moves and sizes by its age.
    /// </summary>
    public abstract class ParticleSystem
    {
        /// <summary>
        /// Corners in order around the quad, so indices 0,1,2 and 0,2,3 of a particle's four
        /// vertices make its two triangles.
        /// </summary>
        private static readonly Short2[] ms_Corners =
        {
            new Short2(-1, -1), new Short2(1, -1), new Short2(1, 1), new Short2(-1, 1)
        };

        private ParticleSettings m_Settings;
        private GraphicsDevice m_Graphics;
        private Effect m_Effect;
        private Texture2D m_Texture;
        private ParticleVertex[] m_Vertices;
        private DynamicVertexBuffer m_VertexBuffer;
        private IndexBuffer m_IndexBuffer;
        private Random m_Random;
        private Matrix m_View;
        private Matrix m_Projection;

        /// <summary>
        /// Live particles in emission order, so the oldest are always first.
        /// </summary>
        private int m_Count;
        private bool m_IsDirty;
        private float m_CurrentTime;

        protected ParticleSystem(Game game, ContentManager content)
        {
            m_Graphics = game.GraphicsDevice;
            m_Random = new Random();
            m_Settings = new ParticleSettings();
            // InitializeSettings is a virtual call from the base constructor, so it runs before
            // the subclass constructor body and cannot rely on fields set there.
            InitializeSettings(m_Settings);

            // Loaded after InitializeSettings, because TextureName comes from it.
            m_Texture = content.Load<Texture2D>(m_Settings.TextureName);
            m_Effect = content.Load<Effect>("GameFrameworkContent/Effects/ParticleEffect");

            // Capacity is fixed here: four vertices per particle, for MaxParticles particles.
            m_Vertices = new ParticleVertex[m_Settings.MaxParticles * 4];
            m_VertexBuffer = new DynamicVertexBuffer(m_Graphics, ParticleVertex.VertexDeclaration, m_Vertices.Length, BufferUsage.WriteOnly);

            // Two triangles per quad.
            int[] indices = new int[m_Settings.MaxParticles * 6];
            // Particle i owns vertices 4i..4i+3 and indices 6i..6i+5; for i = 2 those indices hold
            // 8,9,10,8,10,11.
            for (int i = 0; i < m_Settings.MaxParticles; i++)
            {
                indices[i * 6] = i * 4;
                indices[i * 6 + 1] = i * 4 + 1;
                indices[i * 6 + 2] = i * 4 + 2;
                indices[i * 6 + 3] = i * 4;
                indices[i * 6 + 4] = i * 4 + 2;
                indices[i * 6 + 5] = i * 4 + 3;
            }
            // 32-bit indices, so vertex numbers above 65535 (more than 16384 particles) still fit.
            m_IndexBuffer = new IndexBuffer(m_Graphics, IndexElementSize.ThirtyTwoBits, indices.Length, BufferUsage.WriteOnly);
            m_IndexBuffer.SetData(indices);
        }

        /// <summary>
        /// The subclass fills in its settings, TextureName at least.
        /// </summary>
        protected abstract void InitializeSettings(ParticleSettings settings);

        /// <summary>
        /// Emits one particle; it is dropped when MaxParticles are already live.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            // m_Count only grows after this check, so it never passes MaxParticles.
            if (m_Count == m_Settings.MaxParticles)
            {
                return;
            }

            // The emitter's velocity is scaled first, then a random horizontal speed in a random
            // direction on the XZ plane and a random vertical speed are added.
            velocity *= m_Settings.EmitterVelocitySensitivity;

            // With Min 0, Max 2 and a draw of 0.5 the speed is 1; an angle of a quarter turn then
            // adds about 0 to X and 1 to Z.
            float horizontalVelocity = MathHelper.Lerp(m_Settings.MinHorizontalVelocity, m_Settings.MaxHorizontalVelocity, (float)m_Random.NextDouble());
            double horizontalAngle = m_Random.NextDouble() * MathHelper.TwoPi;
            velocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
            velocity.Z += horizontalVelocity * (float)Math.Sin(horizontalAngle);
            velocity.Y += MathHelper.Lerp(m_Settings.MinVerticalVelocity, m_Settings.MaxVerticalVelocity, (float)m_Random.NextDouble());

            // Picks each particle's duration, start and end size, and colour within the settings' ranges.
            Color random = new Color((byte)m_Random.Next(256), (byte)m_Random.Next(256), (byte)m_Random.Next(256), (byte)m_Random.Next(256));

            // The four vertices differ only in Corner, which the effect uses to spread them into a
            // quad.
            for (int i = 0; i < 4; i++)
            {
                int index = m_Count * 4 + i;
                m_Vertices[index].Corner = ms_Corners[i];
                m_Vertices[index].Position = position;
                m_Vertices[index].Velocity = velocity;
                m_Vertices[index].Random = random;
                // The birth time is stored on each vertex; Update and the effect both measure age
                // from it.
                m_Vertices[index].Time = m_CurrentTime;
            }

            m_Count++;
            m_IsDirty = true;
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            m_View = view;
            m_Projection = projection;
        }

        /// <summary>
        /// Advances the clock and retires the particles older than Duration.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // Seconds since construction, accumulated in a float.
            m_CurrentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            int retired = 0;
            // Because the oldest particles are first, the scan stops at the first one still young;
            // each particle's first vertex carries its birth time.
            while (retired < m_Count && m_CurrentTime - m_Vertices[retired * 4].Time > m_Settings.Duration.TotalSeconds)
            {
                retired++;
            }

            if (retired > 0)
            {
                m_Count -= retired;
                // Shifts the survivors down in order; with 5 live and 2 retired, vertices 8..19
                // move to 0..11 and m_Count becomes 3.
                Array.Copy(m_Vertices, retired * 4, m_Vertices, 0, m_Count * 4);
                m_IsDirty = true;
            }
        }

        public void Draw(GameTime gameTime)
        {
            // Nothing is uploaded or drawn while no particle is live.
            if (m_Count == 0)
            {
                return;
            }

            if (m_IsDirty)
            {
                // Uploads only the live vertices, and only when AddParticle or Update has changed
                // them since the last upload.
                m_VertexBuffer.SetData(m_Vertices, 0, m_Count * 4, SetDataOptions.Discard);
                m_IsDirty = false;
            }

            // View then projection, in XNA's row-vector order.
            m_Effect.Parameters["gViewProjXf"].SetValue(m_View * m_Projection);
            // Scales a quad corner so that a particle's size is its width in world units.
            m_Effect.Parameters["gProjectionScale"].SetValue(new Vector2(m_Projection.M11, m_Projection.M22) / 2);
            m_Effect.Parameters["gCurrentTime"].SetValue(m_CurrentTime);
            m_Effect.Parameters["gDuration"].SetValue((float)m_Settings.Duration.TotalSeconds);
            m_Effect.Parameters["gDurationRandomness"].SetValue(m_Settings.DurationRandomness);
            m_Effect.Parameters["gGravity"].SetValue(m_Settings.Gravity);
            m_Effect.Parameters["gStartSize"].SetValue(new Vector2(m_Settings.MinStartSize, m_Settings.MaxStartSize));
            m_Effect.Parameters["gEndSize"].SetValue(new Vector2(m_Settings.MinEndSize, m_Settings.MaxEndSize));
            m_Effect.Parameters["gMinColor"].SetValue(m_Settings.MinColor);
            m_Effect.Parameters["gMaxColor"].SetValue(m_Settings.MaxColor);
            m_Effect.Parameters["gTexture"].SetValue(m_Texture);

            // These device states are still set after Draw returns.
            m_Graphics.BlendState = m_Settings.BlendState;
            m_Graphics.DepthStencilState = m_Settings.DepthState;
            // Corners face the camera from either winding.
            m_Graphics.RasterizerState = RasterizerState.CullNone;
            m_Graphics.SetVertexBuffer(m_VertexBuffer);
            m_Graphics.Indices = m_IndexBuffer;

            foreach (EffectPass pass in m_Effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Draws m_Count quads (two triangles each) from the start of the buffers; the rest
                // of the index buffer is unused.
                m_Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, m_Count * 2);
            }
        }
    }
}
