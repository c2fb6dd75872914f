/*
 * Declares three serializable data holders that Unity can edit and save in the inspector: the
 * on/off sprite names and background colours for a ball indicator, a collectible's type, rewards,
 * speed, movement direction and starting position, and the asset bundle and icon paths for each
 * collectible type. They hold only fields with defaults and no behaviour.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

[Serializable]
public class OnBalls
{
    public GameObject _Object = null;
    public UISprite _Sprite = null;
    public UISprite _BkgSprite = null;
    public GameObject _Effects = null;

    public string _OnSpriteName = string.Empty;
    public string _OffSpriteName = string.Empty;
    public Color _OnBkgColor = Color.clear;
    public Color _OffBkgColor = Color.clear;
}

[Serializable]
public class CollectibleData
{
    public CollectibleType _Type = default(CollectibleType);
    public List<CollectibleRewards> _Rewards = null;
    public float _Speed = 0.5f;
    public Vector3 _MovementDirection = new Vector3(1.0f, 0.0f, 0.0f);
    public Vector3 _StartingPosition = new Vector3(3.15f, 1.0f, 0.0f);
    public Vector2 _FloatingValues = Vector2.zero;
}

[Serializable]
public class QuestItemBundlePath
{
    public CollectibleType _Type = default(CollectibleType);
    public string _BundlePath = string.Empty;
    public string _IconPath = string.Empty;
}
