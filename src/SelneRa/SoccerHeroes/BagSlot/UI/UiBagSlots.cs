/*
 * Panel that lays out four bag slot tiles in either a main-menu grid or a stage-selection grid.
 * ShowUi loads the panel once and passes the requested state and full flag through the loader's
 * user data; later calls call RefreshUI, which moves the existing tiles to the other grid if
 * needed. In stage selection, showing plays a "SlideIn" animation; its end refreshes the slots,
 * may start a highlight tutorial, and may schedule a "SlideOut" that hides the panel. Tutorial
 * completion simulates a click on the first tile. Templates are filled from BagSlotsManager by
 * index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa.SoccerHeroes.Gameplay.BagSlot;
using SelneRa.SoccerHeroes.UI.Bag;
using UnityEngine;

namespace SelneRa.SoccerHeroes.BagSlot.UI
{
    public class UiBagSlots : GuiSingleton<UiBagSlots>
    {
        public const string _MainMenu = "MainMenu";
        public const string _StageSelection = "StageSelection";

        /// <summary>
        /// Raised when the stage selection slide-out finishes and the slide-in finishes.
        /// </summary>
        public static Action OnPanelAnimOut;
        public static Action OnPanelAnimIn;

        //to make sure we update the tiles only after they change due to any updates with the bag slot
        public static bool _ModesChanged = true;

        //UI
        public UiBagSlotTemplate _BagSlotTemplate;
        public UIGrid _MainMenuGrid;
        public UIGrid _StageSelectionGrid;
        public Anim3D _StageSelectionGridAnim;
        public GameObject _SlotsOverflowGroup;
        public GameObject _StageSelectionContainer;
        public float _WaitDurationAfterShowing = 1f;

        List<UiBagSlotTemplate> mTemplates;
        UIGrid mSelectedGrid;

        //==========================================================================================================

        public static void ShowUi(string showingForState = _MainMenu, bool isFull = false)
        {
            if (!UiBagSlots.HasInstance())
            {
                UiLoadingCursor.Show(true);
                // State and full flag are packed in this order as user data and unpacked by index
                // in OnUiLoaded.
                ResourceManager.Load("uibagslots.unity3d/Panel-BagSlot", OnUiLoaded, ResourceManager.ResourceType.Object, new object[] { showingForState, isFull }, true, false);
            }
            else
            {
                UiBagSlots.Instance.RefreshUI(showingForState, isFull);
            }
        }

        //display this panel based on current state
        public void ShowPanel(string showingForState, bool isFull)
        {
            switch (showingForState)
            {
                case _MainMenu:
                    _StageSelectionContainer.SetActive(false);
                    _SlotsOverflowGroup.SetActive(false); 
                    
                    // Main menu hides both the stage selection container and the overflow group.
                    PopulateItems(_MainMenuGrid);
                    break;
                case _StageSelection:

                    _StageSelectionContainer.SetActive(true);
                    // In stage selection the overflow group is visible only when the slots are
                    // full.
                    _SlotsOverflowGroup.SetActive(isFull); 
                    
                    PopulateItems(_StageSelectionGrid);
                    break;
            }
        }

        public void RefreshSlots()
        {
            if (mTemplates != null)
            {
                for (int i = 0; i < mTemplates.Count; i++)
                {
                    // Tile i shows bag slot i and gets the one-based index i + 1, which staggers
                    // its tooltip delay.
                    mTemplates[i].UpdateTemplate(BagSlotsManager.GetBagSlotAt(i), (ushort) (i + 1));
                }

                if (mSelectedGrid == (UIGrid)_MainMenuGrid)
                {
                    // Only a main-menu refresh clears _ModesChanged.
                    _ModesChanged = false;
                }
            }
        }

        public void SetSlotsOverflowGroup(string showingForState = _MainMenu, bool isFull = false)
        {
            bool groupActive = false;
            if (showingForState == _StageSelection)
            {
                groupActive = true;
            }

            _StageSelectionContainer.SetActive(groupActive);
            // The overflow group is shown only in stage selection and only when full.
            _SlotsOverflowGroup.SetActive(isFull && groupActive);
        }

        public void HidePanelWithDelay(float inDelay)
        {
            StartCoroutine(HideAfter(inDelay));
        }
        
        public void OnSkip()
        {
            StartCoroutine(HideAfter(0));
        }

        private static void OnUiLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
        {
            if (inEvent == ResourceEvent.COMPLETE)
            {
                UiBagSlots uiBagSlots = Utilities.Instantiate<UiBagSlots>(inObject, "Panel-BagSlot", Singleton<GuiManager>.Instance._Root.transform);

                // Order matches the array built in ShowUi: state string, then full flag.
                object[] data = (object[])inUserData;
                uiBagSlots.ShowPanel((string)data[0], (bool)data[1]);

                UiLoadingCursor.Show(false);
                // The source template stays in the panel but is hidden, so only the copies made by
                // PopulateItems are visible.
                uiBagSlots._BagSlotTemplate.gameObject.SetActive(false);
            }
            else if (inEvent == ResourceEvent.ERROR)
            {
                CGDebug.LogError("Failed to load panel at path " + inURL);
            }
        }

        /// <summary>
        /// Makes four tile copies in the given grid, each first set up as an empty slot. The
        /// main-menu grid fills slot data only after its delayed reposition. The stage-selection
        /// grid fills it when the slide-in animation ends.
        /// </summary>
        void PopulateItems(UIGrid inStateGrid)
        {
            mSelectedGrid = inStateGrid;
            mTemplates = new List<UiBagSlotTemplate>(4);
            for (int i = 0; i < 4; ++i)
            {
                GameObject template = NGUITools.AddChild(mSelectedGrid.gameObject, _BagSlotTemplate.gameObject);
                template.name = i.ToString();
                UiBagSlotTemplate bst = template.GetComponent<UiBagSlotTemplate>();
                bst.UpdateTemplate(new BagSlots.BagSlot(), (ushort) (i + 1));
                mTemplates.Add(bst);
                template.SetActive(true);
            }
            Show(true);

            if (inStateGrid == _MainMenuGrid)
            {
                mSelectedGrid.DelayedReposition(RefreshSlots);
            }
            else
            {
                mSelectedGrid.Reposition();
            }
        }

        private void RefreshUI(string showingForState, bool isFull)
        {
            UIGrid grid = null;
            switch (showingForState)
            {
                case _MainMenu:
                    grid = _MainMenuGrid;
                    _SlotsOverflowGroup.SetActive(false);
                    _StageSelectionContainer.SetActive(false); 
                    break;
                case _StageSelection:
                    grid = _StageSelectionGrid;
                    _SlotsOverflowGroup.SetActive(isFull);
                    _StageSelectionContainer.SetActive(true);
                    break;
            }
            
            // When the state changes, the existing tiles are moved to the new grid instead of
            // rebuilt. The children are copied to an array first because reparenting changes the
            // child count during the loop. A state that matches neither case leaves grid null and
            // skips the move.
            if (mSelectedGrid != null && mSelectedGrid != grid)
            {
                Transform[] childTransforms = new Transform[mSelectedGrid.transform.childCount];
                for (int i = 0; i < mSelectedGrid.transform.childCount; i++)
                {
                    childTransforms[i] = mSelectedGrid.transform.GetChild(i);
                }

                for (int i = 0; i < childTransforms.Length; i++)
                {
                    childTransforms[i].parent = grid.transform;
                }
                mSelectedGrid = grid;
            }

            // Only the main-menu grid is refreshed here; stage selection refreshes after its
            // slide-in.
            if (mSelectedGrid == _MainMenuGrid)
            {
                UiBagSlots.Instance.RefreshSlots();
            }
            UiBagSlots.Instance.Show(true);
            mSelectedGrid.Reposition();
        }

        void ShowOnReposition()
        {
            Show(true);
        }

        private IEnumerator HideAfter(float inDelay)
        {
            yield return new WaitForSeconds(inDelay);
            
            // Removing before adding keeps exactly one registration of the handler, however often
            // this runs.
            _StageSelectionGridAnim._OnAnimationDone.RemoveListener(OnStageSelectionGridAnimDone);
            _StageSelectionGridAnim._OnAnimationDone.AddListener(OnStageSelectionGridAnimDone);
            _StageSelectionGridAnim.Play("SlideOut");
        }

        void OnStageSelectionGridAnimDone(Anim3D inAnim, string inName)
        {
            if (inName == "SlideOut")
            {
                if (OnPanelAnimOut != null)
                {
                    OnPanelAnimOut();
                }
                Hide();
            }
            else
            {
                if (inName == "SlideIn")
                {
                    if (OnPanelAnimIn != null)
                    {
                        OnPanelAnimIn();
                    }
                    // The first highlight tutorial starts only when it is incomplete, the stored
                    // "PMSAFB" value is positive and exactly one 1-vs-X match has been won. It
                    // targets the first tile.
                    if (!TutorialManager.Instance.IsTutorialComplete("TutorialHighlightBagSlot") &&
                        UserData.GetInt("PMSAFB", -1) > 0 &&
                        UserData.pInstance.TotalOnevsXWon == 1)
                    {
                        RefreshSlots();
                        Tutorial tutorial = TutorialManager.Instance.GetTutorial("TutorialHighlightBagSlot");
                        tutorial.target = mTemplates[0].GetComponent<BoxCollider>();
                        TutorialManager.Instance.StartTutorial("TutorialHighlightBagSlot");
                        CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel , CGAnalyticEventsData.pInstance._BagSlotHighlight);
                        TutorialManager.Instance.OnTutorialFinsihed += OnTutorialFinsihed;
                    }
                    else if (!_SlotsOverflowGroup.activeInHierarchy)
                    {
                        StartCoroutine(RefreshSlots(0.5f));
                    }
                    else
                    {
                        RefreshSlots();
                    }
                }
            }
        }

        IEnumerator RefreshSlots(float inRefreshDelay)
        {
            yield return new WaitForSeconds(inRefreshDelay);
            RefreshSlots();
            StartCoroutine(HideAfter(_WaitDurationAfterShowing));
        }

        void OnTutorialFinsihed(Tutorial inTutorial)
        {
            // Any of the three bag-slot highlight tutorials finishing unsubscribes and clicks the
            // first tile, which opens its popup or its bag.
            if (inTutorial.name == "TutorialHighlightBagSlot"
                || inTutorial.name == "TutorialHighlightBagSlot2"
                || inTutorial.name == "TutorialHighlightBagSlot3")
            {
                TutorialManager.Instance.OnTutorialFinsihed -= OnTutorialFinsihed;
                mTemplates[0].OnClickingTemplate();
            }
        }

        public void CheckForTutorials()
        {
            // No tutorial starts while stage selection is visible or an exclusive UI is open.
            if (_StageSelectionContainer.activeInHierarchy || CGUI.pCurrentExclusiveUI != null)
                return;
            if (!TutorialManager.Instance.IsTutorialComplete("TutorialHighlightBagSlot2"))
            {
                BagSlots.BagSlot bagSlot = BagSlotsManager.GetBagSlotAt(0);
                // The second tutorial needs the first slot locked and not ready.
                if (bagSlot.pIsLocked && !bagSlot.pIsReadyToOpen)
                {
                    StartHighlightBagSlotTutorial("TutorialHighlightBagSlot2");
                }
            }
            else if (!TutorialManager.Instance.IsTutorialComplete("TutorialHighlightBagSlot3"))
            {
                // The third tutorial runs only after the second is complete, while the slot popup
                // is absent or hidden, and once the first slot is ready.
                if (UIBagSlotPopup.Instance == null ||
                    (UIBagSlotPopup.Instance != null &&
                             (!UIBagSlotPopup.Instance.gameObject.activeInHierarchy || !UIBagSlotPopup.Instance.isShown)))
                {
                    BagSlots.BagSlot bagSlot = BagSlotsManager.GetBagSlotAt(0);                    
                    if (bagSlot.pIsReadyToOpen)
                    {
                        StartHighlightBagSlotTutorial("TutorialHighlightBagSlot3");
                    }
                }
            }
        }

        void StartHighlightBagSlotTutorial(string inName)
        {
            BagSlots.BagSlot bagSlot = BagSlotsManager.GetBagSlotAt(0);
            // Tutorials start only for a non-empty first slot whose cooldown equals the configured
            // "SecondBagTimer" (default 20).
            if (!bagSlot.pIsEmpty && bagSlot._CoolDownSeconds ==
                GameDataConfig.GetFloat("SecondBagTimer", 20f))
            {
                Tutorial tutorialToHightlight = TutorialManager.Instance.GetTutorial(inName);
                // An existing tutorial target is kept; the first tile is assigned only when none
                // is set.
                if (tutorialToHightlight != null && tutorialToHightlight.target == null)
                {
                    tutorialToHightlight.target = mTemplates[0].GetComponent<BoxCollider>();
                }

                TutorialManager.Instance.OnTutorialFinsihed += OnTutorialFinsihed;
                StartCoroutine(StartTutorial(0.1f, inName));
            }
        }

        IEnumerator StartTutorial(float inDelay, string inName)
        {
            yield return new WaitForSeconds(inDelay);
            // Checks again after the delay, since an exclusive UI may have opened in the meantime.
            if (CGUI.pCurrentExclusiveUI == null)
            {
                TutorialManager.Instance.StartTutorial(inName);
            }
        }

        protected override void OnHidden()
        {
            base.OnHidden();
            
            // Tile tooltips are turned off whenever the panel hides.
            if (mTemplates != null && mTemplates.Count > 0)
            {
                for (int i = 0; i < mTemplates.Count; i++)
                {
                    mTemplates[i]._LockedContents._ToolTip.gameObject.SetActive(false);
                }
            }
        }

        protected override void OnShown()
        {
            base.OnShown();
            // Stage selection slides in, and its animation end drives the refresh; the main menu
            // checks tutorials right away.
            if (_StageSelectionContainer.activeInHierarchy)
            {
                _StageSelectionGridAnim._OnAnimationDone.RemoveListener(OnStageSelectionGridAnimDone);
                _StageSelectionGridAnim._OnAnimationDone.AddListener(OnStageSelectionGridAnimDone);
                _StageSelectionGridAnim.Play("SlideIn");
            }
            else
            {
                CheckForTutorials();
            }
        }
    }
}
