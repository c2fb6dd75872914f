/*
 * Fills a floating score popup. The score, multiplier and multiplied total go into sets of
 * TextMesh, the star count picks tint colors, an optional texture goes onto the renderer's
 * materials, and the glow, background and fly animations play. HandleBonusShotAnimEnd then removes
 * the whole object.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScoreParticles3D : BaseBehaviour
{
    public TextMesh[] _Score;
    public TextMesh[] _Multiplier;
    public TextMesh[] _FinalScore;
    public Renderer _Renderer;
    public List<Anim3D> _GlowEffects;
    public List<Anim3D> _BkgEffects;
    public List<Color> _ColorData;
    public Anim3D _FlyAnimComp;

    /// <summary>
    /// Maps a 1-based star count into _ColorData, e.g. 2 stars gives _ColorData[1]; a count of 0 or
    /// less, or past the end of the list, gives Color.clear.
    /// </summary>
    private Color GetColor(int inStarsRange)
    {
        if (_ColorData != null && inStarsRange > 0 && _ColorData.Count >= inStarsRange)
        {
            return _ColorData[inStarsRange - 1];
        }
        return Color.clear;
    }

    public void SetValues(int inScore, int inMultiplier, string inAnimName, Texture inTexture = null, bool inRepeatEffects = false, int inStarsCollected = -1, bool inFreeKick = false)
    {
        if (_Score != null && _Score.Length > 0)
        {
            for (int i = 0; i < _Score.Length; i++)
            {
                _Score[i].text = inScore.ToString();
                // With the default of -1, the score keeps its current color.
                if (inStarsCollected > 0)
                {
                    _Score[i].color = GetColor(inStarsCollected);
                }
            }
        }
        if (_Multiplier != null && _Multiplier.Length > 0)
        {
            for (int i = 0; i < _Multiplier.Length; i++)
            {
                // A multiplier of 1 or less hides the multiplier text.
                if (inMultiplier > 1)
                {
                    _Multiplier[i].gameObject.SetActive(true);
                    _Multiplier[i].text = inMultiplier.ToString() + "x";
                }
                else
                {
                    _Multiplier[i].gameObject.SetActive(false);
                }
            }
        }
        if (inMultiplier > 1 && _FinalScore != null && _FinalScore.Length > 0)
        {
            for (int i = 0; i < _FinalScore.Length; i++)
            {
                _FinalScore[i].gameObject.SetActive(true);
                // The total is the product, e.g. 150 × 3 = 450.
                _FinalScore[i].text = (inMultiplier * inScore).ToString();
            }
        }
        else if (_FinalScore != null)
        {
            // This branch hides the final-score meshes when there is no multiplier.
            for (int i = 0; i < _FinalScore.Length; i++)
            {
                _FinalScore[i].gameObject.SetActive(false);
            }
        }
        if (_GlowEffects != null && _GlowEffects.Count > 0)
        {
            _GlowEffects.ForEach(delegate (Anim3D p)
            {
                p.Play(inAnimName);
            });
        }
        if (_Renderer != null && _Renderer.materials != null && _Renderer.materials.Length > 0)
        {
            // A texture shows the renderer and goes into every material with a _MainTex slot.
            // Without a texture the renderer is hidden, except on a free kick, where it is left as
            // it is.
            if (inTexture != null)
            {
                _Renderer.gameObject.SetActive(true);
                for (int i = 0; i < _Renderer.materials.Length; i++)
                {
                    if (_Renderer.materials[i].HasProperty("_MainTex"))
                    {
                        _Renderer.materials[i].SetTexture("_MainTex", inTexture);
                    }
                    if (_Renderer.materials[i].HasProperty("_TintColor") && inStarsCollected > 0)
                    {
                        // Only tints when a star count is given, as for the score meshes.
                        _Renderer.materials[i].SetColor("_TintColor", GetColor(inStarsCollected));
                    }
                }
            }
            else if (!inFreeKick)
            {
                _Renderer.gameObject.SetActive(false);
            }
        }
        // Background effects play only when inRepeatEffects is set, using the same animation name
        // as the glow effects.
        if (inRepeatEffects && _BkgEffects != null && _BkgEffects.Count > 0)
        {
            _BkgEffects.ForEach(delegate (Anim3D p)
            {
                p.Play(inAnimName);
            });
        }

        if (_FlyAnimComp != null)
        {
            _FlyAnimComp.PlayDefaultAnim();
        }        
    }

    /// <summary>
    /// Destroys the whole game object, not just this component.
    /// </summary>
    public void HandleBonusShotAnimEnd()
    {
        Destroy(gameObject);
    }
}
