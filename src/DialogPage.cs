/*
 * Builds one page of a dialog box by cloning a template for each display entry under either a grid
 * or a table, then laying the children out. DialogPageData holds a page's name, index and list of
 * subtitle and content pairs. ShowDialogPage also keeps the last data, so SetPageTitle, called
 * afterwards, can show its name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DialogPage : MonoBehaviour
{
    [Serializable]public class DialogPageData
    {
        public DialogPageData()
        {
        }

        [Serializable]
        public class DialogPageDisplayData
        {
            public DialogPageDisplayData()
            {
            }

            public DialogPageDisplayData(string inSubTitle, string inContent)
            {
                _SubTitle = inSubTitle;
                _Content = inContent;
            }

            public string _SubTitle;
            public string _Content;
        }

        public string _PageName;
        public int _Index;
        public List<DialogPageDisplayData> _DisplayData = new List<DialogPageDisplayData>();

    }

    public DialogBoxTemplate _TemplatePrefab;
    public UIGrid _Page;
    public UITable _Table;
    public UILabel _MainTitleLabel;
    public float _CellHeightOffset = 50;

    DialogPageData mCurrentDisplayData;
    
    public void ShowDialogPage(DialogPageData inDisplayData, bool inShowPage = true)
    {
        mCurrentDisplayData = inDisplayData;
        float maxHeight = 0;
        if (inDisplayData != null && inDisplayData._DisplayData.Count > 0)
        {
            for (int i = 0; i < inDisplayData._DisplayData.Count; i++)
            {
                // The grid takes precedence, and the table is used only when no grid is assigned.
                GameObject dup = NGUITools.AddChild(_Page != null ? _Page.gameObject : _Table.gameObject, _TemplatePrefab.gameObject);
                DialogBoxTemplate template = dup.GetComponent<DialogBoxTemplate>();
                template.UpdateDialogTemplate(inDisplayData._DisplayData[i]._SubTitle, inDisplayData._DisplayData[i]._Content);
                // Tracks the tallest content label so every grid row can fit it.
                if (maxHeight < template._Content.localSize.y)
                {
                    maxHeight = template._Content.localSize.y;
                }
            }
        }
        if (_Page != null)
        {
            _Page.gameObject.SetActive(inShowPage);
            // Every row gets the same height, the tallest content plus the offset. For example,
            // 120 + 50 = 170; with null or empty data the height is just the offset.
            _Page.cellHeight = maxHeight + _CellHeightOffset;
            _Page.Reposition();
        }
        else if(_Table != null)
        {
            _Table.gameObject.SetActive(inShowPage);
            _Table.Reposition();
        }
    }

    public void SetPageTitle()
    {
        // With no stored data or an empty name, the title label is left as it was.
        if (mCurrentDisplayData != null && !string.IsNullOrEmpty(mCurrentDisplayData._PageName))
        {
            _MainTitleLabel.gameObject.SetActive(true);
            _MainTitleLabel.text = mCurrentDisplayData._PageName;
        }
    }
}
