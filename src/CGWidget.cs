/*
 * Wrapper for one NGUI item, with an optional label, sprite and texture, that belongs to the
 * nearest CGUI above it. On Awake it caches the original colours and alphas and registers with
 * that parent, so the parent's SetVisibility and FindWidget reach it. Hiding fades the label and
 * sprite to zero alpha and disables the texture and collider, taking the parent's visibility into
 * account; disabling tints everything with _DisableColor and enabling restores the cached colours.
 * The index is the slot number CGUIMenu uses for recycling.
 */
using UnityEngine;
using System;
using SelneRa;

[System.Serializable]
public class CGWidget : BaseBehaviour
{
	public UILabel _Label;
	public UISprite _Sprite;
	public UITexture _Texture;
	
	public Color _DisableColor;
	
	private Anim3D mAnim3D;
	private UIButton mUiButton;
	
	private BoxCollider mBoxCollider;
	private CGUI mParentUI;
	private bool mIsInitialized = false;
	
	private bool mVisible = true;
	/// <summary>
	/// Stays -1 until SetIndex is called; CGUI.FindWidgetByIndex compares against it.
	/// </summary>
	private int mIndex = -1;
	private float mCachedLabelAlpha = 1f;
	/// <summary>
	/// Clear until InitDefaultValues copies the real colour; SetDisabled(false) restores from these
	/// cached values.
	/// </summary>
	private Color mCachedLabelColor = Color.clear;
	
	private float mCachedSpriteAlpha = 1f;
	private Color mCachedSpriteColor = Color.clear;
	
	private Color mCachedTextureColor = Color.clear;
	
	/// <summary>
	/// Searches ancestors for a CGUI on first access and registers with it; if none is found it
	/// stays null and searches again next time. The further RegisterWidget call in
	/// InitDefaultValues adds nothing because duplicates are skipped.
	/// </summary>
	protected CGUI pParentUI
	{
		get
		{
			if(mParentUI == null)
			{
				mParentUI = NGUITools.FindInParents<CGUI>(gameObject);

				if(mParentUI != null)
				{
					mParentUI.RegisterWidget(this);
				}
			}
			
			return mParentUI;
		}
	}

	public virtual void Awake()
	{
		InitDefaultValues();
	}
	
	private void InitDefaultValues()
	{
		mAnim3D = gameObject.GetComponent<Anim3D>();
		
		if(_Label != null)
		{
			mCachedLabelAlpha = _Label.alpha;
			mCachedLabelColor = _Label.color;
		}

		if(pParentUI != null)
		{
			pParentUI.RegisterWidget(this);
		}
		
		mBoxCollider = gameObject.GetComponent<BoxCollider>();
		mUiButton = GetComponent<UIButton>();
		
		if(_Sprite != null)
		{
			mCachedSpriteAlpha = _Sprite.alpha;
			mCachedSpriteColor = _Sprite.color;
		}
        if (_Texture != null)
        {
            mCachedTextureColor = _Texture.color;
        }
		
		mIsInitialized = true;
	}
	
	public void PlayAnim(string inName)
	{
		if(mAnim3D != null)
		{
			mAnim3D.Play(inName);
		}
	}
	
	public void SetText(string inText , bool inVisibility = true)
	{
		if(_Label != null)
		{
			// A null or empty text keeps the current label text and only updates its visibility.
			if (!string.IsNullOrEmpty(inText))	
				_Label.text = inText;
			SetLabelVisibility(inVisibility);
		}
	}
	
	public void SetLabelVisibility(bool inVisibility)
	{
		if(_Label != null)
		{
			// The label shows at its cached alpha only when this call and the parent UI are both
			// visible.
			_Label.alpha = ((inVisibility && pParentUI.pVisible) ? mCachedLabelAlpha : 0f);
		}
	}
	
	public void SetSprite(string inName , bool inVisibility = true)
	{
		if(_Sprite != null)
		{
			if (!string.IsNullOrEmpty(inName))
				_Sprite.spriteName = inName;
			SetSpriteVisibility(inVisibility);
		}
	}
	
	public void SetSpriteVisibility(bool inVisibility)
	{
		if(_Sprite != null)
		{
			_Sprite.alpha = ((inVisibility && pParentUI.pVisible) ? mCachedSpriteAlpha : 0f);
		}
	}
	
	public void SetVisibility(bool inVisibility)
	{
		mVisible = inVisibility;
		
		SetLabelVisibility(inVisibility);
		SetSpriteVisibility(inVisibility);
        SetTextureVisibility(inVisibility);
		
		// The collider is on only when both this widget and its parent UI are visible, so hidden
		// items take no clicks.
		if(mBoxCollider != null)
			mBoxCollider.enabled = (inVisibility && pParentUI.pVisible);
	}

	public bool GetVisibility()
	{
		return mVisible;
	}

    public void SetTextureFromBundle(string inURL)
    {
        if (!string.IsNullOrEmpty(inURL))
        {
            if (_Texture != null)
            {
                // Loads asynchronously; _Texture is assigned in the callback once loading
                // completes.
                ResourceManager.Load(inURL, OnTextureLoadingFromBundle, ResourceManager.ResourceType.Object);
            }
        }
        else
        {
            CGDebug.LogWarning("Trying to set texture from null/empty url.", CGDebug.Mask.None);
        }
    }

    public void SetTexture(string inURL)
    {
        if (!string.IsNullOrEmpty(inURL))
        {
            if (_Texture != null)
            {
                ResourceManager.LoadURL(inURL, OnTextureLoaded, ResourceManager.ResourceType.Texture);
            }
        }
        else
        {
            CGDebug.LogWarning("Trying to set texture from null/empty url.", CGDebug.Mask.None);
        }
    }

    private void OnTextureLoaded(ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            // A result that is not a Texture leaves mainTexture null.
            _Texture.mainTexture = (inObject as Texture);
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            Debug.LogError("Error loading Texture :" + inURL);
        }
    }

    private void OnTextureLoadingFromBundle(ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            _Texture.mainTexture = (inObject as Texture);
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogError("Error loading Texture :" + inURL, CGDebug.Mask.None);
        }
    }

    public void SetTextureVisibility(bool inVisibility)
    {
        if (_Texture != null)
        {
            _Texture.enabled = inVisibility;
        }
    }
	
	/// <summary>
	/// Runs initialization itself if called before Awake. Disabling turns off the collider and
	/// button and paints the label (unless inUpdateLableColor is false), sprite and texture with
	/// _DisableColor, using alpha 0 for a hidden widget; enabling restores the cached colours and
	/// alphas.
	/// </summary>
	public void SetDisabled(bool inStatus, bool inUpdateLableColor = true)
	{
		if(!mIsInitialized)
		{
			InitDefaultValues();
		}
		
		if(mBoxCollider != null)
			mBoxCollider.enabled = !inStatus;
		
		if(mUiButton != null)
			mUiButton.enabled = !inStatus;
		
		if(inStatus == true)
		{
			if(_Label != null)
			{
				if (inUpdateLableColor)
				{
					_Label.color = new Color(_DisableColor.r,_DisableColor.g,_DisableColor.b,(mVisible == true ? _DisableColor.a : 0f));
				}
			}
			
			if(_Sprite != null)
			{
				_Sprite.color = new Color(_DisableColor.r,_DisableColor.g,_DisableColor.b,(mVisible == true ? _DisableColor.a : 0f));
			}
            if (_Texture != null)
            {
                _Texture.color = new Color(_DisableColor.r, _DisableColor.g, _DisableColor.b, (mVisible == true ? _DisableColor.a : 0f));
            }
		}
		else
		{
			if(_Label != null)
			{
				_Label.color = new Color(mCachedLabelColor.r,mCachedLabelColor.g,mCachedLabelColor.b,(mVisible == true ? mCachedLabelAlpha : 0f));
			}
			
			if(_Sprite != null)
			{
				_Sprite.color = new Color(mCachedSpriteColor.r,mCachedSpriteColor.g,mCachedSpriteColor.b,(mVisible == true ? mCachedSpriteAlpha : 0f));
			}

            if (_Texture != null)
            {
                // The texture is restored with its own cached colour.
                _Texture.color = mCachedTextureColor;
            }
		}
	}
	
	/// <summary>
	/// Reports the collider state, so a widget without a BoxCollider always reads as not enabled.
	/// </summary>
	public bool isEnabled()
	{
		if(mBoxCollider != null)
			return mBoxCollider.enabled;
		
		return false;
	}
	
	public void SetIndex(int idx)
	{
		mIndex = idx;
	}
	
	public int GetIndex()
	{
		return mIndex;
	}
}
