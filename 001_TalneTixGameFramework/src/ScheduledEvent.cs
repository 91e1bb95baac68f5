/*
 * Pairs an action with a time and a fired flag; the parameterless form gives time -1 and no
 * action, and both constructors start unfired.
 */
using BEPUphysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace TalneTix.GameFramework
{
    public class ScheduledEvent
    {
        public float Time;

        public Action Action;

        public bool IsFired;

        public ScheduledEvent()
        {
            Time = -1.0f;
            Action = null;
            IsFired = false;
        }

        public ScheduledEvent(float time, Action action)
        {
            Time = time;
            Action = action;
            IsFired = false;
        }
    }
}
