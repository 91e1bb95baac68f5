/*
 * Game object with a duration and an accumulated time; Reset sets the time to -1, below the 0 that
 * Start sets.
 */
using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    public class PropertyAnimation : GameObject
    {
        public float Duration;
        protected float m_AccumulatedTime;

        public PropertyAnimation(string name, GameObject parent) : base(name, parent)
        {
        }

        public void Reset()
        {
            m_AccumulatedTime = -1.0f;
        }

        public void Start()
        {
            m_AccumulatedTime = 0.0f;
        }
    }
}
