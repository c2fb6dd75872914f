// Stand-in for NGUI: UIWidget, the base of labels, sprites and textures; it holds color, size and visibility.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum AspectRatioSource
	{
		Free,
		BasedOnWidth,
		BasedOnHeight,
	}

	public delegate void OnRenderCallback(Material mat);

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;

	public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
	public float aspectRatio = 1f;
	public OnRenderCallback onRender;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public int width
	{
		get { return mWidth; }
		set
		{
			// In this stub onRender is called from LateUpdate on every frame the widget is
			// visible, while NGUI calls it from the draw call as the widget's material is
			// rendered.
			mWidth = value < 2 ? 2 : value;
			if (keepAspectRatio == AspectRatioSource.BasedOnWidth)
				mHeight = Mathf.RoundToInt(mWidth / aspectRatio);
		}
	}

	public int height
	{
		get { return mHeight; }
		set
		{
			mHeight = value < 2 ? 2 : value;
			if (keepAspectRatio == AspectRatioSource.BasedOnHeight)
				mWidth = Mathf.RoundToInt(mHeight * aspectRatio);
		}
	}

	public Vector2 localSize
	{
		get { return new Vector2(mWidth, mHeight); }
	}

	public virtual Texture mainTexture
	{
		get { return null; }
		set { }
	}

	public virtual Material material
	{
		get { return null; }
		set { }
	}

	public UIPanel panel
	{
		get { return NGUITools.FindInParents<UIPanel>(gameObject); }
	}

	public float finalAlpha
	{
		get
		{
			UIPanel p = panel;
			return p != null ? mColor.a * p.alpha : mColor.a;
		}
	}

	public bool isVisible
	{
		get
		{
			if (!enabled || !gameObject.activeInHierarchy || finalAlpha <= 0.001f)
				return false;
			UIPanel p = panel;
			return p == null || p.IsVisible(this);
		}
	}

	// Corners in world space: bottom-left, top-left, top-right, bottom-right (centre pivot).
	public Vector3[] worldCorners
	{
		get
		{
			float x = mWidth * 0.5f;
			float y = mHeight * 0.5f;
			Transform t = transform;
			return new Vector3[]
			{
				t.TransformPoint(new Vector3(-x, -y, 0f)),
				t.TransformPoint(new Vector3(-x, y, 0f)),
				t.TransformPoint(new Vector3(x, y, 0f)),
				t.TransformPoint(new Vector3(x, -y, 0f)),
			};
		}
	}

	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), pos.z);
	}

	public void ResizeCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box != null)
			box.size = new Vector3(mWidth, mHeight, box.size.z);
	}

	protected virtual void LateUpdate()
	{
		if (onRender != null && isVisible)
			onRender(material);
	}
}
