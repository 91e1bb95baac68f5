/*
 * Holds per-screen state: a focus flag, transition-on and transition-off times, and the current
 * transition position. Setting TransitionPosition stores the value and then passes it to
 * OnTransitionChanged, if a handler is assigned.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TalneTix.GameFramework
{
    public class GameScreenComponent : FrameworkComponent
    {
        public bool HasFocus;
        public float TransitionOnTime;
        public float TransitionOffTime;

        public delegate void TransitionChangeHandler(float transitionPosition);

        private float m_TransitionPosition;
        public float TransitionPosition
        {
            get
            {
                return m_TransitionPosition;
            }
            set
            {
                m_TransitionPosition = value;
                // The callback fires on every set, even when the value is unchanged; with no
                // handler assigned the value is only stored.
                if (OnTransitionChanged != null)
                {
                    OnTransitionChanged(value);
                }
            }
        }

        public TransitionChangeHandler OnTransitionChanged;

        public GameScreenComponent()
        {
            TransitionOnTime = 1.0f;
            TransitionOffTime = 1.0f;
            m_TransitionPosition = 0.0f;
            HasFocus = false;
        }
    }
}
