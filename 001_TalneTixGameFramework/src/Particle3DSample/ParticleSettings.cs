using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Particle3DSample
{
    /// <summary>
    /// Settings class describes all the tweakable options
    /// used to control the appearance of a particle system.
    /// </summary>
    public class ParticleSettings
    {
        /// <summary>
        /// Name of the texture used by the particle system.
        /// </summary>
        public string TextureName;


        /// <summary>
        /// Maximum number of particles that can be displayed at one time.
        /// </summary>
        public int MaxParticles = 100;


        /// <summary>
        /// How long these particles will last.
        /// </summary>
        public TimeSpan Duration = TimeSpan.FromSeconds(1);


        /// <summary>
        /// If greater than zero, some particles will last a shorter time than others.
        /// </summary>
        public float DurationRandomness;


        /// <summary>
        /// Controls how much the particles are influenced by the velocity of their emitter.
        /// </summary>
        public float EmitterVelocitySensitivity = 1;


        /// <summary>
        /// Range of values controlling the particle direction speed (in units per second).
        /// </summary>
        public float MinHorizontalVelocity;
        /// <summary>
        /// Nothing here checks that Min is not greater than Max. Both velocity ranges default to 0,
        /// so particles leave the emitter with no speed of their own.
        /// </summary>
        public float MaxHorizontalVelocity;


        /// <summary>
        /// Range of values controlling the particle direction speed (in units per second).
        /// </summary>
        public float MinVerticalVelocity;
        /// <summary>
        /// The vertical pair has the same unchecked Min/Max rule and also defaults to 0.
        /// </summary>
        public float MaxVerticalVelocity;


        /// <summary>
        /// Direction and strength of the gravity effect. Note that this can point in
        /// any direction to pull particles towards a valid direction; it doesn't have to only pull down on Y
        /// </summary>
        public Vector3 Gravity = Vector3.Zero;


        /// <summary>
        /// Controls how much drag to apply to the particle during its lifespan. Range is basically 0 - 1 real
        /// </summary>
        public float EndVelocity = 1;


        /// <summary>
        /// Range of values controlling how fast the particles rotate.
        /// Values are measured in radians per second.
        /// </summary>
        public float MinRotateSpeed;
        /// <summary>
        /// The rotation range defaults to 0 for both ends, so particles do not spin.
        /// </summary>
        public float MaxRotateSpeed;


        /// <summary>
        /// Range of values controlling how fast the particles fade out. The number does
        /// not interact with the actual color of the particles, it simply specifies an
        /// alpha velocity. This value will be constant throughout the particle's lifetime
        /// </summary>
        public float AlphaAdjustment;


        /// <summary>
        /// Range of colors that will be selected to tint the generated particles.
        /// </summary>
        public Vector4 MinColor = Color.White.ToVector4();
        /// <summary>
        /// Both ends are white, so particles get no tint and no color variation until one is
        /// changed.
        /// </summary>
        public Vector4 MaxColor = Color.White.ToVector4();


        /// <summary>
        /// Range of values controlling how large particles are when first created.
        /// </summary>
        public float MinStartSize = 100;
        /// <summary>
        /// Equal bounds of 100 give every particle the same start size.
        /// </summary>
        public float MaxStartSize = 100;


        /// <summary>
        /// Range of values controlling how large particles are when they fade away.
        /// </summary>
        public float MinEndSize = 100;
        /// <summary>
        /// End sizes also default to 100, the same as the start sizes, so particles do not grow or
        /// shrink by default.
        /// </summary>
        public float MaxEndSize = 100;


        /// <summary>
        /// Controls how the particle image combines with what is behind it.
        /// </summary>
        public BlendState BlendState = BlendState.NonPremultiplied;

        /// <summary>
        /// Control how the particle interacts with the depth buffer
        /// </summary>
        public DepthStencilState DepthState = DepthStencilState.DepthRead;
    }
}
