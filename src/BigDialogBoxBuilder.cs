/*
 * Prepares a serialized list of dialog pages and hands it to DialogBoxBig for display. It first
 * clamps the starting page, then can renumber each page to its list position, then can pass page
 * names, subtitles and contents through Localization.Get.
 */
using UnityEngine;
using System.Collections.Generic;


public class BigDialogBoxBuilder : MonoBehaviour
{
    public int _CurrentPage = 0;
    public List<DialogPage.DialogPageData> _Pages = new List<DialogPage.DialogPageData>();
    public bool _Localize = true;
    public bool _AutoSetIndex = true;

    public void BuildDialogBox()
    {
        // A start page past the end falls back to the first page. For example, page 5 with three
        // pages becomes 0.
        if (_CurrentPage >= _Pages.Count)
        {
            _CurrentPage = 0;
        }
        if (_AutoSetIndex)
        {
            for (int dd = 0; dd < _Pages.Count; dd++)
            {
                _Pages[dd]._Index = dd;
            }
        }
        if (_Localize)
        {
            for (int i = 0; i < _Pages.Count; i++)
            {
                LocalizePageData(_Pages[i]);
            }
        }
        DialogBoxBig.ShowDBPageFor(_Pages, _CurrentPage);
    }

    void LocalizePageData(DialogPage.DialogPageData page)
    {
        List<DialogPage.DialogPageData.DialogPageDisplayData> data = page._DisplayData;
        page._PageName = Localization.Get(page._PageName);
        for (int i = 0; i < data.Count; i++)
        {
            data[i]._Content = Localization.Get(data[i]._Content);
            data[i]._SubTitle = Localization.Get(data[i]._SubTitle);
        }
    }
}
