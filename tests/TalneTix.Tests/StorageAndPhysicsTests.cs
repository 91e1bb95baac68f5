/*
 * Runs a TestGame and checks two of its managers. The storage manager holds device callbacks until
 * its next Update and keeps only player one's sign-in. The physics manager steps only active
 * physics spaces and takes breakable weld joints out of the solver once their strain passes their
 * limit. Each fact disposes its game through using.
 */
using System;
using System.IO;
using System.Reflection;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using TalneTix.GameFramework;
using Xunit;
using static TalneTix.Tests.Time;

namespace TalneTix.Tests
{
    public class StorageAndPhysicsTests
    {
        [Fact]
        public void StorageCallsBackOnTheNextUpdateAndOnlyPlayerOneSignInIsKept()
        {
            using (var game = new TestGame())
            {
                int calls = 0;
                game.StorageManager.EnsureDeviceThenCall(() => calls++);
                // No device is ready yet, so the callback is held rather than run at once.
                Assert.Equal(0, calls);
                game.StorageManager.Update(Seconds(0));
                Assert.Equal(1, calls);
                Assert.NotNull(game.StorageManager.Device);
                game.StorageManager.EnsureDeviceThenCall(() => calls++);
                // Once Device is set, a further request runs its callback immediately, bringing
                // calls to 2 without an Update.
                Assert.Equal(2, calls);

                Assert.NotNull(game.StorageManager.GetStorageContainer());
                // Getting a container creates a GameStorage folder under the local application
                // data directory.
                Assert.True(Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameStorage")));

                // Only a test raises the sign-in event: nobody signs in here.
                var signedIn = (EventHandler<SignedInEventArgs>)typeof(SignedInGamer).GetField("SignedIn", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // The event's static backing delegate is read through reflection, so invoking it
                // reaches the handlers the game attached. A sign-in for player two leaves Gamer
                // null.
                signedIn(null, new SignedInEventArgs(new SignedInGamer { PlayerIndex = PlayerIndex.Two }));
                Assert.Null(game.Gamer);
                var playerOne = new SignedInGamer { PlayerIndex = PlayerIndex.One };
                signedIn(null, new SignedInEventArgs(playerOne));
                Assert.Same(playerOne, game.Gamer);
            }
        }

        [Fact]
        public void PhysicsStepsActiveSpacesAndBreaksOverstrainedJoints()
        {
            using (var game = new TestGame())
            {
                var activeSpace = new PhysicsSpaceComponent();
                activeSpace.Space.ForceUpdater.Gravity = new Vector3(0, -10, 0);
                new GameObject("Active", game.RootGameObject).AddComponent(activeSpace);
                // This space is inactive, so its gravity never acts and idle stays at (0,10,0).
                var inactiveSpace = new PhysicsSpaceComponent { IsActive = false };
                inactiveSpace.Space.ForceUpdater.Gravity = new Vector3(0, -10, 0);
                new GameObject("Inactive", game.RootGameObject).AddComponent(inactiveSpace);

                var anchor = new Sphere(Vector3.Zero, 0.5f);
                // Spheres given a mass are dynamic and fall; those built without one are kinematic
                // and stay in place.
                var falling = new Sphere(new Vector3(1, 0, 0), 0.5f, 1);
                var resting = new Sphere(new Vector3(3, 0, 0), 0.5f);
                var idle = new Sphere(new Vector3(0, 10, 0), 0.5f, 1);
                activeSpace.Space.Add(anchor);
                activeSpace.Space.Add(falling);
                activeSpace.Space.Add(resting);
                inactiveSpace.Space.Add(idle);
                var breaking = new BreakableWeldJoint(anchor, falling);
                // Its limit is 0, but both ends are kinematic and never move, so it stays in the
                // solver through every step below.
                var holding = new BreakableWeldJoint(anchor, resting, 0);
                activeSpace.Space.Add(breaking);
                activeSpace.Space.Add(holding);

                game.Locator.Update();
                game.PhysicsManager.Update(Seconds(0.1));
                Assert.True(falling.Position.Y < 0);
                Assert.Equal(new Vector3(0, 10, 0), idle.Position);
                // 0.1 s of fall at 10 m/s² is 0.1 m, well under the default strain of 0.5.
                Assert.Equal(new object[] { breaking, holding }, activeSpace.Space.Solver.SolverUpdateables);

                // Three more steps carry the fall past the default limit, so breaking leaves the
                // solver while holding stays.
                for (int i = 0; i < 3; i++) game.PhysicsManager.Update(Seconds(0.1));
                Assert.True(breaking.CombinedStrain > breaking.MaxStrain);
                Assert.Equal(new object[] { holding }, activeSpace.Space.Solver.SolverUpdateables);
                // Two joints over their strain in one step both break.
                activeSpace.Space.Add(new BreakableWeldJoint(anchor, falling, 0));
                activeSpace.Space.Add(new BreakableWeldJoint(anchor, falling, 0));
                // One step removes both zero-limit joints, not only the first one it finds.
                game.PhysicsManager.Update(Seconds(0.1));
                Assert.Equal(new object[] { holding }, activeSpace.Space.Solver.SolverUpdateables);

                // An entity leaves its space with its component.
                var ball = new GameObject("Ball", game.RootGameObject);
                ball.AddComponent(new EntityComponent(falling));
                // Disposing the object removes the entity from its space, so falling.Space is null
                // and later steps leave its position unchanged.
                ball.Dispose();
                Assert.Null(falling.Space);
                Vector3 left = falling.Position;
                game.PhysicsManager.Update(Seconds(0.1));
                Assert.Equal(left, falling.Position);
            }
        }
    }
}
