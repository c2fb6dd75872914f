// Stand-in for the Unity engine: RaycastHit, what a physics ray query found.
namespace UnityEngine
{
	public struct RaycastHit
	{
		private float m_Distance;
		private Collider m_Collider;
		private Transform m_Transform;

		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public Collider collider { get { return m_Collider; } set { m_Collider = value; } }

		// The hit collider's transform unless one was set on its own.
		public Transform transform
		{
			get
			{
				if (m_Transform != null)
				{
					return m_Transform;
				}
				return m_Collider != null ? m_Collider.transform : null;
			}
			set { m_Transform = value; }
		}
	}
}
