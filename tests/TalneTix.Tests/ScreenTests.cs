/*
 * Drives ScreenManager with fixed time steps and checks when each screen moves from NewScreensRoot
 * to ActiveScreensRoot. It also checks how each screen's transition position ramps, which screen
 * holds focus and when a screen is disposed. Screens are game objects carrying a
 * GameScreenComponent, and the Screen helper records every position the component reports, so each
 * list shows the ramp. The facts rely on update order: moving a queued screen on takes one update,
 * and fading and focus follow on later ones.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TalneTix.GameFramework;
using Xunit;
using static TalneTix.Tests.Time;

namespace TalneTix.Tests
{
    public class ScreenTests
    {
        /// <summary>
        /// Builds a screen under parent whose OnTransitionChanged appends each new position to the
        /// given list.
        /// </summary>
        static GameScreenComponent Screen(string name, GameObject parent, List<float> positions)
        {
            var screen = new GameObject(name, parent);
            var component = new GameScreenComponent();
            component.OnTransitionChanged = positions.Add;
            screen.AddComponent(component);
            return component;
        }

        [Fact]
        public void ScreensFadeOnTakeFocusAndFadeOff()
        {
            var root = new GameObject("Root");
            var screens = new ScreenManager(root);
            var positions = new List<float>();
            var first = Screen("First", screens.NewScreensRoot, positions);

            // A queued screen is moved on, then fades on over its TransitionOnTime.
            screens.Update(Seconds(0.5));
            // No position is reported on this update, so moving the screen on takes an update of
            // its own.
            Assert.Equal("ActiveScreensRoot", first.Owner.Parent.Name);
            screens.Update(Seconds(0.5));
            screens.Update(Seconds(0.75));
            // A step of 0.5 s moves the position to 0.5, so a full fade takes one second. The next
            // step of 0.75 s would pass 1 and is reported as 1.
            Assert.Equal(new[] { 0.5f, 1f }, positions);
            screens.Update(Seconds(0.5));
            // Focus comes one update after the fade reached 1, and with the position unchanged
            // nothing more is reported.
            Assert.True(first.HasFocus);
            Assert.Equal(2, positions.Count);

            var popupPositions = new List<float>();
            var popup = Screen("Popup", screens.NewScreensRoot, popupPositions);
            screens.TransitionToPopup(popup.Owner);
            screens.Update(Seconds(1));
            Assert.False(first.HasFocus);
            Assert.True(popup.HasFocus);
            Assert.Equal(new[] { 1f }, popupPositions);

            // Fading off the top screen disposes it and gives focus back.
            screens.TransitionOff(popup.Owner);
            screens.Update(Seconds(0.5));
            screens.Update(Seconds(0.5));
            Assert.Null(popup.Owner.Components);
            // Fading off runs at the same rate downward, and the update that reaches 0 also
            // disposes the popup.
            Assert.Equal(new[] { 1f, 0.5f, 0f }, popupPositions);
            // First regains focus one update later, not in the update that disposed the popup.
            screens.Update(Seconds(0.5));
            Assert.True(first.HasFocus);

            var reloadedPositions = new List<float>();
            var reloaded = Screen("Reloaded", screens.NewScreensRoot, reloadedPositions);
            // The current top screen is disposed at once, and the new screen needs no extra update
            // to be moved on: the first 0.25 s step already reports 0.25 and gives it focus.
            screens.ReloadTop(reloaded.Owner);
            Assert.Null(first.Owner.Components);
            screens.Update(Seconds(0.25));
            Assert.True(reloaded.HasFocus);
            Assert.Equal(new[] { 0.25f }, reloadedPositions);
        }

        [Fact]
        public void TransitioningOffAllFadesEveryScreenThenShowsTheNext()
        {
            var root = new GameObject("Root");
            var screens = new ScreenManager(root);
            var lowerPositions = new List<float>();
            var lower = Screen("Lower", screens.NewScreensRoot, lowerPositions);
            // A zero-length update moves Lower on, and the following one-second update fades it
            // fully on.
            screens.Update(Seconds(0));
            screens.Update(Seconds(1));
            var top = Screen("Top", screens.NewScreensRoot, new List<float>());
            screens.TransitionToPopup(top.Owner);
            screens.Update(Seconds(1));

            var next = Screen("Next", root, new List<float>());
            // Next is moved under NewScreensRoot at once, although it was created under root.
            screens.UnloadAllAndTransitionTo(next.Owner);
            Assert.Same(screens.NewScreensRoot, next.Owner.Parent);
            screens.Update(Seconds(0.5));
            // Lower fades off too, although the popup covers it.
            Assert.Equal(0.5f, lowerPositions[lowerPositions.Count - 1]);
            screens.Update(Seconds(0.5));
            // Both screens reach 0 and are disposed on the same update.
            Assert.Null(lower.Owner.Components);
            Assert.Null(top.Owner.Components);

            // Only once every screen is off does the queued one come on.
            screens.Update(Seconds(0.5));
            Assert.Equal("ActiveScreensRoot", next.Owner.Parent.Name);
            screens.Update(Seconds(0.5));
            // Next is moved on in one update and is halfway after the next 0.5 s, the same ramp as
            // in the first fact.
            Assert.Equal(0.5f, next.TransitionPosition);
        }

        [Fact]
        public void QueuedScreensAreNotDrawn()
        {
            var root = new GameObject("Root");
            var screens = new ScreenManager(root);
            var queued = new GameObject("Queued", screens.NewScreensRoot);
            queued.AddComponent(new GameScreenComponent());
            var sprite = new SpriteComponent();
            queued.AddComponent(sprite);
            var locator = new Locator(root);

            // While the screen sits under NewScreensRoot its sprite is not collected; once a
            // zero-length update moves it on, the sprite is listed.
            locator.Update();
            Assert.Empty(locator.GetComponents(typeof(SpriteComponent)));
            screens.Update(Seconds(0));
            locator.Update();
            Assert.Equal(new FrameworkComponent[] { sprite }, locator.GetComponents(typeof(SpriteComponent)));
        }
    }
}
