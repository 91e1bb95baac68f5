using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace TalneTix.GameFramework
{
    public class GameBase : Game
    {
        /// <summary>
        /// A pointer to the most base-level node of the supergraph, i.e: your parent.
        /// All GameObject's you create should be added to this object as a child.
        /// </summary>
        public GameObject RootGameObject;
        public InputManager InputManager;
        public RenderManager RenderManager;
        public PhysicsManager PhysicsManager;
        public ScreenManager ScreenManager;
        public StorageManager StorageManager;
        public UpdateManager UpdateManager;
        public Locator Locator;
        public SignedInGamer Gamer;
        public GraphicsDeviceManager GraphicsDeviceManager;

        public GameBase()
        {
            GraphicsDeviceManager = new GraphicsDeviceManager(this);
        }

        /// <summary>
        /// A gamer has signed in.
        /// </summary>
        private void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            // Only the player-one sign-in is kept. Other players' sign-ins are ignored.
            if (e.Gamer.PlayerIndex == PlayerIndex.One)
            {
                Gamer = e.Gamer;
            }
        }

        /// <summary>
        /// Subscribes SignedInGamer_SignedIn, so Gamer holds the player-one gamer once one signs in.
        /// </summary>
        protected void InitializeGamerServices()
        {
            SignedInGamer.SignedIn += SignedInGamer_SignedIn;
        }

        protected void InitializeManagers()
        {
            // Don't like this being declared in the constructor args for the GameObjects, but can't think of a better way to do it. Truly sucks.
            InputManager = new InputManager(RootGameObject);
            UpdateManager = new UpdateManager(RootGameObject);
            RenderManager = new RenderManager(RootGameObject);
            ScreenManager = new ScreenManager(RootGameObject);
            PhysicsManager = new PhysicsManager(RootGameObject);
            StorageManager = new StorageManager(RootGameObject);
            Locator = new Locator(RootGameObject);
        }

        protected void InitializeRootObject()
        {
            RootGameObject = new GameObject("Root");

            // Game and the content component are set up before any child uses GetContentManager.
            RootGameObject.Game = this;
            var contentComponent = new ContentManagerComponent(this);
            RootGameObject.AddComponent(contentComponent);
        }

        protected void UpdateManagers(GameTime gameTime)
        {
            // This order is each frame's update order. Input is read before physics, physics steps
            // before general updates, and screens update last, so they see this frame's results.
            Locator.Update();
            StorageManager.Update(gameTime);
            InputManager.Update(gameTime);
            PhysicsManager.Update(gameTime);
            UpdateManager.Update(gameTime);
            ScreenManager.Update(gameTime);
        }

        protected void PerformDrawing(GameTime gameTime)
        {
            RenderManager.Draw(gameTime);
        }

        protected override void Dispose(bool calledByUserCode)
        {
            if (calledByUserCode)
            {
                // Managed objects are disposed only on an explicit Dispose and never from the
                // finalizer path.
                RootGameObject.Dispose();
            }
            base.Dispose(calledByUserCode);
        }
    }
}
