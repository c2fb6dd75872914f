/*
 * Shows a level-complete message. Awake hides the widgets and the text panel and caches every
 * Anim3D under the panel. UpdateText activates the panel, writes the text into each widget and
 * plays each cached animation. When a "Pop" animation finishes, the widgets are hidden again, and
 * the text panel is hidden after any animation finishes.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelCompletePanel : GuiPanel
{
    #region Inspector Variables

    public List<CGWidget> _Widgets;
    private List<Anim3D> mLabelAnims;
    public UnityEngine.GameObject _LevelCompleteTextPanel;
    #endregion

    protected override void Awake()
    {
        base.Awake();
        if (_Widgets != null)
        {
            _Widgets.ForEach((p) => p.gameObject.SetActive(false));
        }
    
        // Passing true includes inactive children, so animations on the widgets hidden above are
        // still found.
        mLabelAnims = new List<Anim3D>(gameObject.GetComponentsInChildren<Anim3D>(true));
        
        if (_LevelCompleteTextPanel != null)
        {
            _LevelCompleteTextPanel.SetActive(false);
        }
    }

    protected override void OnAnimDone(Anim3D anim3D, string inName)
    {
        base.OnAnimDone(anim3D, inName);
        if (_Widgets != null)
        {
            if (inName == "Pop")
            {
            _Widgets.ForEach((p) =>
                {
                    p.gameObject.SetActive(false);
                });
            }
        }
        // This runs for every finished animation, not only "Pop".
        _LevelCompleteTextPanel.SetActive(false);
    }

    public void UpdateText(string inText)
    {
        gameObject.SetActive(true);
        
        _LevelCompleteTextPanel.SetActive(true);
        if (_Widgets != null)
        {
            foreach (var caller in _Widgets)
            {
                caller.gameObject.SetActive(true);
                // Widgets are activated before their text is set, and the same text goes to every
                // widget.
                caller.SetText(inText, true);
            }
        }

        if (_Widgets != null)
        {
            _Widgets.ForEach((p) =>
            {
                p.gameObject.SetActive(true);
            });
        }
        
        if (mLabelAnims != null)
        {
            foreach (var caller in mLabelAnims)
            {
                caller.PlayDefaultAnim();
            }
        }
    }
}
