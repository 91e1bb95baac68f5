using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    public class PhysicsManager
    {
        #region Physics-related Fields
        // Model drawer to show simulated biocules
        public BEPUphysicsDrawer.Models.ModelDrawer Drawer;
        public bool DrawerEnabled;
        #endregion

        #region Private Fields

        GameObject m_RootObject;

        #endregion

        #region Constructors
        public PhysicsManager(GameObject rootObject)
        {
            m_RootObject = rootObject;

            // This doesn't quite fit in with the normal drill, but whatever.
            m_RootObject.Game.Content.RootDirectory = "GameFrameworkContent/BepuPhysicsDrawer";

            Drawer = new BEPUphysicsDrawer.Models.BruteModelDrawer(m_RootObject.Game);
            Drawer.IsWireframe = false;
            DrawerEnabled = true;
        }
        #endregion

        #region Methods

        public void Update(GameTime gameTime)
        {
            // Relies on the locator having been updated this frame. The list holds every
            // PhysicsSpaceComponent reached in the scene graph, in depth-first order.
            List<FrameworkComponent> spaceComponents = m_RootObject.Game.Locator.GetComponents(typeof(PhysicsSpaceComponent));
            for (int i = 0; i < spaceComponents.Count; i++)
            {
                PhysicsSpaceComponent spaceComponent = (PhysicsSpaceComponent)spaceComponents[i];
                if (spaceComponent.IsActive)
                {
                // Each space advances by the real elapsed frame time, so a long frame gives one
                // large step.
                float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
                spaceComponent.Space.Update(dt);

                HandleCustomExtensions(spaceComponent.Space);
                }
            }

            // Update the drawer to show the simulated objects
            Drawer.Update();
        }

        /// <summary>
        /// Handle behaviour of entities that are unique to this game,
        /// not something one would expect in a generic physics engine.
        /// </summary>
        void HandleCustomExtensions(BEPUphysics.Space space)
        {
            // Iterate through joints and see if any are broken
            // Backwards, so removing a joint does not skip the one after it.
            for (int i = space.Solver.SolverUpdateables.Count - 1; i >= 0; i--)
            {
                // Exact type match: subclasses of BreakableWeldJoint are not checked here.
                if (space.Solver.SolverUpdateables[i].GetType() == typeof(BreakableWeldJoint))
                {
                    BreakableWeldJoint joint = (BreakableWeldJoint)space.Solver.SolverUpdateables[i];
                    // A strain equal to MaxStrain keeps the joint. Only a strictly greater one
                    // breaks it.
                    if (joint.CombinedStrain > joint.MaxStrain)
                    {
                        // Once removed, the joint no longer holds the two entities together.
                        space.Remove(joint);
                    }
                }
            }
        }
        #endregion
    }
}
