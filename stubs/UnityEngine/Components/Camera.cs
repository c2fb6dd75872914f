// Stand-in for the Unity engine: Camera with a simple perspective/orthographic projection from its transform.
using System;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public RenderTexture targetTexture { get; set; }
		public bool useOcclusionCulling { get; set; } = true;
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

		public static Camera main
		{
			get
			{
				foreach (Camera c in Object.FindObjectsOfType<Camera>())
					if (c.enabled && c.gameObject.CompareTag("MainCamera"))
						return c;
				return null;
			}
		}

		int TargetWidth
		{
			get { return targetTexture != null ? targetTexture.width : Screen.width; }
		}

		int TargetHeight
		{
			get { return targetTexture != null ? targetTexture.height : Screen.height; }
		}

		public Rect pixelRect
		{
			get
			{
				Rect r = rect;
				return new Rect(r.x * TargetWidth, r.y * TargetHeight, r.width * TargetWidth, r.height * TargetHeight);
			}
			set
			{
				float w = Math.Max(1, TargetWidth);
				float h = Math.Max(1, TargetHeight);
				rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		public int pixelWidth
		{
			get { return (int)pixelRect.width; }
		}

		public int pixelHeight
		{
			get { return (int)pixelRect.height; }
		}

		public float aspect
		{
			get
			{
				Rect r = pixelRect;
				return r.height > 0 ? r.width / r.height : 1f;
			}
		}

		/// <summary>
		/// This draws nothing in the stub, while Unity renders the camera's view into its target at
		/// once.
		/// </summary>
		public void Render()
		{
		}

		// Camera space: x right, y up, z forward along the view.
		Vector3 ToCameraSpace(Vector3 world)
		{
			Transform t = transform;
			return Quaternion.Inverse(t.rotation) * (world - t.position);
		}

		Vector3 FromCameraSpace(Vector3 local)
		{
			Transform t = transform;
			return t.position + t.rotation * local;
		}

		float HalfHeightAt(float z)
		{
			if (orthographic)
				return orthographicSize;
			return z * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = ToCameraSpace(position);
			float halfH = orthographic ? orthographicSize : HalfHeightAt(1f) * l.z;
			float halfW = halfH * aspect;
			if (halfH == 0f)
				return new Vector3(0.5f, 0.5f, l.z);
			return new Vector3(l.x / halfW * 0.5f + 0.5f, l.y / halfH * 0.5f + 0.5f, l.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfH = HalfHeightAt(position.z);
			float halfW = halfH * aspect;
			Vector3 l = new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z);
			return FromCameraSpace(l);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			float w = r.width != 0 ? r.width : 1f;
			float h = r.height != 0 ? r.height : 1f;
			return new Vector3((position.x - r.x) / w, (position.y - r.y) / h, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			if (orthographic)
			{
				Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
				return new Ray(origin, transform.forward);
			}
			// The perspective ray here starts at the camera position, while Unity starts it on the
			// near clip plane; the direction is the same.
			Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, 1f));
			return new Ray(transform.position, (far - transform.position).normalized);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}
	}
}
