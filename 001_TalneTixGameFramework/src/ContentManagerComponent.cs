/*
 * Owns an XNA ContentManager created from the game's services, and disposing the component
 * disposes that manager and the assets it loaded.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace TalneTix.GameFramework
{
    public class ContentManagerComponent : FrameworkComponent, IDisposable
    {
        public ContentManager ContentManager;

        public ContentManagerComponent(Game game)
        {
            ContentManager =
                new ContentManager(game.Services, "");
        }

        public virtual void Dispose()
        {
            // The field is public, so it may have been set to null after construction.
            if (ContentManager != null)
            {
                ContentManager.Dispose();
            }
        }
    }
}
