/*
 * Lets the user drag dynamic physics entities with the camera. While G, the middle mouse button or
 * the left shoulder button is held, a ray from the active camera's position along its forward
 * direction finds the first dynamic entity hit. A motorized grab spring then pulls that hit point
 * toward a goal kept at the original hit distance in front of the camera. Letting go of the input
 * releases the spring. The constructor registers the input handler and adds the spring to the
 * nearest physics space, so a PhysicsSpaceComponent must be reachable through Nearest from this
 * object.
 */
using System;

using BEPUphysics;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TalneTix.GameFramework
{
    /// <summary>
    /// Provides a basic physics entity grabbing function.
    /// </summary>
    public class DebugGrabber : GameObject
    {
        #region Public Fields

        /// <summary>
        /// When false, HandleInput returns at once, so a grab in progress is neither moved nor
        /// released.
        /// </summary>
        public bool IsActive = true;

        #endregion

        #region Private Fields

        private MotorizedGrabSpring m_GrabSpring;
        /// <summary>
        /// Distance from the camera to the hit point when the grab began; reused every frame to
        /// place the goal.
        /// </summary>
        private float m_LastGrabDistance;
        /// <summary>
        /// Created once in the constructor, so every ray cast passes the same delegate instance.
        /// </summary>
        private Func<BEPUphysics.BroadPhaseSystems.BroadPhaseEntry, bool> m_SkipCameraDelegate;

        #endregion

        #region Constructors
        public DebugGrabber(GameObject parent)
            : base("DebugGrabber", parent)
        {
            InputHandlerComponent component = new InputHandlerComponent();
            component.HandleInput = HandleInput;
            AddComponent(component);

            m_SkipCameraDelegate = SkipCameraEntity;

            m_GrabSpring = new MotorizedGrabSpring();
            // The spring stays in the space for this object's lifetime; Setup and Release only
            // switch it between grabbing and idle.
            Nearest<PhysicsSpaceComponent>().Space.Add(m_GrabSpring);
        }
        #endregion

        #region Event Handlers

        private void HandleInput(InputContext context)
        {
            if (!IsActive) { return; } // was disabled externally

            Space space = Nearest<PhysicsSpaceComponent>().Space;
            // The inverse view matrix is the camera's world transform, so its translation and
            // forward vector give the ray's origin and direction.
            Matrix viewInverse = Game.RenderManager.ActiveCamera.Find<CameraComponent>().ViewInverse;

            Vector3 position = viewInverse.Translation;
            Vector3 forward = viewInverse.Forward;

            if (context.IsDown(Keys.G) || context.IsDown(MouseButton.Middle) || context.IsDown(Buttons.LeftShoulder))
            {
                if (!m_GrabSpring.IsGrabbing)
                {
                    Ray ray = new Ray(position, forward);
                    BEPUphysics.RayCastResult result;
                    if (space.RayCast(ray, m_SkipCameraDelegate, out result))
                    {
                        EntityCollidable collidable = result.HitObject as EntityCollidable;
                        // Static or kinematic hits are ignored. While the input stays down, the
                        // next frame casts again.
                        if (collidable != null && collidable.Entity.IsDynamic)
                        {
                            m_GrabSpring.Setup(collidable.Entity, result.HitData.Location);
                            m_LastGrabDistance = (result.HitData.Location - position).Length();
                        }
                    }
                }
                else
                {
                    // Example: grabbed at 4 units with the camera at the origin looking along -Z,
                    // the goal is (0,0,-4), so the object follows the view at a fixed distance.
                    Vector3 goal = position + forward * m_LastGrabDistance;
                    m_GrabSpring.GoalPosition = goal;
                }
            }
            else
            {
                if (m_GrabSpring.IsGrabbing)
                {
                    m_GrabSpring.Release();
                }
            }
        }

        /// <summary>
        /// Broad phase entry check delegate for the ray cast test.
        /// </summary>
        /// <remarks>Prevents colliding with entities owned by any active camera; not quite general code yet....</remarks>
        bool SkipCameraEntity(BEPUphysics.BroadPhaseSystems.BroadPhaseEntry entryToCheck)
        {
            // nasty...
            if (Game.RenderManager.ActiveCamera == null) { return true; }
            // StaticModelComponent lacks an EntityComponent...
            EntityComponent entityComponent = Game.RenderManager.ActiveCamera.Find<EntityComponent>();
            if (entityComponent == null) { return true; }

            EntityCollidable collidable = entryToCheck as EntityCollidable;
            if (collidable != null && collidable.Entity == entityComponent.Entity)
            {
                // False makes the ray skip this entry, so it passes through the camera's own body.
                // True keeps every other entry as a candidate, and keeps all of them when there is
                // no active camera or camera entity.
                return false;
            }

            return true;
        }
        #endregion
    }
}
