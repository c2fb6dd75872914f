/*
 * Fills a grid with clones of a template label, one per string, and reports the clicked label's
 * text to the callback given to OpenPanel. After a pick it destroys every grid child and hides
 * itself, so each OpenPanel call rebuilds the list from scratch.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SelneRa;

public class LongSelectionPanel : Singleton<LongSelectionPanel>
{
    public UILabel label;
    public UIGrid grid;

    private Action<string> _onSelected;

    public void OpenPanel(string[] stringList, Action<string> OnSelected)
    {
        gameObject.SetActive(true);
        _onSelected = OnSelected;
        foreach(string s in stringList)
        {
           UILabel newLabel = NGUITools.AddChild(grid.gameObject,label.gameObject).GetComponent<UILabel>();
           newLabel.gameObject.SetActive(true);
           // Each clone's scale is copied from the template so the entries match its size.
           newLabel.gameObject.transform.localScale = label.gameObject.transform.localScale;
           UIEventListener.Get(newLabel.gameObject).onClick += HandleLabelClicked;
           newLabel.text = s;
        }
        grid.repositionNow = true;
    }

    void HandleLabelClicked(GameObject go)
    {
        UILabel selectedLabel = go.GetComponent<UILabel>();
        if(selectedLabel == null)
        {
            CGDebug.LogError("LongSelectionPanel got a click event from something that was not a label");
            return;
        }
        _onSelected(selectedLabel.text);
        List<GameObject> children = new List<GameObject>();
        // Children are collected into a list first so the grid's transform is not enumerated while
        // its children are destroyed.
        foreach (Transform child in grid.transform) children.Add(child.gameObject);
        children.ForEach(child => DestroyImmediate(child));
        gameObject.SetActive (false);
    }
}
