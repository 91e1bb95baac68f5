using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TalneTix.GameFramework;
using Xunit;

// A MonoGame Game must be made and run on one thread, one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalneTix.Tests
{
    /// <summary>
    /// A GameBase that makes its managers as a game does and lets a test run frames of its own.
    /// </summary>
    public class TestGame : GameBase
    {
        private TimeSpan m_Total;

        public TestGame()
        {
            // Tests run from the runner's working directory, so the test binaries' folder is made
            // current, and any path the game opens relative to it resolves there.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            // MonoGame's RunOneFrame calls Initialize on the first tick and then runs one update
            // and draw. The managers therefore exist once the constructor returns.
            RunOneFrame();
        }

        protected override void Initialize()
        {
            // Gamer services, the root object and the managers are set up before base.Initialize.
            InitializeGamerServices();
            InitializeRootObject();
            InitializeManagers();
            base.Initialize();
        }

        public void Frame(float seconds = 1 / 60f)
        {
            // The total is advanced before the GameTime is built. Two default frames give totals
            // of 1/60 s and 2/60 s, each with 1/60 s elapsed.
            var gameTime = new GameTime(m_Total += TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(seconds));
            UpdateManagers(gameTime);
            // The managers are updated and drawn directly, without Game's own timing loop.
            PerformDrawing(gameTime);
        }

        public Color Pixel(float x, float y)
        {
            var pixel = new Color[1];
            int width = GraphicsDevice.PresentationParameters.BackBufferWidth, height = GraphicsDevice.PresentationParameters.BackBufferHeight;
            // x and y are fractions of the back buffer. On an 800 by 480 buffer, (0.5, 0.5) reads
            // the pixel at (400, 240).
            GraphicsDevice.GetBackBufferData(new Rectangle((int)(x * width), (int)(y * height), 1, 1), pixel, 0, 1);
            return pixel[0];
        }
    }

    public static class Time
    {
        /// <summary>
        /// Only the elapsed time is set and the total stays zero. This suits code that reads
        /// ElapsedGameTime alone.
        /// </summary>
        public static GameTime Seconds(double seconds) => new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
    }

    public static class Input
    {
        /// <summary>
        /// Holds keys down as the platform's keyboard events would.
        /// </summary>
        public static void Hold(params Keys[] keys)
        {
            // SetKeys is non-public and static, so it is found by reflection and invoked with no
            // instance.
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new List<Keys>(keys) });
        }
    }
}

namespace TalneTix.Tests
{
    public static class Scenes
    {
        public const string Materials = @"<ArrayOfMaterial>
  <Material><Name>Default</Name></Material>
  <Material><Name>Green</Name><Tint><X>0</X><Y>1</Y><Z>0</Z><W>1</W></Tint></Material>
  <Material><Name>Blue</Name><Tint><X>0</X><Y>0</Y><Z>1</Z><W>1</W></Tint></Material>
</ArrayOfMaterial>";

        /// <summary>
        /// A scene with the tests' materials and an active camera at (0, 0, 2) looking at the origin.
        /// </summary>
        public static GameObject Make(TestGame game)
        {
            string path = System.IO.Path.Combine(AppContext.BaseDirectory, "TestMaterials.xml");
            // Every Make writes the same file again, so the last call's text is what gets loaded.
            System.IO.File.WriteAllText(path, Materials);
            var scene = new GameObject("Scene", game.RootGameObject);
            scene.AddComponent(new MaterialSetComponent(scene, path));
            var camera = new GameObject("Camera", scene);
            camera.AddComponent(new CameraComponent());
            // Without an active camera the scene has no view to draw from.
            game.RenderManager.ActiveCamera = camera;
            return scene;
        }

        public static GameObject Place(GameObject parent, FrameworkComponent component, Matrix world)
        {
            var gameObject = new GameObject("Placed", parent);
            gameObject.AddComponent(component);
            gameObject.AddComponent(new PreTransformComponent(world));
            return gameObject;
        }
    }
}
