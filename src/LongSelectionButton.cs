/*
 * Splits its newline-separated options into entries, opens the shared selection panel with them
 * when clicked, and shows the picked entry on its label. The selection starts as the label's
 * initial text.
 */
using UnityEngine;

public class LongSelectionButton : MonoBehaviour
{
    public string options;
    public UILabel label;
    public LongSelectionPanel longSelectionPanel;
    private string[] _stringArray;
    public string selection;

    // Use this for initialization
    void Start()
    {
        _stringArray = options.Split(new char[] { '\n' });
        UIEventListener.Get(gameObject).onClick += HandleOnClick;
        selection = label.text;
    }
    void HandleOnClick(GameObject go)
    {
        longSelectionPanel.OpenPanel(_stringArray, HandleOnSelected);
    }

    void HandleOnSelected(string selectedString)
    {
        selection = selectedString;
        label.text = selection;
    }
}
