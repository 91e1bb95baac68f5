/*
 * Renderable component that only holds the particle system passed to its constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Particle3DSample;

namespace TalneTix.GameFramework
{
    public class ParticleRenderingComponent : RenderableComponent
    {
        public ParticleSystem ParticleSystem;

        public ParticleRenderingComponent(ParticleSystem system)
        {
            ParticleSystem = system;
        }
    }
}
