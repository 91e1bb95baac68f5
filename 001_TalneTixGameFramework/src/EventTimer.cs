/*
 * Runs each scheduled action once, when the timer's accumulated game time reaches that action's
 * time. Actions register through At, Start begins counting, and OnUpdate runs every frame through
 * an UpdateableComponent. Reset stops the clock and re-arms every event.
 */
namespace TalneTix.GameFramework
{
	public class EventTimer : GameObject
	{
		#region Fields

		private float m_AccumulatedTime;

		private System.Collections.Generic.List<ScheduledEvent> m_Events;

		#endregion Fields

		#region Constructors

		public EventTimer(string name, GameObject parent)
			: base(name, parent)
		{
			m_Events = new System.Collections.Generic.List<ScheduledEvent>();
			AddComponent(new UpdateableComponent(OnUpdate));
			// Reset walks m_Events, so the list must be created before this call.
			Reset();
		}

		public EventTimer(GameObject parent) : this("EventTimer", parent)
		{
		}

		#endregion Constructors

		#region Methods

		public void At(float secondsSinceStart, System.Action eventAction)
		{
			m_Events.Add(new ScheduledEvent(secondsSinceStart, eventAction));
		}

		public void Reset()
		{
			// A negative time means the timer is stopped. Start only leaves this state, so calling
			// it while running does not rewind.
			m_AccumulatedTime = -1.0f;

			for (int i = 0; i < m_Events.Count; i++)
			{
				m_Events[i].IsFired = false;
			}
		}

		public void Start()
		{
			if (m_AccumulatedTime < 0.0f)
			{
				m_AccumulatedTime = 0.0f;
			}
		}

		private void OnUpdate(Microsoft.Xna.Framework.GameTime gameTime)
		{
			if (m_AccumulatedTime < 0.0f)
			{
				// Haven't started yet...
				return;
			}

			for (int i = 0; i < m_Events.Count; i++)
			{
				if (!m_Events[i].IsFired && m_Events[i].Time <= m_AccumulatedTime && m_Events[i].Action != null)
				{
					m_Events[i].Action();
					m_Events[i].IsFired = true;
				}
			}

			// Time advances after the check, so an event at 0 fires on the first update after
			// Start.
			m_AccumulatedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
		}

		#endregion Methods
	}
}
