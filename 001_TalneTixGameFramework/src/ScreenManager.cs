/*
 * Runs a stack of game screens kept under two roots: pending screens wait under one, and active
 * screens sit under another whose last child is the top screen. Public methods move screens
 * between the roots and set a transition state. Update runs each frame, gives focus only to the
 * top screen, then advances that state by moving the top screen's TransitionPosition toward 1 when
 * fading in or toward 0 when fading out. When a fade-out ends the screen is removed and disposed.
 * Once no active screens remain, the first pending screen is promoted and faded in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    public class ScreenManager
    {
        /// <summary>
        /// Every active screen must have a GameScreenComponent, because the focus update looks it
        /// up without a null check.
        /// </summary>
        GameObject m_ActiveScreens, m_PendingScreens;
        GameObject m_ScreensRoot;
        ScreenTransitionState m_TransitionState;

        public GameObject NewScreensRoot
        {
            get { return m_PendingScreens; }
        }

        public ScreenManager(GameObject parentObject)
        {
            // ScreenRoot is attached to the given parent and holds both roots.
            m_ScreensRoot = new GameObject("ScreenRoot");
            parentObject.Add(m_ScreensRoot);

            m_PendingScreens = new GameObject("PendingScreensRoot");
            RenderableComponent comp = new RenderableComponent();
            // Pending screens are parked under a root whose RenderableComponent has Visible set to
            // false; the active root's component keeps its default.
            comp.Visible = false;
            m_PendingScreens.AddComponent(comp);
            m_ScreensRoot.Add(m_PendingScreens);

            m_ActiveScreens = new GameObject("ActiveScreensRoot");
            m_ActiveScreens.AddComponent(new RenderableComponent());
            m_ScreensRoot.Add(m_ActiveScreens);

            m_TransitionState = ScreenTransitionState.Off;
        }

        public void DisposeScreensImmediately()
        {
            // Iterates backwards because each pass removes a child.
            for (int ii = m_ActiveScreens.Children.Count - 1; ii >= 0; ii--)
            {
                GameObject screen = m_ActiveScreens.Children[ii];
                m_ActiveScreens.Remove(screen);
                screen.Dispose();
            }
            for (int ii = m_PendingScreens.Children.Count - 1; ii >= 0; ii--)
            {
                GameObject screen = m_PendingScreens.Children[ii];
                m_PendingScreens.Remove(screen);
                screen.Dispose();
            }
            // With both roots empty, the Off branch in Update has nothing to do until a screen is
            // added to the pending root.
            m_TransitionState = ScreenTransitionState.Off;
        }

        public void ReloadTop(GameObject newTopScreen)
        {
            // Replaces the top screen at once with no fade-out; the active list must not be empty.
            // The new screen becomes the top and fades in.
            GameObject top = m_ActiveScreens.Children[m_ActiveScreens.Children.Count - 1];
            top.Remove();
            top.Dispose();
            MoveToActive(newTopScreen);
            m_TransitionState = ScreenTransitionState.TransitioningOn;
        }

        public void TransitionOff(GameObject screen)
        {
            // Update then fades out whichever screen is on top of the active list.
            m_TransitionState = ScreenTransitionState.TransitioningOff;
        }

        public void TransitionToPopup(GameObject screen)
        {
            // Pushes the screen above the current top, so it takes focus on the next Update, and
            // fades it in.
            MoveToActive(screen);
            m_TransitionState = ScreenTransitionState.TransitioningOn;
        }

        public void UnloadAllAndTransitionTo(GameObject screen)
        {
            // Moves the screen into the pending root unless it is already there, which requires it
            // to have a parent. Update then fades out every active screen, and once none remain
            // the Off branch promotes the first pending screen.
            if (screen.Parent != m_PendingScreens)
            {
                screen.Parent.Remove(screen);
                m_PendingScreens.Add(screen);
            }
            m_TransitionState = ScreenTransitionState.TransitioningOffAll;
        }

        public void Update(GameTime gameTime)
        {
            // Focus is recomputed every frame, so after a pop the screen below gets it on the
            // following call.
            UpdateScreenFocus();
            GameObject screen = GetTopScreen();
            GameScreenComponent screenComp = null;
            if (screen != null)
            {
                screenComp = screen.Find<GameScreenComponent>();
            }
            if (m_TransitionState == ScreenTransitionState.TransitioningOff || m_TransitionState == ScreenTransitionState.TransitioningOffAll)
            {
                // With no top screen the state is left as it is and nothing advances until a
                // screen arrives.
                if (screenComp == null)
                {
                    return;
                }

                // How much should we move by?
                float transitionDelta =
                    (float)gameTime.ElapsedGameTime.TotalSeconds / screenComp.TransitionOffTime;

                // Update the transition position.
                float transitionPosition = screenComp.TransitionPosition;
                // Example: TransitionOffTime 0.5 s at 60 updates per second steps about 0.033 per
                // update, so a screen at 1 reaches 0 after 30 updates. A zero TransitionOffTime
                // gives an infinite step, which the clamp turns into 0.
                transitionPosition -= transitionDelta;

                transitionPosition = MathHelper.Clamp(transitionPosition, 0f,
                                                            1f);
                screenComp.TransitionPosition = transitionPosition;
                if (m_TransitionState == ScreenTransitionState.TransitioningOffAll)
                {
                    // The loop stops short of the last child, so every screen below the top fades
                    // in step with it.
                    for (int ii = 0; ii < m_ActiveScreens.Children.Count - 1; ii++)
                    {
                        m_ActiveScreens.Children[ii].Find<GameScreenComponent>().TransitionPosition = transitionPosition;
                    }
                }
                // Did we reach the end of the transition?
                if (transitionPosition <= 0)
                {
                    if (m_TransitionState == ScreenTransitionState.TransitioningOffAll)
                    {
                        // Lower screens are removed from the front until only the top remains; the
                        // top itself is removed just after.
                        while (m_ActiveScreens.Children.Count > 1)
                        {
                            GameObject removeScreen = m_ActiveScreens.Children[0];
                            removeScreen.Parent.Remove(removeScreen);
                            removeScreen.Dispose();
                        }
                    }
                    // Remove the screen from the parent so we will no longer update.
                    screen.Parent.Remove(screen);
                    screen.Dispose();
                    // Off lets the next Update promote a pending screen; On means the screen below
                    // the removed one is now on top and stays as it is.
                    if (m_ActiveScreens.Children.Count < 1)
                    {
                        m_TransitionState = ScreenTransitionState.Off;
                    }
                    else
                    {
                        m_TransitionState = ScreenTransitionState.On;
                    }
                }
            }
            else if (m_TransitionState == ScreenTransitionState.TransitioningOn)
            {
                if (screenComp == null)
                {
                    return;
                }
                // How much should we move by?
                float transitionDelta =
                    (float)gameTime.ElapsedGameTime.TotalSeconds / screenComp.TransitionOnTime;

                // Update the transition position.
                float transitionPosition = screenComp.TransitionPosition;
                // Same stepping as fading out, but upward and using TransitionOnTime.
                transitionPosition += transitionDelta;

                // Clamp it.
                transitionPosition = MathHelper.Clamp(transitionPosition, 0f,
                                                            1f);
                // Update the component.
                screenComp.TransitionPosition = transitionPosition;

                // Did we reach the end of the transition?
                if (transitionPosition >= 1f)
                {
                    m_TransitionState = ScreenTransitionState.On;
                }
            }
            else if (m_TransitionState == ScreenTransitionState.Off)
            {
                // Remove active screens.
                while (m_ActiveScreens.Children.Count > 0)
                {
                    // Anything still active is disposed before the first pending screen is
                    // promoted and faded in.
                    GameObject screenRemove = m_ActiveScreens.Children[0];
                    screenRemove.Parent.Remove(screenRemove);
                    screenRemove.Dispose();
                }
                // Add new screen.
                if (m_PendingScreens.Children.Count > 0)
                {
                    MoveToActive(m_PendingScreens.Children[0]);
                    m_TransitionState = ScreenTransitionState.TransitioningOn;
                }
            }
        }


        GameObject GetTopScreen()
        {
            if (m_ActiveScreens.Children.Count > 0)
            {
                // The last child of the active root is the top screen.
                return m_ActiveScreens.Children[m_ActiveScreens.Children.Count - 1];
            }
            return null;
        }

        void MoveToActive(GameObject screen)
        {
            // A screen that is already active keeps its place; otherwise it is detached and
            // appended, becoming the top.
            if (screen.Parent == m_ActiveScreens)
            {
                return;
            }
            screen.Parent.Remove(screen);
            m_ActiveScreens.Add(screen);
        }

        void UpdateScreenFocus()
        {
            for (int ii = 0; ii < m_ActiveScreens.Children.Count; ii++)
            {
                GameScreenComponent screen = m_ActiveScreens.Children[ii].Find<GameScreenComponent>();

                // Only the last active screen gets focus.
                if (ii == m_ActiveScreens.Children.Count - 1)
                {
                    screen.HasFocus = true;
                }
                else
                {
                    screen.HasFocus = false;
                }
            }
        }
    }
}
