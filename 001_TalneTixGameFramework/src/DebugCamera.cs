/*
 * Implements a free-flying camera driven by mouse, keyboard and the first gamepad, backed by a
 * gravity-free BEPUphysics sphere. HandleInput is called through an InputHandlerComponent and
 * turns the frame's input into look angles and a camera-local movement vector, which it stores in
 * fields. OnUpdate is called through an UpdateableComponent and applies those fields to yaw, pitch
 * and the sphere's velocity. It then rebuilds view and projection in the CameraComponent and
 * zeroes the inputs. Input is read only while this camera is the active render camera and the game
 * window is active.
 */
using System;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TalneTix.GameFramework
{
    public class DebugCamera : GameObject
    {
        /// <summary>
        /// Pitch limit in radians, kept below a quarter turn so the look direction never becomes
        /// parallel to Vector3.Up, which would make the right vector in UpdateCameraMatrices zero.
        /// </summary>
        const float MAX_PITCH = 1.4137167f;
        const float MIN_PITCH = -MAX_PITCH;
        const float MOUSE_SENSITIVITY = 1.5f;
        const int LOOK_STICK_EXPONENT = 2;
        /// <summary>
        /// Copied into the sphere's LinearDamping only in the constructor, so changing it
        /// afterwards does not affect the entity.
        /// </summary>
        public float FREE_FLY_DAMPING = 0.9995f;
        /// <summary>
        /// Multiplies the impulse applied each update in OnUpdate.
        /// </summary>
        public float FREE_FLY_MOVEMENT_SCALE = 1.0f;

        public float FarDistance;
        public float NearDistance;

        CameraComponent m_CameraComponent;
        Sphere m_CameraEntity;

        float m_Fov;

        /// <summary>
        /// Look angles for one frame, written by HandleInput and consumed and reset to zero by
        /// OnUpdate.
        /// </summary>
        Vector2 m_MouseLookInput;

        Vector2 m_GamepadLookInput;

        float m_Pitch;

        /// <summary>
        /// Movement in camera-local axes (forward is -Z) before yaw is applied; zeroed at the end
        /// of each OnUpdate.
        /// </summary>
        Vector3 m_VelocityInput;

        float m_Yaw;

        public Vector3 Position
        {
            get
            {
                if (m_CameraEntity != null)
                {
                    return m_CameraEntity.Position;
                }
                return Vector3.Zero;
            }
            set
            {
                if (m_CameraEntity != null)
                {
                    m_CameraEntity.Position = value;
                }
            }
        }

        public DebugCamera(GameObject parent)
            : base("FlyingCamera", parent)
        {
            m_Fov = MathHelper.Pi / 3;
            NearDistance = 0.1f;
            FarDistance = 70.0f;
            m_Pitch = 0.0f;
            m_Yaw = 0.0f;

            // Sphere at Vector3.Up with radius 0.5 and mass 1, so an impulse changes its velocity
            // by the same amount; NoBroadPhase keeps it out of collision pair detection, so it
            // passes through geometry.
            m_CameraEntity = new Sphere(Vector3.Up, 0.5f, 1.0f);
            m_CameraEntity.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase;
            m_CameraEntity.LinearDamping = FREE_FLY_DAMPING;
            m_CameraEntity.IsAffectedByGravity = false;
            // The result of Nearest is dereferenced, so a physics space must be reachable from the
            // parent when the camera is constructed.
            Nearest<PhysicsSpaceComponent>().Space.Add(m_CameraEntity);
            AddComponent(new EntityComponent(m_CameraEntity));

            m_CameraComponent = new CameraComponent();
            AddComponent(m_CameraComponent);
            // Builds the matrices once here so the camera has a valid view and projection before
            // its first update.
            UpdateCameraMatrices();

            InputHandlerComponent input = new InputHandlerComponent();
            input.HandleInput = HandleInput;
            AddComponent(input);

            UpdateableComponent update = new UpdateableComponent();
            update.OnUpdate = OnUpdate;
            AddComponent(update);
        }

        public void SetPosition(Vector3 position, float pitch, float yaw)
        {
            m_CameraEntity.Position = position;
            // Takes degrees and stores radians; pitch is clamped and the matrices are rebuilt only
            // at the next OnUpdate.
            m_Yaw = MathHelper.ToRadians(yaw);
            m_Pitch = MathHelper.ToRadians(pitch);
        }


        public void UpdateCameraMatrices()
        {
            // Update the camera orientation
            Vector3 lookAt = Vector3.Forward;
            // Pitch about X is applied before yaw about Y, so tilting happens in the camera's own
            // frame and heading comes last. Example: pitch 0 and yaw π/2 turn Forward (0,0,-1)
            // into (-1,0,0).
            lookAt = Vector3.Transform(lookAt, Matrix.CreateRotationX(m_Pitch));
            lookAt = Vector3.Transform(lookAt, Matrix.CreateRotationY(m_Yaw));

            // Need to compute a normal vector also to generate the view matrix
            Vector3 right = Vector3.Cross(lookAt, Vector3.Up);
            // Crossing the right vector back with lookAt gives an up vector perpendicular to the
            // look direction, which CreateLookAt needs.
            Vector3 normal = Vector3.Cross(right, lookAt);

            Vector3 position = m_CameraEntity.Position;
            // Update view.
            m_CameraComponent.View = Matrix.CreateLookAt(position, position + lookAt, normal);
            m_CameraComponent.ViewInverse = Matrix.Invert(m_CameraComponent.View);

            // Update Projection.
            m_CameraComponent.Projection = Matrix.CreatePerspectiveFieldOfView(m_Fov, Game.GraphicsDevice.Viewport.AspectRatio, NearDistance, FarDistance);
        }

        void HandleInput(InputContext context)
        {
            // Returning here also skips Mouse.SetPosition, so the cursor is recentred only while
            // this camera is active and the window has focus.
            if (Game.RenderManager.ActiveCamera != this || !Game.IsActive)
            {
                return;
            }

            // get the middle of the window, in the window's own coordinates as the mouse gives them
            Point screenCenter = new Point(
                Game.Window.ClientBounds.Width / 2,
                Game.Window.ClientBounds.Height / 2);
            Point mouseLookDelta = new Point(0, 0);
            // Set the mouse position to the center of the screen
            // and store the values from the last frame's mouse state
            mouseLookDelta = new Point(context.CurrentMouseState.X - screenCenter.X, context.CurrentMouseState.Y - screenCenter.Y);
            // The cursor is recentred at the end of every call, so its offset from the centre is
            // the movement since the last frame; a combined offset above 300 pixels counts as no
            // movement.
            if (Math.Abs(mouseLookDelta.X) + Math.Abs(mouseLookDelta.Y) > 300)
            {
                mouseLookDelta = new Point(0, 0);
            }

            // Calculate the new pitch and yaw angles from the mouse
            // movements and clamp the pitch between configured values
            float viewportWidth = Game.GraphicsDevice.Viewport.Width;
            float viewportHeight = Game.GraphicsDevice.Viewport.Height;
            // The offset is scaled by field of view per viewport width, then by sensitivity.
            // Example: width 1280, cursor 64 pixels right, fov π/3: -(64/1280)·1.047 ≈ -0.052,
            // times 1.5 ≈ -0.079 radians of yaw, which turns right.
            m_MouseLookInput.X = -(mouseLookDelta.X / viewportWidth) * m_Fov;
            // Vertical movement is scaled by the field of view divided by the aspect ratio instead
            // of the full field of view.
            float targetFovH = (m_Fov / Game.GraphicsDevice.Viewport.AspectRatio);
            m_MouseLookInput.Y = -(mouseLookDelta.Y / viewportHeight) * targetFovH;
            m_MouseLookInput.X *= MOUSE_SENSITIVITY;
            m_MouseLookInput.Y *= MOUSE_SENSITIVITY;

            // Only the first gamepad is read.
            m_GamepadLookInput = context.CurrentGamePadStates[0].ThumbSticks.Right;

            Vector2 velocityInput = context.CurrentGamePadStates[0].ThumbSticks.Left;
            m_VelocityInput.X = velocityInput.X;
            // Stick up becomes -Z because forward is -Z; X and Z are overwritten here, while the
            // D-pad and keys below add unit vectors on top.
            m_VelocityInput.Z = -velocityInput.Y;

            if (context.IsDown(Buttons.DPadUp))
            {
                m_VelocityInput += Vector3.Up;
            }
            if (context.IsDown(Buttons.DPadDown))
            {
                m_VelocityInput += Vector3.Down;
            }
            if (context.IsDown(Keys.A))
            {
                m_VelocityInput += Vector3.Left;
            }
            if (context.IsDown(Keys.D))
            {
                m_VelocityInput += Vector3.Right;
            }
            if (context.IsDown(Keys.W))
            {
                m_VelocityInput += Vector3.Forward;
            }
            if (context.IsDown(Keys.S))
            {
                m_VelocityInput += Vector3.Backward;
            }
            if (context.IsDown(Keys.R))
            {
                m_VelocityInput += Vector3.Up;
            }
            if (context.IsDown(Keys.F))
            {
                m_VelocityInput += Vector3.Down;
            }
            // Recentre the cursor so the next call measures a fresh offset.
            Mouse.SetPosition(screenCenter.X, screenCenter.Y);
        }

        void OnUpdate(GameTime gameTime)
        {
            float AMOUNT_TO_TURN_ENTIRE_SCREEN_USING_GAMEPAD_HORIZONTAL = MathHelper.Pi / 3.0f;
            AMOUNT_TO_TURN_ENTIRE_SCREEN_USING_GAMEPAD_HORIZONTAL *= (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Full right-stick deflection turns π/3 radians per second; at 60 updates per second
            // that is about 0.0175 radians per update. Mouse input is already an angle per frame
            // and is not scaled by time.
            m_GamepadLookInput *= AMOUNT_TO_TURN_ENTIRE_SCREEN_USING_GAMEPAD_HORIZONTAL;
            // Negated so that pushing right decreases yaw and turns right, as the mouse does.
            m_GamepadLookInput.X *= -1;

            m_Yaw += m_MouseLookInput.X + m_GamepadLookInput.X;
            // Keeps yaw within -π to π.
            m_Yaw = MathHelper.WrapAngle(m_Yaw);

            m_Pitch += m_MouseLookInput.Y + m_GamepadLookInput.Y;
            m_Pitch = MathHelper.Clamp(m_Pitch, MIN_PITCH, MAX_PITCH);


            // Create a rotation matrix yaw only and transform the velocity input
            Matrix rotation = Matrix.CreateRotationY(m_Yaw);
            // Only yaw rotates the movement, so W moves horizontally whatever the pitch.
            Vector3 velocity = Vector3.Transform(m_VelocityInput, rotation);
            // Make sure the velocity is unit length.
            float velocityLength = velocity.Length();
            // Longer inputs are cut to unit length so diagonals are not faster: W plus D gives
            // length √2 and becomes 1, while a half-pushed stick keeps 0.5.
            if (velocityLength > 1)
            {
                velocity /= velocityLength;
            }

            // Change to the instantanous position change stepping.
            m_CameraEntity.ApplyImpulse(m_CameraEntity.Position, velocity * FREE_FLY_MOVEMENT_SCALE);

            // The impulse above is applied once per update without scaling by elapsed time, and
            // damping bleeds the velocity off between inputs. The matrices are rebuilt after the
            // angles change so the view reflects this frame's look.
            UpdateCameraMatrices();

            // Clearing the inputs means each is used once; when HandleInput returns early, the
            // camera stops turning and stops pushing.
            m_VelocityInput = Vector3.Zero;
            m_GamepadLookInput = Vector2.Zero;
            m_MouseLookInput = Vector2.Zero;
        }
    }
}
