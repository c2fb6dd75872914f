/*
 * Update popup shown by ProductVersionController: UpdateVersionStatus fills the title and adds one
 * label per change-log line, cloned from a template under the table, then hides the template.
 * OnUpdate opens the configured update URL. OnSkip raises OnSkipUpdate, which records the skip and
 * resumes startup, and then hides the panel.
 */
using SelneRa;
using UnityEngine;
using UnityEngine.UI;

public class UiProductVersionController : GuiPanel
{
    private VersionUpdateInfo mVersionUpdateInfo;
    public System.Action OnSkipUpdate;

    public UILabel _Title;
    public UIButton _CloseBtn;
        public UITable _Table;
        public GameObject _Template;

    public void UpdateVersionStatus( VersionUpdateInfo inVersionUpdateInfo )
    {
        mVersionUpdateInfo = inVersionUpdateInfo;

        gameObject.SetActive ( true );

        _Title.text = inVersionUpdateInfo.GetTitle();
            string[] lChangeLog = inVersionUpdateInfo.GetChangeLog();
            if ( lChangeLog != null )
            {
                for ( int lIter = 0; lIter < lChangeLog.Length; lIter++ )
                {
                    UILabel l_NewLogItems = Utilities.Instantiate<UILabel>( _Template.gameObject, lIter.ToString(), _Table.transform );
                    l_NewLogItems.gameObject.SetActive ( true );
                    l_NewLogItems.text = lChangeLog[lIter];
                }
            }

            _Template.gameObject.SetActive ( false );

        // Only Optional updates get a close button; Force and None entries show none.
        _CloseBtn.gameObject.SetActive ( mVersionUpdateInfo.Type == VersionUpdateInfo.UpdateType.Optional );
    }

        public void OnUpdate()
        {
            Application.OpenURL ( mVersionUpdateInfo.UpdateURL );
        }

    public void OnSkip()
    {
        if ( OnSkipUpdate != null )
            OnSkipUpdate();

        Hide ( true );
    }
}
