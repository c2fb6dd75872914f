/*
 * Stays disabled until ReceivedMemoryWarning, which unloads unused assets, restarts a cooldown
 * from the MemoryUnloadWaitTime setting (default 10 seconds) and enables Update. Update counts the
 * cooldown down by frame time and disables the component at zero.
 */
using UnityEngine;

namespace SelneRa
{
  public class MemoryManager : MonoBehaviour
  {
    float mUnloadWaitTime = 10.0f;
    void Awake()
    {
      name = "MemoryManager";
      DontDestroyOnLoad(gameObject);

      // disable until receive low memory warning
      enabled = false;
    }

    public void ReceivedMemoryWarning(string message)
    {
      Debug.LogWarning("MemoryManager RECEIVED LOW MEMORY WARNING!" + (mUnloadWaitTime >= 0 ? "Cant unload, we recently unloaded" : "Unloading assets"));
      // reset cooldown
      mUnloadWaitTime = GameDataConfig.GetFloat("MemoryUnloadWaitTime", 10.0f);
      ResourceManager.UnloadUnusedAssets();
      enabled = true;
    }

    void Update()
    {
      if (mUnloadWaitTime > 0)
      {
        mUnloadWaitTime -= Time.deltaTime;
      }
      else
      {
        enabled = false;
      }
    }
  }
}
