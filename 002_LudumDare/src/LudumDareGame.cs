/*
 * Builds the whole scene once at start-up, a Level object with physics, materials, sounds, state
 * and lights, a camera whose physics body is the player, helper objects and then the scene file,
 * and each frame updates the managers before drawing.
 */
using BEPUphysics.CollisionRuleManagement;
using Microsoft.Xna.Framework;
using TalneTix.GameFramework;

namespace LudumDare
{
    public class LudumDareGame : GameBase
    {
        protected override void Initialize()
        {
            InitializeGamerServices();
            // The root object exists before the level, which is created as its child.
            InitializeRootObject();
            InitializeManagers();

            var level = new GameObject("Level", RootGameObject);
            var physics = new PhysicsSpaceComponent();
            // A new space has no gravity, and the Sample ball has to fall.
            physics.Space.ForceUpdater.Gravity = new Vector3(0, -9.81f, 0);
            level.AddComponent(physics);
            level.AddComponent(new MaterialSetComponent(level, "Content/Materials/Materials.xml"));
            level.AddComponent(new SoundBankComponent(level, "Content/Sounds/Cues.xml"));
            level.AddComponent(new GameStateComponent());
            level.AddComponent(new AmbientLightComponent());
            level.AddComponent(new DirectionalLightComponent());

            // The camera is the player, and the proteins must see it touch them.
            var camera = new DebugCamera(level);
            RenderManager.ActiveCamera = camera;
            var player = camera.Find<EntityComponent>().Entity.CollisionInformation;
            player.Tag = new CollideableTag { IsPlayer = true };
            // Normal replaces the default Defer, so this collidable's rule is set on itself.
            player.CollisionRules.Personal = CollisionRule.Normal;

            new FpsCounter(level);
            new Crosshair(level);
            new DebugGrabber(level);

            // The scene's parts are added under the level after its components exist.
            SceneLoader.LoadScene("Content/Levels/Level.xml", "LudumDare.GameObjects", level);

            base.Initialize();
        }

        protected override void Update(GameTime gameTime)
        {
            // Managers step before the base class updates its game components.
            UpdateManagers(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            PerformDrawing(gameTime);
            base.Draw(gameTime);
        }
    }
}
