/*
 * Holds the inspector references for one stage slot's UI: image, completion and trophy sprites,
 * labels, the lock and coming-soon groups, and the stage name.
 */
using UnityEngine;

public class StageSlot : MonoBehaviour
{
    public UITexture        stageTexture;
    public UISprite         completionSprite;
    public UISprite         trophySprite;
    public UILabel          stageNameLabel;
    public UILabel          challengeCountLabel;
    public GameObject       challengeGroup;
    public UITweener        trophyAnimation;
    public GameObject       stageLockedGroup;
    public GameObject       stageComingSoonGroup;

    public string           stageName;
}
