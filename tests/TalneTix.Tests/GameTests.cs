/*
 * Runs the real game one frame at a time and checks scene loading, protein pickups, physics
 * resting, the instancing switch, input routing, sound cues, materials, cameras and the grabber.
 * RunningGame builds the game, runs one frame and then finds the "Level" object. A test moves the
 * debug camera or holds keys, steps frames and reads the results back from components. Some checks
 * use reflection to reach private state: the sound bank's cue mappings and Game's Platform.
 * Disposing releases held keys first, so no key stays down into the next test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BEPUphysics.Entities;
using LudumDare;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using TalneTix.GameFramework;
using Xunit;

namespace TalneTix.Tests
{
    /// <summary>
    /// The game as Program starts it, stepped frame by frame.
    /// </summary>
    public sealed class RunningGame : IDisposable
    {
        public readonly LudumDareGame Game;
        public readonly GameObject Level;

        /// <summary>
        /// Setting the current folder to the test output folder makes every relative path land
        /// there, including TestScene.xml and the other XML files the tests write. The level is
        /// looked up only after one frame has run, and Single throws unless exactly one child of
        /// the root is named "Level".
        /// </summary>
        public RunningGame()
        {
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Game = new LudumDareGame();
            Game.RunOneFrame();
            Level = Game.RootGameObject.Children.Single(c => c.Name == "Level");
        }

        /// <summary>
        /// The cast throws InvalidCastException if the active camera is not a DebugCamera. State
        /// searches the level again on each read, so it sees a component added after construction.
        /// </summary>
        public DebugCamera Camera => (DebugCamera)Game.RenderManager.ActiveCamera;
        public GameStateComponent State => Level.Find<GameStateComponent>();

        /// <summary>
        /// Each RunOneFrame is one Game tick, and the input test shows that one tick can hold more
        /// than one update.
        /// </summary>
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++) Game.RunOneFrame();
        }

        /// <summary>
        /// First takes the earliest child with the name, which matters for the level's three
        /// RedProtein children. It throws if the parent has no child by that name.
        /// </summary>
        public Entity Entity(string name, GameObject parent = null) => (parent ?? Level).Children.First(c => c.Name == name).Find<EntityComponent>().Entity;

        /// <summary>
        /// Loads a scene of the given parts, each a name, a transform and any extra XML, under a new
        /// object in the level.
        /// </summary>
        public GameObject Load(params (string Name, Matrix Transform, string Extra)[] parts)
        {
            // Each transform is written row-major as M11 through M44. The "R" format with the
            // invariant culture makes every float round-trip exactly with '.' as the decimal
            // point, whatever the machine's culture. Matrix.Identity, for example, becomes
            // "1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1". Name and Extra are pasted in as raw XML, so Extra
            // can carry child elements such as the Mesh vertices.
            string xml = "<Scene>" + string.Concat(parts.Select(p => "<Part><Name>" + p.Name + "</Name><Transform>" +
                string.Join(",", new[] { p.Transform.M11, p.Transform.M12, p.Transform.M13, p.Transform.M14, p.Transform.M21, p.Transform.M22, p.Transform.M23, p.Transform.M24,
                    p.Transform.M31, p.Transform.M32, p.Transform.M33, p.Transform.M34, p.Transform.M41, p.Transform.M42, p.Transform.M43, p.Transform.M44 }
                    .Select(f => f.ToString("R", CultureInfo.InvariantCulture))) + "</Transform>" + p.Extra + "</Part>")) + "</Scene>";
            // The same file is overwritten on every call. Loading into a new object under Level
            // makes the loaded parts that object's children, apart from the level's own children.
            File.WriteAllText("TestScene.xml", xml);
            var scene = new GameObject("TestScene", Level);
            SceneLoader.LoadScene("TestScene.xml", "LudumDare.GameObjects", scene);
            return scene;
        }

        public void Dispose()
        {
            // Holding no keys releases whatever a test left held. The input test shows Hold()
            // making K read as up.
            Input.Hold();
            Game.Dispose();
        }
    }

    public class GameTests
    {
        /// <summary>
        /// A single triangle in the plane y = -5, spanning x 10 to 12 and z -1 to 1, given as raw
        /// XML for SceneryMesh parts. The falling test relies on x = 11 lying over it and x = 14
        /// lying outside it.
        /// </summary>
        const string Mesh = "<Vertices><Vertex>10,-5,-1</Vertex><Vertex>12,-5,-1</Vertex><Vertex>11,-5,1</Vertex></Vertices><Indices>0,1,2,</Indices>";

        /// <summary>
        /// Reads the bank's private m_CueMappings through reflection. The dictionary indexer throws
        /// KeyNotFoundException for a cue with no mapping.
        /// </summary>
        static SoundEffectInstance[] Instances(SoundBankComponent bank, string cue) =>
            ((Dictionary<string, SoundEffectInstance[]>)typeof(SoundBankComponent).GetField("m_CueMappings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bank))[cue];

        [Fact]
        public void TheLevelIsBuiltFromItsSceneXml()
        {
            using (var game = new RunningGame())
            {
                // The expected sequence fixes the order as well as the names, so the three
                // RedProtein entries must come between SceneryMesh and YellowProtein.
                Assert.Equal(new[] { "FlyingCamera", "FpsCounter", "Crosshair", "DebugGrabber", "SceneryMesh", "RedProtein", "RedProtein", "RedProtein", "YellowProtein", "Ball" },
                    game.Level.Children.Select(c => c.Name));

                Matrix rotation = Matrix.CreateRotationY(MathHelper.PiOver2);
                // "RedProtein.007" is expected to load as RedProtein and "Unknown.001" to produce
                // no child. The loaded protein's entity is expected at the translation (2, 3, -4);
                // the 2x scale does not show up in its position. Orientations are compared by
                // |dot| > 0.9999 because q and -q are the same rotation.
                var scene = game.Load(("RedProtein.007", Matrix.CreateScale(2) * rotation * Matrix.CreateTranslation(2, 3, -4), ""),
                    ("Unknown.001", Matrix.Identity, ""), ("SceneryMesh", Matrix.Identity, Mesh));
                Assert.Equal(new[] { "RedProtein", "SceneryMesh" }, scene.Children.Select(c => c.Name));
                Entity protein = game.Entity("RedProtein", scene);
                Assert.Equal(new Vector3(2, 3, -4), protein.Position, new Vector3Comparer());
                Assert.True(Math.Abs(Quaternion.Dot(Quaternion.CreateFromRotationMatrix(rotation), protein.Orientation)) > 0.9999f);
                // Everything from the first dot on is dropped, so "RedProtein.001.002" becomes
                // "RedProtein".
                Assert.Equal("RedProtein", new PartSettings("RedProtein.001.002").Name);
            }
        }

        [Fact]
        public void TouchingARedProteinCountsItOnceAndRemovesIt()
        {
            using (var game = new RunningGame())
            {
                GameObject protein = game.Level.Children.First(c => c.Name == "RedProtein");
                Entity entity = protein.Find<EntityComponent>().Entity;
                // Putting the camera 0.8 units along +Z from the protein is expected to count as
                // touching it within a single frame.
                game.Camera.Position = entity.Position + new Vector3(0, 0, 0.8f);
                game.Frames(1);

                // After one frame, four things must all hold: the count is 1, the object has left
                // the level, its entity has left the physics space (Space is null), and at least
                // one pickup sound instance is playing.
                Assert.Equal(1, game.State.RedProteins);
                Assert.DoesNotContain(protein, game.Level.Children);
                Assert.Null(entity.Space);
                Assert.Contains(Instances(game.Level.Find<SoundBankComponent>(), "ProteinPickup"), i => i.State == SoundState.Playing);
                // Three more frames keep the count at 1, so a removed protein is never counted
                // twice. Red proteins leave the polyp toggle false.
                game.Frames(3);
                Assert.Equal(1, game.State.RedProteins);
                Assert.False(game.State.PolypToggleState);
            }
        }

        [Fact]
        public void EachYellowProteinFlipsThePolypToggle()
        {
            using (var game = new RunningGame())
            {
                var scene = game.Load(("YellowProtein", Matrix.CreateTranslation(0, 1, -12), ""));
                game.Camera.Position = game.Entity("YellowProtein").Position;
                game.Frames(1);
                Assert.True(game.State.PolypToggleState);
                game.Camera.Position = game.Entity("YellowProtein", scene).Position;
                game.Frames(1);
                Assert.False(game.State.PolypToggleState);
                Assert.Empty(scene.Children);
                Assert.Equal(0, game.State.RedProteins);
            }
        }

        [Fact]
        public void TheSampleBallFallsAndRestsOnTheScenery()
        {
            using (var game = new RunningGame())
            {
                Entity ball = game.Entity("Ball");
                // After 60 frames the ball must rest at y 0.25 (checked to two decimal places) and
                // stay there for 20 more frames. Its x and z stay at -3 and -5, so it fell
                // straight down.
                Assert.True(ball.IsDynamic);
                game.Frames(60);
                Assert.Equal(0.25f, ball.Position.Y, 2);
                game.Frames(20);
                Assert.Equal(0.25f, ball.Position.Y, 2);
                Assert.Equal(new Vector3(-3, 0.25f, -5), ball.Position, new Vector3Comparer());
            }
        }

        [Fact]
        public void ASceneryMeshStopsOnlyWhatFallsOnIt()
        {
            using (var game = new RunningGame())
            {
                // The mesh is child 0, so the two samples are children 1 and 2. The one dropped at
                // x 11 rests at -4.75, which is 0.25 above the mesh plane at y = -5. The one at x
                // 14 lies outside the triangle's x range of 10 to 12 and keeps falling below -6.
                var scene = game.Load(("SceneryMesh", Matrix.Identity, Mesh),
                    ("Sample", Matrix.CreateTranslation(11, -4, 0), ""), ("Sample", Matrix.CreateTranslation(14, -4, 0), ""));
                Entity onMesh = scene.Children[1].Find<EntityComponent>().Entity;
                Entity beside = scene.Children[2].Find<EntityComponent>().Entity;
                game.Frames(50);
                Assert.Equal(-4.75f, onMesh.Position.Y, 2);
                Assert.True(beside.Position.Y < -6);
            }
        }

        [Fact]
        public void DisableInstancingDrawsProteinsAsPlainModels()
        {
            using (var game = new RunningGame())
            {
                try
                {
                    // DisableInstancing is a static setting, so the finally block resets it even
                    // when an assertion fails, and other tests keep instancing. Only parts loaded
                    // while it is set get plain ModelComponents; the level's protein, loaded
                    // earlier, keeps its InstancedModelComponent. The last frame checks that the
                    // plain models draw without throwing.
                    DebugSettings.DisableInstancing = true;
                    var scene = game.Load(("RedProtein", Matrix.CreateTranslation(0, 1, -3), ""), ("YellowProtein", Matrix.CreateTranslation(1, 1, -3), ""));
                    foreach (GameObject protein in scene.Children)
                    {
                        Assert.NotNull(protein.Find<ModelComponent>());
                        Assert.Null(protein.Find<InstancedModelComponent>());
                    }
                    Assert.NotNull(game.Level.Children.First(c => c.Name == "RedProtein").Find<InstancedModelComponent>());
                    game.Frames(1);
                }
                finally
                {
                    DebugSettings.DisableInstancing = false;
                }
            }
        }

        [Fact]
        public void InputReachesActiveHandlersWhileTheWindowIsActive()
        {
            using (var game = new RunningGame())
            {
                var seen = new List<string>();
                var handlers = new GameObject("Handlers", game.Level);
                // Each update appends "IsDown IsSinglePress" for K. The inactive handler under
                // "Off" would append "inactive", and the later Distinct check, which must yield
                // only "True False", proves that it never runs.
                handlers.AddComponent(new InputHandlerComponent(c => seen.Add(c.IsDown(Keys.K) + " " + c.IsSinglePress(Keys.K))));
                new GameObject("Off", handlers).AddComponent(new InputHandlerComponent(c => seen.Add("inactive")) { IsActive = false });

                // A frame may hold more than one update; the press is single only in the first.
                Input.Hold(Keys.K);
                game.Frames(2);
                Assert.Equal("True True", seen[0]);
                Assert.Equal(new[] { "True False" }, seen.Skip(1).Distinct());

                // Clearing IsActive on Game's private Platform object stands for the window losing
                // focus. For two frames no handler may add an entry. After focus returns with no
                // keys held, the first new entry must be "False False".
                object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.Game);
                platform.GetType().GetProperty("IsActive").SetValue(platform, false);
                int count = seen.Count;
                game.Frames(2);
                Assert.Equal(count, seen.Count);
                platform.GetType().GetProperty("IsActive").SetValue(platform, true);
                Input.Hold();
                game.Frames(1);
                Assert.Equal("False False", seen[count]);
            }
        }

        [Fact]
        public void InputContextReadsPadAndMouseButtons()
        {
            // InputContext is used on its own, without a game, and only pad index 2
            // (PlayerIndex.Three) holds A. IsDown(Buttons.A) with no player is true while
            // PlayerIndex.One is false, so the call with no player looks at every pad. The fifth
            // MouseState argument is the middle button.
            var context = new InputContext();
            context.CurrentGamePadStates[2] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A);
            context.CurrentMouseState = new MouseState(0, 0, 0, ButtonState.Released, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            Assert.True(context.IsDown(Buttons.A));
            Assert.False(context.IsDown(Buttons.A, PlayerIndex.One));
            Assert.True(context.IsSinglePress(Buttons.A));
            Assert.True(context.IsDown(MouseButton.Middle));
            Assert.False(context.IsDown(MouseButton.Left));
            Assert.True(context.IsSinglePress(MouseButton.Middle));

            // Copying the current states into the last states turns both single presses false
            // while IsDown stays true. A single press therefore means down now and up in the last
            // state.
            context.LastGamePadStates[2] = context.CurrentGamePadStates[2];
            context.LastMouseState = context.CurrentMouseState;
            Assert.False(context.IsSinglePress(Buttons.A, PlayerIndex.Three));
            Assert.False(context.IsSinglePress(MouseButton.Middle));
            Assert.True(context.IsDown(MouseButton.Middle));
        }

        [Fact]
        public void SoundCuesPlayOnFreeInstances()
        {
            using (var game = new RunningGame())
            {
                var bank = game.Level.Find<SoundBankComponent>();
                // Four instances serve the ProteinPickup cue, and none of them loops. After five
                // plays all four are playing. SetVolume reaches every instance, and an unmapped
                // cue throws KeyNotFoundException.
                SoundEffectInstance[] instances = Instances(bank, "ProteinPickup");
                Assert.Equal(4, instances.Length);
                Assert.All(instances, i => Assert.False(i.IsLooped));
                for (int i = 0; i < 5; i++) bank.Play("ProteinPickup");
                Assert.All(instances, i => Assert.Equal(SoundState.Playing, i.State));
                bank.SetVolume("ProteinPickup", 0.5f);
                Assert.All(instances, i => Assert.Equal(0.5f, i.Volume));
                Assert.Throws<KeyNotFoundException>(() => bank.Play("Missing"));
            }
        }

        [Fact]
        public void MaterialsLoadByNameWithTheirTextures()
        {
            using (var game = new RunningGame())
            {
                var materials = game.Level.Find<MaterialSetComponent>();
                // Lookups go by material name. A missing name throws KeyNotFoundException, and two
                // materials with the same name throw ArgumentException when the set is built.
                Assert.Equal(Color.Yellow.ToVector4(), materials["YellowProtein"].Tint);
                Assert.NotNull(materials["RedProtein"].ColorTexture);
                Assert.NotNull(materials["RedProtein"].NormalTexture);
                Assert.Throws<KeyNotFoundException>(() => materials["Missing"]);

                File.WriteAllText("Duplicates.xml", "<ArrayOfMaterial><Material><Name>A</Name></Material><Material><Name>A</Name></Material></ArrayOfMaterial>");
                Assert.Throws<ArgumentException>(() => new MaterialSetComponent(game.Level, "Duplicates.xml"));

                // Reload reads the set's own file again.
                File.WriteAllText("Reloaded.xml", "<ArrayOfMaterial><Material><Name>A</Name></Material></ArrayOfMaterial>");
                // The file is rewritten after construction, so after Reload only B is found and A
                // throws.
                var reloaded = new MaterialSetComponent(game.Level, "Reloaded.xml");
                File.WriteAllText("Reloaded.xml", "<ArrayOfMaterial><Material><Name>B</Name></Material></ArrayOfMaterial>");
                reloaded.Reload();
                Assert.Equal("B", reloaded["B"].Name);
                Assert.Throws<KeyNotFoundException>(() => reloaded["A"]);
            }
        }

        [Fact]
        public void CamerasFlyOnKeysAndLookAtTheirTarget()
        {
            using (var game = new RunningGame())
            {
                Vector3 start = game.Camera.Position;
                // Holding W for ten frames must move the camera toward -Z with no change in X.
                // Holding R must raise it.
                Input.Hold(Keys.W);
                game.Frames(10);
                Input.Hold();
                Vector3 flown = game.Camera.Position - start;
                Assert.True(flown.Z < -0.1f);
                Assert.Equal(0, flown.X, 3);
                Input.Hold(Keys.R);
                game.Frames(5);
                Assert.True(game.Camera.Position.Y > start.Y);
                Input.Hold();
                // The cursor is parked at the middle of the window, not of the display.
                Rectangle window = game.Game.Window.ClientBounds;
                Assert.Equal(new Point(window.Width / 2, window.Height / 2), Mouse.GetState().Position);

                var ball = game.Level.Children.First(c => c.Name == "Ball");
                // The follower is given its own position after it is added. One frame later its
                // ViewInverse.Forward must be the unit vector toward the ball. The camera built
                // with (1, 0, 0) ends up facing +X.
                var follower = new FixedCamera(ball);
                game.Level.Add(follower);
                follower.Position = new Vector3(0, 5, 5);
                var fixedPoint = new FixedCamera(new Vector3(1, 0, 0));
                game.Level.Add(fixedPoint);
                game.Frames(1);
                Vector3 toBall = Vector3.Normalize(ball.Find<EntityComponent>().Entity.Position - follower.Position);
                Assert.Equal(toBall, follower.Find<CameraComponent>().ViewInverse.Forward, new Vector3Comparer());
                Assert.Equal(Vector3.UnitX, fixedPoint.Find<CameraComponent>().ViewInverse.Forward, new Vector3Comparer());
            }
        }

        [Fact]
        public void TheGrabberHoldsTheBallInFrontAndLetsGo()
        {
            using (var game = new RunningGame())
            {
                Entity ball = game.Entity("Ball");
                game.Frames(60);
                // Look at the resting ball from four units behind and above it.
                Vector3 eye = ball.Position + new Vector3(0, 0.75f, 4);
                // atan2(-0.75, 4) is about -0.1853 rad, or -10.62 degrees, which tips the view
                // down by the 0.75 drop over the 4 units back.
                float pitch = MathHelper.ToDegrees((float)Math.Atan2(-0.75, 4));
                game.Camera.SetPosition(eye, pitch, 0);
                game.Frames(2);

                // G is held for two frames to grab the ball, and the camera is then raised 2
                // units. The expected position is the camera's translation plus its forward vector
                // times the grab distance. That distance is |eye - (-3, 0.25, -5)| = sqrt(0.75² +
                // 4²), about 4.07, within 0.05.
                Input.Hold(Keys.G);
                game.Frames(2);
                game.Camera.SetPosition(eye + new Vector3(0, 2, 0), pitch, 0);
                game.Frames(10);
                Matrix view = game.Camera.Find<CameraComponent>().ViewInverse;
                // As far in front of the camera as when it was grabbed.
                Assert.Equal(view.Translation + view.Forward * (eye - new Vector3(-3, 0.25f, -5)).Length(), ball.Position, new NearComparer(0.05f));

                // Two frames after G is released the height is recorded. Ten frames later the ball
                // must be more than 0.1 lower, so it is falling again.
                Input.Hold();
                game.Frames(2);
                float released = ball.Position.Y;
                game.Frames(10);
                Assert.True(ball.Position.Y < released - 0.1f);

                // A kinematic protein stays where it is.
                Entity protein = game.Entity("YellowProtein");
                Vector3 proteinAt = protein.Position;
                // The same grab and 2-unit lift aimed at a protein must leave its position exactly
                // equal.
                game.Camera.SetPosition(proteinAt + new Vector3(0, 0, 3), 0, 0);
                game.Frames(2);
                Input.Hold(Keys.G);
                game.Frames(2);
                game.Camera.SetPosition(proteinAt + new Vector3(0, 2, 3), 0, 0);
                game.Frames(5);
                Assert.Equal(proteinAt, protein.Position);
            }
        }
    }

    /// <summary>
    /// Equals is true only when the distance is strictly below the tolerance. GetHashCode returns a
    /// constant 0, so Equals alone decides. Assert.Equal with a comparer calls Equals.
    /// </summary>
    public class NearComparer : IEqualityComparer<Vector3>
    {
        private readonly float m_Tolerance;
        public NearComparer(float tolerance) { m_Tolerance = tolerance; }
        public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < m_Tolerance;
        public int GetHashCode(Vector3 v) => 0;
    }
}
