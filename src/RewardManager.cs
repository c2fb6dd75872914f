/*
 * An empty RewardManager that takes all its behavior from Singleton<RewardManager>.
 */
using SelneRa;
using UnityEngine;

public class RewardManager : Singleton<RewardManager> {

}
