/*
 * Drives one ball entry in the balls menu. UpdateTemplate loads the ball's texture, shows card
 * progress, rounds left and a type-based highlight, then picks an owned, in-use or locked look.
 * The card counts it stores are reused by SetupBallPopUp, which copies the ball's stats and
 * progress into the shared pop-up and shows it. mInUse is set by the status methods and recomputed
 * from the mannequin when the pop-up opens.
 */
using UnityEngine;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Cards;
using SelneRa.SoccerHeroes.Gameplay.Ball;

public class UiBallsMenuItem : MonoBehaviour
{
 #region Variables

 /// <summary>
 /// Divisors that scale curl and speed into the pop-up's 0 to 1 bars.
 /// </summary>
 private const float CurlRange = 100f;
 private const float maxBallSpeed = 300f;

 public UITexture _BallTexture;
 public UILabel _Name;
 public UILabel _CardCount;

 public Color _PremiumColor;
 public Color _RareColor;
 public Color _InUseColor;
 public Color _UnlockedColor;

 public UISprite[] _Highlight;
 public UISprite _AmountTab;
 public UIProgressBar _ProgressBar;
 public BallPopUp _BallPopUp;
 public GameObject[] _Shine;
 public CGWidget _RoundsLeft;

 /// <summary>
 /// True when the ball is equipped; passed to the pop-up as _InUse.
 /// </summary>
 public bool mInUse;

 private BallData mBallStyle;

 private int mOwnedCardValue;
 private int mRequiredCards;
 #endregion

 #region ClassMethods

 public void UpdateTemplate(BallData inBall, string type)
 {
  // A null ball leaves the entry unchanged.
  if (inBall != null)
  {
   // Must be set before UpdateRemainingRounds, which reads its ID.
   mBallStyle = inBall;
   float progress = 1;
   mInUse = false;

   // The texture arrives later through OnBallTextureLoaded.
   ResourceManager.Load(CatalogueManager.GetBundleNameByType(ArticleType.ball, inBall.ID), OnBallTextureLoaded, ResourceManager.ResourceType.Object, null, true, false);
   UpdateRemainingRounds();

   mOwnedCardValue = CardManager.GetOwnedForItem(inBall.ID);
   mRequiredCards = CardManager.GetRequiredQuantityForItem(inBall.ID);

   // The bar is partial only while cards are short; zero required or enough cards fills it, e.g. 3
   // of 10 gives 0.3.
   if(mRequiredCards !=0 && mOwnedCardValue< mRequiredCards)
   {
    progress = ((float)mOwnedCardValue / (float)mRequiredCards);
   }
   else
   {
    progress = 1;
   }
   _ProgressBar.value = progress;
   
   _Name.text = inBall.name;   
   _CardCount.text = mOwnedCardValue.ToString() + "/" + mRequiredCards.ToString();
   _ProgressBar.value = progress;

   SetHighlightColor(type);

   // Equipped wins over owned; a ball that is neither keeps its card progress unless it has no
   // cards, in which case the bar and shine are hidden.
   if (UserData.pInstance.IsItemOwned(inBall.ID) && !Singleton<Mannequin>.Instance.IsEquippedItem(inBall))
   {
    SetOwnedStatus();
   }
   else if (Singleton<Mannequin>.Instance.IsEquippedItem(inBall))
   {
    SetInUseStatus();
   }
   else if (mOwnedCardValue == 0)
   {
    _ProgressBar.transform.parent.gameObject.SetActive(false);

    for (int i = 0; i < _Shine.Length; i++)
    {
     _Shine[i].SetActive(false);
    }
   }
   UpdateButtonsStatus();
  }
 }

 public void SetOwnedStatus()
 {
  mInUse = false;
  _AmountTab.gameObject.SetActive(true);
  _AmountTab.color = _UnlockedColor;
  _CardCount.text = Localization.Get("owned");
  _ProgressBar.transform.parent.gameObject.SetActive(false);
 }

 public void SetInUseStatus()
 {
  mInUse = true;
  _AmountTab.gameObject.SetActive(true);
  _AmountTab.color = _InUseColor;
  _CardCount.text = Localization.Get("in_use");
  _ProgressBar.transform.parent.gameObject.SetActive(false);
 }

 public void UpdateRemainingRounds()
 {
  int remaining = BallSystemManager.GetRemainingRounds(mBallStyle.ID);
  // Counts as owned here only when the manager reports it owned and remaining rounds are negative;
  // that state shows the texture instead of a count.
  bool isOwned = BallSystemManager.IsOwned(mBallStyle.ID) && remaining <0;
  // Hidden when no rounds remain and the ball is not owned in that sense.
  _RoundsLeft.gameObject.SetActive(remaining > 0 || isOwned);
  _RoundsLeft._Label.gameObject.SetActive(!isOwned);
  _RoundsLeft._Texture.gameObject.SetActive(isOwned);
  if (remaining > 0)
  {
    // E.g. 5 remaining rounds shows x5.
    _RoundsLeft._Label.text = "x"+remaining;
  }
 }

 private void SetHighlightColor(string type)
 {
  Color highlightColor;

  // Any type other than Premium or Rare falls back to white.
  if (type == "Premium")
   highlightColor = _PremiumColor;
  else if(type == "Rare")
   highlightColor = _RareColor;
  else
   highlightColor = Color.white;

  foreach (UISprite sprite in _Highlight)
  {
   sprite.color = highlightColor;
  }
 }

 public void SetupBallPopUp()
 {
  if (Singleton<Mannequin>.Instance.IsEquippedItem(mBallStyle))
  {
   mInUse = true;
  }
  else
  {
   mInUse = false;
  }

   _BallPopUp._CurrentBallsMenuItem = null;
  _BallPopUp._CurrentBallsMenuItem = this;
  _BallPopUp._ID = mBallStyle.ID;
  _BallPopUp._CurrencyType = mBallStyle._CurrencyType;
  _BallPopUp._BallCost = mBallStyle.cost;
  _BallPopUp._InUse = mInUse;

  _BallPopUp._BallName.text = _Name.text;
  // Copies the item's current texture, which depends on whether the load has finished.
  _BallPopUp._BallTexture.mainTexture = _BallTexture.mainTexture;
  // Curl 40 gives a bar of 0.4 and speed 150 gives 0.5; accuracy is scaled by 100.
  _BallPopUp._Curve.value = mBallStyle._CurlAmount / CurlRange;
  _BallPopUp._CurveValue.text = mBallStyle._CurlAmount.ToString();
  _BallPopUp._Speed.value = mBallStyle._SpeedFactor / maxBallSpeed;
  _BallPopUp._SpeedValue.text = mBallStyle._SpeedFactor.ToString();
  _BallPopUp._Accuracy.value = mBallStyle._Accuracy / 100f;
  _BallPopUp._AccuracyValue.text = mBallStyle._Accuracy.ToString();
  _BallPopUp._BallProgressText.text = mOwnedCardValue +"/"+ mRequiredCards;
  _BallPopUp._BallCardsRemaining.text = string.Format(Localization.Get("find_cards_unlock"), (mRequiredCards-mOwnedCardValue));

  // Zero required cards shows a full bar instead of dividing by zero.
  if (mRequiredCards != 0)
  {
   _BallPopUp._BallProgressBar.value = (float)mOwnedCardValue / mRequiredCards;
  }
  else
  {
   _BallPopUp._BallProgressBar.value = 1;
  }

  _BallPopUp.Show(true);
 }

 private void UpdateButtonsStatus()
 {
  // Only checks that UpdateTemplate stored a ball; logs and returns otherwise.
  if(mBallStyle == null)
  {
   CGDebug.LogError("[BallStyle] Componenet is null, cant update button status");
   return;
  }
 }

 private void OnBallTextureLoaded(ResourceEvent inEvent, string inPath, object inObject, object inData)
 {
  if (inEvent == ResourceEvent.COMPLETE)
  {
   // The as cast gives null when the loaded object is not a Texture2D.
   _BallTexture.mainTexture = inObject as Texture2D;
  }
  else if (inEvent == ResourceEvent.ERROR)
  {
   CGDebug.Log("Failed to load the icon texture for " + inPath);
  }
 }

 public void OnTemplateButtonClicked()
 {
  UpdateButtonsStatus();
 }
 #endregion
}
