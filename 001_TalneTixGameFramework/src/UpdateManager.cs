/*
 * On each call, fetches every UpdateableComponent from the game's locator and invokes its OnUpdate
 * with the frame time, in list order, skipping unset delegates. The camera classes register their
 * per-frame logic this way.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    public class UpdateManager
    {
        GameObject m_RootObject;

        public UpdateManager(GameObject rootObject)
        {
            m_RootObject = rootObject;
        }

        public void Update(GameTime gameTime)
        {
            List<FrameworkComponent> components = m_RootObject.Game.Locator.GetComponents(typeof(UpdateableComponent));
            for (int ii = 0; ii < components.Count; ii++)
            {
                UpdateableComponent component = (UpdateableComponent)components[ii];
                if (component.OnUpdate != null)
                {
                    component.OnUpdate(gameTime);
                }
            }
        }
    }
}
