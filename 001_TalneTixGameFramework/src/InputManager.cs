/*
 * Refreshes the shared InputContext with the chosen dead-zone mode on each update, then hands that
 * same context to every InputHandlerComponent the locator returns, in list order. Handlers are
 * skipped while the game is inactive or the storage manager is selecting a device.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    public class InputManager
    {
        public GamePadDeadZone GamePadDeadZoneMode;
        InputContext m_InputContext;
        GameObject m_RootObject;

        public InputManager(GameObject rootObject)
        {
            m_RootObject = rootObject;
            m_InputContext = new InputContext();
            GamePadDeadZoneMode = GamePadDeadZone.IndependentAxes;
        }

        public void Update(GameTime gameTime)
        {
            // Refreshed before the early return, so the context keeps tracking input even on
            // frames when no handler runs.
            m_InputContext.Update(gameTime, GamePadDeadZoneMode);

            bool suppress = false;

            if (!m_RootObject.Game.IsActive || suppress || m_RootObject.Game.StorageManager.IsSelectingDevice)
            {
                return;
            }

            // Allow all Input Handlers to handle the input.
            List<FrameworkComponent> handlers = m_RootObject.Game.Locator.GetComponents(typeof (InputHandlerComponent));
            for (int ii = 0; ii < handlers.Count; ii++)
            {
                InputHandlerComponent handler = (InputHandlerComponent)handlers[ii];
                // Components whose HandleInput delegate is unset are skipped.
                if (handler.HandleInput != null)
                {
                    handler.HandleInput(m_InputContext);
                }
            }
        }
    }
}
