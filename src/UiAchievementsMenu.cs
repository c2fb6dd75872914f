/*
 * Fills the achievement menu with one widget per achievement, unfinished ones first by how close
 * they are to their threshold, completed ones last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UiAchievementsMenu : CGUIMenu
{
 #region ClassMethods

 public void PopulateAchievements(List<UiAchievements.AchievementData> items)
 {
  List<UiAchievements.AchievementData> sortedAchievements = SortAchievements(new List<UiAchievements.AchievementData>(items));
  for (int i = 0; i < sortedAchievements.Count; i++)
  {
   GameObject template = AddTemplateWidget();
   // Zero-padded suffix, e.g. index 7 gives _007.
   template.name = template.name + "_" + string.Format("{0:000}", i);
   UiAchievementItem achievementItem = template.GetComponent<UiAchievementItem>();
   achievementItem.Init(sortedAchievements[i]);
  }
  _Grid.Reposition();
 }

 private List<UiAchievements.AchievementData> SortAchievements(List<UiAchievements.AchievementData> data)
 {
  List<UiAchievements.AchievementData> sortedData = new List<UiAchievements.AchievementData>(data);
  sortedData.RemoveAll(e => e.IsCompleted);
  // Orders by CurrentCount/ThresholdValue, highest first: 3/10 comes before 1/5.
  sortedData.Sort((ac1, ac2) => ((float)ac1.CurrentCount/ac1.ThresholdValue) * 100 > ((float)ac2.CurrentCount/ac2.ThresholdValue) * 100 ? -1 : 1);
  // Completed entries follow in their original list order.
  sortedData.AddRange(data.FindAll(e => e.IsCompleted));
  return sortedData;
 }
 #endregion
}
