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
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            RunOneFrame();
        }

        protected override void Initialize()
        {
            InitializeGamerServices();
            InitializeRootObject();
            InitializeManagers();
            base.Initialize();
        }

        public void Frame(float seconds = 1 / 60f)
        {
            var gameTime = new GameTime(m_Total += TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(seconds));
            UpdateManagers(gameTime);
            PerformDrawing(gameTime);
        }

        public Color Pixel(float x, float y)
        {
            var pixel = new Color[1];
            int width = GraphicsDevice.PresentationParameters.BackBufferWidth, height = GraphicsDevice.PresentationParameters.BackBufferHeight;
            GraphicsDevice.GetBackBufferData(new Rectangle((int)(x * width), (int)(y * height), 1, 1), pixel, 0, 1);
            return pixel[0];
        }
    }

    public static class Input
    {
        /// <summary>
        /// Holds keys down as the platform's keyboard events would.
        /// </summary>
        public static void Hold(params Keys[] keys)
        {
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new List<Keys>(keys) });
        }
    }
}
