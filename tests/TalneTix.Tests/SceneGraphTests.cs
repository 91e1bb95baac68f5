/*
 * Exercises the game-object tree through xUnit facts. The facts cover parent and child links,
 * component lookup on one object and up its ancestors, how an object's transform is composed from
 * its components, pruned depth-first searches, depth-first disposal and the Locator's per-type
 * component lists. Each fact builds its own small tree, so no state is shared between them. The
 * assertions fix both the visiting order (parent before children, earlier siblings first) and
 * which subtrees a failing visibility or activity check cuts away.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using TalneTix.GameFramework;
using Xunit;

namespace TalneTix.Tests
{
    public class SceneGraphTests
    {
        /// <summary>
        /// Appends its Name to the shared Log when disposed, so the dispose fact can read back the
        /// order in which the tree disposed its components; every Recorder there shares one list.
        /// </summary>
        class Recorder : FrameworkComponent, IDisposable
        {
            public List<string> Log;
            public string Name;
            public void Dispose() { Log.Add(Name); }
        }

        [Fact]
        public void GameObjectsFindNearestAndRemove()
        {
            var root = new GameObject("Root");
            var child = new GameObject("Child", root);
            var grandchild = new GameObject("Grandchild", child);
            Assert.Same(child, grandchild.Parent);

            var sprite = new SpriteComponent();
            child.AddComponent(sprite);
            Assert.Same(child, sprite.Owner);
            Assert.Same(sprite, child.Find<RenderableComponent>());
            Assert.Same(sprite, child.Find<SpriteComponent>());
            Assert.Null(child.Find<TextComponent>());
            // Exact types only: a skinned model is not found as a ModelComponent.
            grandchild.AddComponent(new SkinnedModelComponent());
            Assert.Null(grandchild.Find<ModelComponent>());

            var rootScreen = new GameScreenComponent();
            root.AddComponent(rootScreen);
            // Nearest starts at the object itself and then climbs through Parent: neither
            // Grandchild nor Child has a screen, so the root's screen, two levels up, is returned.
            Assert.Same(rootScreen, grandchild.Nearest<GameScreenComponent>());
            var ownScreen = new GameScreenComponent();
            grandchild.AddComponent(ownScreen);
            // Once Grandchild carries its own screen, that one is found first.
            Assert.Same(ownScreen, grandchild.Nearest<GameScreenComponent>());
            // Root has no parent and no TextComponent, so the climb ends in null rather than an
            // exception.
            Assert.Null(root.Nearest<TextComponent>());

            // The wrapper is searchable with Find like any game object; its Name is built from the
            // wrapped type, and Find returns the same instance as its Component property.
            var wrapper = new ComponentWrapper<TextComponent>(root);
            Assert.Equal("ComponentWrapper<TextComponent>", wrapper.Name);
            Assert.Same(wrapper.Component, wrapper.Find<TextComponent>());

            // Remove with no argument detaches the object from its parent, and Remove(child) on
            // the parent does the same from above; both clear Parent and take the object out of
            // Children.
            grandchild.Remove();
            Assert.Null(grandchild.Parent);
            Assert.Empty(child.Children);
            root.Remove(child);
            Assert.Null(child.Parent);
            Assert.DoesNotContain(child, root.Children);
        }

        [Fact]
        public void TransformIsPreThenEntityThenPost()
        {
            var gameObject = new GameObject("Ball");
            // The components are added post, entity, pre, yet the result below is composed as pre,
            // then entity, then post, so the order of adding does not matter.
            gameObject.AddComponent(new PostTransformComponent(Matrix.CreateTranslation(1, 0, 0)));
            gameObject.AddComponent(new EntityComponent(new Sphere(new Vector3(0, 5, 0), 1)));
            gameObject.AddComponent(new PreTransformComponent(Matrix.CreateScale(2)));

            Matrix transform;
            gameObject.GetTransform(out transform);
            // Trace for the point (1,0,0): scaling by 2 gives (2,0,0), the sphere's position
            // (0,5,0) moves it to (2,5,0), and the post translation by (1,0,0) gives (3,5,0).
            Assert.Equal(new Vector3(3, 5, 0), Vector3.Transform(new Vector3(1, 0, 0), transform));

            new GameObject("Plain").GetTransform(out transform);
            // With no transform components the result is the identity matrix.
            Assert.Equal(Matrix.Identity, transform);
        }

        [Fact]
        public void FindAllPrunesWhereTheTestFails()
        {
            var root = new GameObject("Root");
            var shown = new GameObject("Shown", root);
            shown.AddComponent(new SpriteComponent());
            var shownChild = new GameObject("ShownChild", shown);
            shownChild.AddComponent(new TextComponent());
            var hidden = new GameObject("Hidden", root);
            hidden.AddComponent(new SpriteComponent { Visible = false });
            new GameObject("HiddenChild", hidden).AddComponent(new SpriteComponent());

            var results = new List<GameObject>();
            // Where the test fails, the object and its whole subtree are skipped: Hidden's
            // invisible sprite drops both Hidden and HiddenChild, although HiddenChild's sprite is
            // visible. Root has no renderable and is not listed, yet its children are still
            // searched, and ShownChild counts through its TextComponent.
            GameObject.FindAll<RenderableComponent>(results, root, RenderableComponent.IsVisible);
            Assert.Equal(new[] { shown, shownChild }, results);

            results.Clear();
            // With a null test nothing is pruned, so Shown, Hidden and HiddenChild, the three
            // objects holding a sprite, are all returned.
            GameObject.FindAll<SpriteComponent>(results, root, null);
            Assert.Equal(3, results.Count);
        }

        [Fact]
        public void DisposeGoesDepthFirstAndShowHierarchyIndentsNames()
        {
            var root = new GameObject("Root");
            var child = new GameObject("Child", root);
            var grandchild = new GameObject("Grandchild", child);
            var sibling = new GameObject("Sibling", root);

            var output = new StringWriter();
            TextWriter console = Console.Out;
            // The output goes to Console.Out, so it is captured in a StringWriter, and the finally
            // block restores the real writer even if the call throws.
            Console.SetOut(output);
            try { root.ShowHierarchyDebugOutput(); }
            finally { Console.SetOut(console); }
            // Each level is indented two spaces more than its parent. Line endings are normalized
            // so the check holds whatever Environment.NewLine is.
            Assert.Equal("Root\n  Child\n    Grandchild\n  Sibling\n", output.ToString().Replace("\r\n", "\n"));

            var log = new List<string>();
            foreach (var gameObject in new[] { root, child, grandchild, sibling })
                gameObject.AddComponent(new Recorder { Log = log, Name = gameObject.Name });
            root.Dispose();
            // Each object's components are disposed before its children's, and Child's whole
            // subtree before Sibling.
            Assert.Equal(new[] { "Root", "Child", "Grandchild", "Sibling" }, log);
            // After disposal Find returns null instead of throwing, and Children is null.
            Assert.Null(root.Find<Recorder>());
            Assert.Null(grandchild.Children);
            // A second Dispose must not throw, although the components and children are already
            // gone.
            root.Dispose();
        }

        [Fact]
        public void LocatorListsComponentsDepthFirstAndLeavesOutExcludedTypesBelow()
        {
            var root = new GameObject("Root");
            var rootSprite = new SpriteComponent();
            var rootUpdate = new UpdateableComponent();
            root.AddComponent(rootSprite);
            root.AddComponent(rootUpdate);

            // A hides renderables below it; its own other components still count.
            var a = new GameObject("A", root);
            a.AddComponent(new RenderableComponent { Visible = false });
            var aSprite = new SpriteComponent();
            a.AddComponent(aSprite);
            // A1 stops updateables below it, inside A's hidden renderables.
            var a1 = new GameObject("A1", a);
            a1.AddComponent(new UpdateableComponent { IsActive = false });
            a1.AddComponent(new InputHandlerComponent { IsActive = false });
            var a1a = new GameObject("A1a", a1);
            a1a.AddComponent(new UpdateableComponent());
            a1a.AddComponent(new InputHandlerComponent());
            a1a.AddComponent(new SpriteComponent());
            // A2 is past A1, so updateables count again, but A still hides its sprite.
            var a2 = new GameObject("A2", a);
            var a2Update = new UpdateableComponent();
            a2.AddComponent(a2Update);
            a2.AddComponent(new SpriteComponent());
            var b = new GameObject("B", root);
            var bSprite = new SpriteComponent();
            var bHandler = new InputHandlerComponent();
            b.AddComponent(bSprite);
            b.AddComponent(bHandler);

            var locator = new Locator(root);
            locator.Update();
            // Root's and B's sprites count, and so does A's own sprite, because A's invisible
            // renderable hides only what lies below it; the sprites of A1a and A2 are left out.
            Assert.Equal(new FrameworkComponent[] { rootSprite, aSprite, bSprite }, locator.GetComponents(typeof(SpriteComponent)));
            // A1's inactive updateable is left out and also removes A1a's, while A2, A1's sibling,
            // keeps its updateable.
            Assert.Equal(new FrameworkComponent[] { rootUpdate, a2Update }, locator.GetComponents(typeof(UpdateableComponent)));
            // A1's inactive handler drops itself and A1a's handler below it, leaving only B's.
            Assert.Equal(new FrameworkComponent[] { bHandler }, locator.GetComponents(typeof(InputHandlerComponent)));
            // Lists are kept by exact type: no sprite appears under RenderableComponent, and A's
            // own invisible RenderableComponent is not listed either.
            Assert.Empty(locator.GetComponents(typeof(RenderableComponent)));

            // The lists are refilled in place on every update.
            var sprites = locator.GetComponents(typeof(SpriteComponent));
            b.Remove();
            locator.Update();
            // Removing B and updating again changes the same list object, so a list fetched
            // earlier shows the new contents without being fetched again.
            Assert.Same(sprites, locator.GetComponents(typeof(SpriteComponent)));
            Assert.Equal(new FrameworkComponent[] { rootSprite, aSprite }, sprites);
        }
    }
}
