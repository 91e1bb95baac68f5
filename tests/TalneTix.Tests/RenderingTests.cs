/*
 * Draws small scenes through TestGame and checks pixel colours, and also tests text wrapping and
 * cloning, skinned animation timing, particle lifetimes and shadow cascades. Scenes.Make builds a
 * scene that holds a material set with Green and Blue, and Scenes.Place adds a model component at
 * a transform. Frame steps the game, optionally by a number of seconds as the fade and particle
 * checks use it, and Pixel reads the back buffer at a fraction of its width and height. The plain
 * effects output the tint unshaded, so exact colours such as Lime can be asserted. LightSkyBlue is
 * what empty screen reads back as.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Particle3DSample;
using TalneTix.GameFramework;
using Xunit;
using static TalneTix.Tests.Time;

namespace TalneTix.Tests
{
    public class RenderingTests
    {
        [Fact]
        public void AFrameUpdatesAfterPhysicsAndDraws()
        {
            using (var game = new TestGame())
            {
                var scene = Scenes.Make(game);
                // A space with gravity (0, -10, 0) holds a unit sphere at the origin. The first
                // updateable records how many times it ran and the ball's height.
                var space = new PhysicsSpaceComponent();
                space.Space.ForceUpdater.Gravity = new Vector3(0, -10, 0);
                scene.AddComponent(space);
                var ball = new BEPUphysics.Entities.Prefabs.Sphere(Vector3.Zero, 1, 1);
                space.Space.Add(ball);
                float seen = 0;
                int calls = 0;
                scene.AddComponent(new UpdateableComponent(time => { calls++; seen = ball.Position.Y; }));
                // The inactive updateable would add 100 to calls, so calls == 1 proves it never
                // ran and the active one ran exactly once. seen < 0 proves the physics step came
                // before the update in the same frame.
                scene.AddComponent(new UpdateableComponent(time => calls += 100) { IsActive = false });
                // The SkyCube model scaled by 0.25 with the Green material covers the centre
                // pixel, which must read Lime.
                var cube = new ModelComponent { Model = game.RootGameObject.GetContentManager().Load<Model>("GameFrameworkContent/Models/SkyCube"), Material = scene.Find<MaterialSetComponent>()["Green"] };
                Scenes.Place(scene, cube, Matrix.CreateScale(0.25f));

                game.Frame();
                Assert.Equal(1, calls);
                Assert.True(seen < 0);
                Assert.Equal(Color.Lime, game.Pixel(0.5f, 0.5f));
            }
        }

        [Fact]
        public void ModelsShowTheirTintAndFiltersHideMeshes()
        {
            using (var game = new TestGame())
            {
                var scene = Scenes.Make(game);
                var materials = scene.Find<MaterialSetComponent>();
                var content = game.RootGameObject.GetContentManager();
                // The plain cube sits at x -0.5 and reads at 0.36 of the width; the instanced cube
                // sits at x +0.5 and reads at 0.64. The tinted cube is 0.6 higher, which on screen
                // is 0.3 of the height because y grows downward. Its InstanceTint overrides the
                // material, so it must read Red.
                var cube = new ModelComponent { Model = content.Load<Model>("GameFrameworkContent/Models/SkyCube"), Material = materials["Green"] };
                Scenes.Place(scene, cube, Matrix.CreateScale(0.25f) * Matrix.CreateTranslation(-0.5f, 0, 0));
                var instanced = new InstancedModelComponent { Model = content.Load<Model>("GameFrameworkContent/Models/SkyCube"), Material = materials["Green"] };
                Scenes.Place(scene, instanced, Matrix.CreateScale(0.25f) * Matrix.CreateTranslation(0.5f, 0, 0));
                var tinted = new InstancedModelComponent { Model = instanced.Model, Material = materials["Green"], InstanceTint = Color.Red.ToVector4() };
                Scenes.Place(scene, tinted, Matrix.CreateScale(0.25f) * Matrix.CreateTranslation(0.5f, 0.6f, 0));
                // The three lights are added so that their parameters get set on the effects. With
                // the plain shaders the colours still come out flat.
                scene.AddComponent(new DirectionalLightComponent());
                scene.AddComponent(new AmbientLightComponent());
                scene.AddComponent(new PointLightComponent());

                game.Frame();
                Assert.Equal(Color.Lime, game.Pixel(0.36f, 0.5f));
                Assert.Equal(Color.Lime, game.Pixel(0.64f, 0.5f));
                Assert.Equal(Color.Red, game.Pixel(0.64f, 0.3f));
                Assert.Equal(Color.LightSkyBlue, game.Pixel(0.05f, 0.05f));

                // A filter hides the meshes it lists, or with DrawSelected shows only those.
                string meshName = cube.Model.Meshes[0].Name;
                // HideSelected with the model's only mesh clears that spot to background,
                // DrawSelected with the same name draws it again, and a name the model lacks
                // leaves nothing drawn.
                cube.MeshFilter = new[] { meshName };
                cube.MeshFilterMode = MeshFilterMode.HideSelected;
                game.Frame();
                Assert.Equal(Color.LightSkyBlue, game.Pixel(0.36f, 0.5f));
                cube.MeshFilterMode = MeshFilterMode.DrawSelected;
                game.Frame();
                Assert.Equal(Color.Lime, game.Pixel(0.36f, 0.5f));
                cube.MeshFilter = new[] { "Other" + meshName };
                game.Frame();
                Assert.Equal(Color.LightSkyBlue, game.Pixel(0.36f, 0.5f));

                // A per-mesh material replaces the group's for that component only.
                cube.MeshFilter = null;
                // The second cube shares the same Model. MeshMaterials is keyed by the mesh's
                // parent bone name, not the mesh name. The blue override changes only the first
                // cube at 0.36/0.5, and the shared model still reads Lime at 0.36/0.3.
                Scenes.Place(scene, new ModelComponent { Model = cube.Model, Material = materials["Green"] }, Matrix.CreateScale(0.25f) * Matrix.CreateTranslation(-0.5f, 0.6f, 0));
                cube.MeshMaterials[cube.Model.Meshes[0].ParentBone.Name] = materials["Blue"];
                game.Frame();
                Assert.Equal(Color.Blue, game.Pixel(0.36f, 0.5f));
                Assert.Equal(Color.Lime, game.Pixel(0.36f, 0.3f));

                // The sky cube surrounds the camera in its tint, behind every model.
                new SkyCubeComponent(scene) { Tint = Color.Orange.ToVector4() };
                game.Frame();
                Assert.Equal(Color.Orange, game.Pixel(0.05f, 0.05f));
                Assert.Equal(Color.Blue, game.Pixel(0.36f, 0.5f));

                // The debug views: no HDR still copies the scene; the shadow map replaces it.
                game.RenderManager.HdrEnabled = false;
                game.RenderManager.WireframeEnabled = true;
                game.Frame();
                Assert.Equal(Color.Orange, game.Pixel(0.05f, 0.05f));
                game.RenderManager.DisplayShadowMap = true;
                game.Frame();
                Assert.NotEqual(Color.Orange, game.Pixel(0.05f, 0.05f));

                // A light that is no longer found is no longer used.
                var lighting = new LightingParameters();
                lighting.Update(game.Locator);
                Assert.NotNull(lighting.Ambient);
                scene.Find<AmbientLightComponent>().Visible = false;
                game.Locator.Update();
                lighting.Update(game.Locator);
                Assert.Null(lighting.Ambient);
            }
        }

        [Fact]
        public void FramesAreDumpedToImageFiles()
        {
            using (var game = new TestGame())
            {
                var scene = Scenes.Make(game);
                Scenes.Place(scene, new ModelComponent { Model = game.RootGameObject.GetContentManager().Load<Model>("GameFrameworkContent/Models/SkyCube"), Material = scene.Find<MaterialSetComponent>()["Blue"] }, Matrix.CreateScale(0.25f));
                // The code names a Windows folder; elsewhere that name is a file in the current folder.
                string frame = @"C:\temp\RenderedFrames\00000.jpg";
                // Deleting the file first means a file left by an earlier run cannot make the test
                // pass. The setting is named Png, but the first two bytes must be FF D8, the JPEG
                // start-of-image marker. The frame must still reach the screen as Blue.
                File.Delete(frame);

                game.RenderManager.DumpFramesToPng = true;
                game.Frame();
                byte[] bytes = File.ReadAllBytes(frame);
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, bytes.Take(2));
                Assert.Equal(Color.Blue, game.Pixel(0.5f, 0.5f));
                File.Delete(frame);
            }
        }

        [Fact]
        public void LinesSpanTheirPointsAndCurvesPlotAsLines()
        {
            using (var game = new TestGame())
            {
                var scene = Scenes.Make(game);
                var line = new LineSegment(scene) { PointA = new Vector3(1, 2, 3), PointB = new Vector3(-1, 0, 3), Color = Color.Red.ToVector4() };
                // The segment's world maps the local line from y -0.5 to y +0.5 onto the two
                // points: (0, -0.5, 0) goes to PointB and (0, 0.5, 0) goes to PointA. The
                // segment's colour becomes its InstanceTint.
                Matrix world = line.Find<PreTransformComponent>().World;
                Assert.Equal(new Vector3(-1, 0, 3), Vector3.Transform(new Vector3(0, -0.5f, 0), world), new Vector3Comparer());
                Assert.Equal(new Vector3(1, 2, 3), Vector3.Transform(new Vector3(0, 0.5f, 0), world), new Vector3Comparer());
                Assert.Equal(Color.Red.ToVector4(), line.Find<InstancedModelComponent>().InstanceTint);

                var curve = new NurbsCurve(3);
                // Four control points, each with weight 1, get endpoint-uniform knots.
                foreach (var point in new[] { new Vector4(0, 0, 0, 1), new Vector4(1, 2, 0, 1), new Vector4(2, 0, 0, 1), new Vector4(3, 2, 0, 1) })
                    curve.ControlPoints.Add(point);
                curve.CreateEndpointUniformKnots();
                var plot = new GameObject("Plot", scene);
                // Plotting in steps of 0.5 must give four segments: 0 to 0.5, 0.5 to 1, 1 to 1.5
                // and 1.5 to 2. The last one ends at Sample(2), so the parameter runs from 0 to 2.
                // Consecutive segments share their joining points.
                curve.Plot(plot, Color.White.ToVector4(), 0.5f);
                var segments = plot.Children.Cast<LineSegment>().ToList();
                Assert.Equal(4, segments.Count);
                Assert.Equal(curve.Sample(0), segments[0].PointA);
                Assert.Equal(curve.Sample(0.5f), segments[0].PointB);
                Assert.Equal(segments[0].PointB, segments[1].PointA);
                Assert.Equal(curve.Sample(2), segments[3].PointB);

                var basis = new GameObject("Basis", scene);
                curve.PlotBasis(1, basis, Color.White.ToVector4(), 0.5f);
                // With steps of 0.5, child 1 of the basis plot ends at parameter 1, and its height
                // must equal R(1, 1). The last frame checks that the plotted lines draw.
                Assert.Equal(curve.R(1, 1), ((LineSegment)basis.Children[1]).PointB.Y);
                game.Frame();
            }
        }

        [Fact]
        public void SpritesAndShadowedTextDraw()
        {
            using (var game = new TestGame())
            {
                var scene = Scenes.Make(game);
                var content = game.RootGameObject.GetContentManager();
                // The Blank sprite must cover the screen centre in White. The text is four Lime
                // characters with a shadow, centred at (0.5, 0.7).
                scene.AddComponent(new SpriteComponent { Texture = content.Load<Texture2D>("GameFrameworkContent/Textures/Blank"), Size = new Vector2(0.1f, 0.1f) });
                var text = new TextComponent { Font = content.Load<SpriteFont>("GameFrameworkContent/Fonts/DebugFont"), Color = Color.Lime, IsShadowed = true,
                    HorizontalAlignment = TextHorizontalAlignment.Center, Position = new Vector2(0.5f, 0.7f), Size = 0.1f };
                text.TextBuilder.Append("MMMM");
                scene.AddComponent(text);

                game.Frame();
                Assert.Equal(Color.White, game.Pixel(0.5f, 0.5f));
                var region = new Color[200 * 60];
                // The 200 by 60 read starts at x 300, so column c is screen x 300 + c. Both Lime
                // text and its Black shadow must be found. Columns below 90 lie left of x 390 and
                // columns above 110 lie right of x 410.
                game.GraphicsDevice.GetBackBufferData(new Rectangle(300, 330, 200, 60), region, 0, region.Length);
                Assert.Contains(Color.Lime, region);
                Assert.Contains(Color.Black, region);
                // Centred: the text covers both sides of the middle.
                Assert.Contains(Color.Lime, region.Where((c, i) => i % 200 < 90));
                Assert.Contains(Color.Lime, region.Where((c, i) => i % 200 > 110));

                // The shadow fades with the text.
                text.Alpha = 0;
                // With Alpha at 0 every pixel of the region must be background, the shadow
                // included.
                game.Frame();
                game.GraphicsDevice.GetBackBufferData(new Rectangle(300, 330, 200, 60), region, 0, region.Length);
                Assert.All(region, c => Assert.Equal(Color.LightSkyBlue, c));

                // Disable2d hides the sprite, so the centre reads background.
                game.RenderManager.Disable2d = true;
                game.Frame();
                Assert.Equal(Color.LightSkyBlue, game.Pixel(0.5f, 0.5f));
            }
        }

        [Fact]
        public void TextWrapsAndClones()
        {
            var text = new TextComponent { Color = Color.Red, Position = Vector2.One, Size = 0.5f, IsShadowed = true };
            text.TextBuilder.Append("ab cd ef");
            // "ab cd ef" wrapped at 4 breaks after each space and keeps the space at the end of
            // the line. A second call must give the same text, so existing newlines count as line
            // ends. "abcdefg" has no spaces and is cut every 3 characters.
            text.WrapText(4);
            Assert.Equal("ab \ncd \nef", text.TextBuilder.ToString());
            text.WrapText(4);
            Assert.Equal("ab \ncd \nef", text.TextBuilder.ToString());
            text.TextBuilder.Clear().Append("abcdefg");
            text.WrapText(3);
            Assert.Equal("abc\ndef\ng", text.TextBuilder.ToString());

            text.Alpha = 0.5f;
            // The clone must match Color, Position and IsShadowed, and it has its own TextBuilder,
            // so appending "h" to the clone leaves the original's text unchanged.
            var clone = text.Clone();
            Assert.Equal(text.Color, clone.Color);
            Assert.Equal(Vector2.One, clone.Position);
            Assert.True(clone.IsShadowed);
            clone.TextBuilder.Append("h");
            Assert.Equal("abc\ndef\ng", text.TextBuilder.ToString());
        }

        [Fact]
        public void FpsCounterAveragesAndFadeLayerFollowsItsScreen()
        {
            using (var game = new TestGame())
            {
                var scene = Scenes.Make(game);
                var fps = new FpsCounter(scene);
                // The locator is updated before any update runs. Ten updates of 1/60 s must show
                // "FPS: 39", not 60. A zero-second update must leave the text as it was.
                game.Locator.Update();
                for (int i = 0; i < 10; i++) game.UpdateManager.Update(Seconds(1 / 60.0));
                Assert.Equal("FPS: 39", fps.Find<TextComponent>().TextBuilder.ToString());
                game.UpdateManager.Update(Seconds(0));
                Assert.Equal("FPS: 39", fps.Find<TextComponent>().TextBuilder.ToString());

                var screen = new GameObject("Screen", game.ScreenManager.NewScreensRoot);
                var screenComponent = new GameScreenComponent();
                screen.AddComponent(screenComponent);
                var fade = new FadeLayer(screen);
                // The screen's transition changes reach the fade through OnTransitionChanged.
                // Alpha is checked only after two zero-second frames: it must be 1, which shows
                // Black. Each 0.25 s frame lowers it by 0.25, so 1 becomes 0.75 and then 0 after
                // three more frames, and the fade takes one second in all.
                screenComponent.OnTransitionChanged = fade.OnTransitionChanged;
                game.Frame(0);
                game.Frame(0);
                Assert.Equal(1, fade.Alpha);
                Assert.Equal(Color.Black, game.Pixel(0.5f, 0.5f));
                game.Frame(0.25f);
                Assert.Equal(0.75f, fade.Alpha, 3);
                for (int i = 0; i < 3; i++) game.Frame(0.25f);
                Assert.Equal(0, fade.Alpha, 3);
                Assert.Equal(Color.LightSkyBlue, game.Pixel(0.5f, 0.5f));
            }
        }

        [Fact]
        public void SkinnedModelsAnimateAndDraw()
        {
            using (var game = new TestGame())
            {
                var scene = Scenes.Make(game);
                // The Line model gets hand-built animation data: bone 1 is the child of bone 0,
                // and both have identity bind poses. The clip lasts 1 s, with bone 1 at identity
                // at 0 s and translated by (1, 0, 0) at 0.5 s.
                var model = game.RootGameObject.GetContentManager().Load<Model>("GameFrameworkContent/Models/Line");
                var data = new ModelAnimationData();
                data.BindPose.AddRange(new[] { Matrix.Identity, Matrix.Identity });
                data.InverseBindPose.AddRange(new[] { Matrix.Identity, Matrix.Identity });
                data.SkeletonHierarchy.AddRange(new[] { -1, 0 });
                var clip = new ModelAnimationClip { Duration = TimeSpan.FromSeconds(1) };
                clip.Keyframes.Add(new ModelKeyframe { Bone = 1, Time = TimeSpan.Zero, Transform = Matrix.Identity });
                clip.Keyframes.Add(new ModelKeyframe { Bone = 1, Time = TimeSpan.FromSeconds(0.5), Transform = Matrix.CreateTranslation(1, 0, 0) });
                data.Animations["Move"] = clip;
                model.Tag = data;
                var skinned = new SkinnedModelComponent { Model = model, Material = scene.Find<MaterialSetComponent>()["Green"] };
                Scenes.Place(scene, skinned, Matrix.CreateScale(20, 0.5f, 20));

                // Advancing before Play leaves the elapsed time at zero. After Play, 0.6 s is past
                // the 0.5 s key, so the translation is (1, 0, 0).
                skinned.LoadAnimation("Move");
                skinned.AdvanceAnimation(Seconds(0.6));
                Assert.Equal(TimeSpan.Zero, skinned.ElapsedTime);
                skinned.Play();
                skinned.AdvanceAnimation(Seconds(0.6));
                Assert.Equal(new Vector3(1, 0, 0), skinned.GetSkinTransforms()[1].Translation);
                // Looping past the end starts again.
                skinned.AdvanceAnimation(Seconds(0.6));
                Assert.Equal(Vector3.Zero, skinned.GetSkinTransforms()[1].Translation);
                Assert.Equal(0.2, skinned.ElapsedTime.TotalSeconds, 3);

                // With looping off, the time reaches 0.8 s and then 1.4 s, which passes the 1 s
                // duration. Playing stops and the (1, 0, 0) pose of the 0.5 s key stays.
                skinned.Loop = false;
                skinned.AdvanceAnimation(Seconds(0.6));
                skinned.AdvanceAnimation(Seconds(0.6));
                // Without looping it stops, left in its last pose.
                Assert.False(skinned.IsPlaying);
                Assert.Equal(new Vector3(1, 0, 0), skinned.GetSkinTransforms()[1].Translation);

                // SetPose sets the bone transforms directly, replacing the animated pose.
                skinned.SetPose(new[] { Matrix.Identity, Matrix.CreateTranslation(0, 2, 0) });
                Assert.Equal(new Vector3(0, 2, 0), skinned.GetSkinTransforms()[1].Translation);

                // Scaled to 20 by 0.5 by 20, the playing model must cover the centre in Lime. A
                // paused model's elapsed time must not move across a frame, and an invisible one
                // must draw nothing.
                skinned.Play();
                game.Frame();
                Assert.Equal(Color.Lime, game.Pixel(0.5f, 0.5f));
                skinned.Pause();
                TimeSpan paused = skinned.ElapsedTime;
                game.Frame();
                Assert.Equal(paused, skinned.ElapsedTime);

                skinned.Visible = false;
                game.Frame();
                Assert.Equal(Color.LightSkyBlue, game.Pixel(0.5f, 0.5f));
            }
        }

        public class TestParticles : ParticleSystem
        {
            public TestParticles(Game game, ContentManager content) : base(game, content) { }

            /// <summary>
            /// Two slots, a one-second life and equal minimum and maximum sizes and colours make
            /// every particle the same size and exactly Magenta.
            /// </summary>
            protected override void InitializeSettings(ParticleSettings settings)
            {
                settings.TextureName = "GameFrameworkContent/Textures/Blank";
                settings.MaxParticles = 2;
                settings.Duration = TimeSpan.FromSeconds(1);
                settings.MinStartSize = settings.MaxStartSize = settings.MinEndSize = settings.MaxEndSize = 0.5f;
                settings.MinColor = settings.MaxColor = Color.Magenta.ToVector4();
            }
        }

        [Fact]
        public void ParticlesDrawUntilTheirDurationRunsOut()
        {
            using (var game = new TestGame())
            {
                var scene = Scenes.Make(game);
                var particles = new ParticleSystemWrapper<TestParticles>("Particles", scene);
                // MaxParticles is 2, so the emission at x 1 is dropped and pixel 0.72, where it
                // would appear, must not be Magenta. The centre particle is still drawn after 0.5
                // s and gone after 1 s, which is its Duration.
                particles.System.AddParticle(Vector3.Zero, Vector3.Zero);
                particles.System.AddParticle(new Vector3(-1, 0, 0), Vector3.Zero);
                // Past MaxParticles an emission is dropped.
                particles.System.AddParticle(new Vector3(1, 0, 0), Vector3.Zero);

                game.Frame();
                Assert.Equal(Color.Magenta, game.Pixel(0.5f, 0.5f));
                Assert.NotEqual(Color.Magenta, game.Pixel(0.72f, 0.5f));
                game.Frame(0.5f);
                Assert.Equal(Color.Magenta, game.Pixel(0.5f, 0.5f));
                game.Frame(0.5f);
                Assert.Equal(Color.LightSkyBlue, game.Pixel(0.5f, 0.5f));
                // Retired particles make room for new ones.
                particles.System.AddParticle(new Vector3(1, 0, 0), Vector3.Zero);
                // The retired slots take the new emission at x 1, so Magenta now appears at 0.72.
                game.Frame();
                Assert.Equal(Color.Magenta, game.Pixel(0.72f, 0.5f));
            }
        }

        [Fact]
        public void ShadowCascadesCoverWhatTheCameraSees()
        {
            using (var game = new TestGame())
            {
                Scenes.Make(game);
                var shadows = new ShadowManager(game.RootGameObject);
                // The arguments 0.25 and 1 must give two cascades, fitted to the (1, 1, 1) light
                // direction and a box of half-size 5 around the origin.
                shadows.InitializeCascades(0.25f, 1f);
                shadows.CalculateLightFrusta(Vector3.Normalize(new Vector3(1, 1, 1)), new BoundingBox(new Vector3(-5), new Vector3(5)));
                Assert.Equal(2, shadows.CascadeCount);
                for (int i = 0; i < shadows.CascadeCount; i++)
                {
                    // Each cascade's stored view-projection must equal its view times its
                    // projection. The box centre at the origin must land inside clip space: x and
                    // y in [-1, 1], z in [0, 1].
                    Assert.Equal(shadows.GetView(i) * shadows.GetProjection(i), shadows.GetViewProjection(i));
                    Vector3 lookedAt = Vector3.Transform(Vector3.Zero, shadows.GetViewProjection(i));
                    Assert.InRange(lookedAt.X, -1, 1);
                    Assert.InRange(lookedAt.Y, -1, 1);
                    Assert.InRange(lookedAt.Z, 0, 1);
                }
                // The nearer cascade covers less ground, so its projection is larger.
                Assert.True(shadows.GetProjection(0).M11 > shadows.GetProjection(1).M11);
            }
        }
    }

    /// <summary>
    /// Two vectors are equal when their distance is below 1e-4. The constant hash of 0 leaves
    /// Equals alone to decide.
    /// </summary>
    public class Vector3Comparer : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 1e-4f;
        public int GetHashCode(Vector3 v) => 0;
    }
}
