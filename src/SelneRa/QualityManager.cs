/*
 * Picks a Unity quality level from an XML config, matching the device model first and then system
 * memory, and afterwards adjusts the level periodically from a median frame rate. Start registers
 * the singleton and waits for the state machine to be created. Init only loads the config once
 * Start has run, and Update does nothing until the config arrives. Every level change goes through
 * a static setter that notifies listeners and turns off automatic updating on a downgrade. After a
 * downgrade, automatic updating is re-enabled on returning to the main menu or career map, or when
 * a scenario starts.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;
using ResourceManager = SelneRa.ResourceManager;
using Common = SelneRa;

namespace SelneRa
{
    public class QualityManager : MonoBehaviour
    {
        public enum QualityType
        {
            Fastest = 0
            , Fast
            , Simple
            , Good
            , Beautiful
            , Fantastic
        }
        /// <summary>
        /// Static, so every listener sees one shared value; it stays Simple until Start reads the
        /// real level.
        /// </summary>
        private static QualityType mCurrentQualityType = QualityType.Simple;
        /// <summary>
        /// Enum order defines direction: a lower value counts as a downgrade. This needs mInstance,
        /// so it may only be set after Start has assigned it.
        /// </summary>
        private static QualityType pCurrentQualityType
        {
            set
            {
                if (mCurrentQualityType != value)
                {
                    // Reflects only the latest change, so an upgrade clears the degraded flag.
                    mInstance.mDegraded = value < mCurrentQualityType;

                    if (mInstance.mDegraded && mInstance.mQualityConfig != null)
                    {
                        mInstance.Log( "QualitySettings degraded, turning off AutoUpdate" );
                        mInstance.mQualityConfig.AutoUpdate = false;
                    }

                    mCurrentQualityType = value;

                    if (OnQualityChange != null)
                        OnQualityChange (mCurrentQualityType);
                }
            }
        }

        private static System.Action<QualityType> OnQualityChange;
        /// <summary>
        /// The new listener is called at once with the current type, so it does not have to wait
        /// for the next change.
        /// </summary>
        public static void AddListener (Action<QualityType> listener)
        {
            if (listener != null)
            {
                OnQualityChange += listener;
                listener(mCurrentQualityType);
            }
        }

        public static void RemoveListener (Action<QualityType> listener)
        {
            if (listener != null)
            {
                OnQualityChange -= listener;
            }
        }

        /// <summary>
        /// used to split multiple graphics quality rendering across frames and still update quality
        /// settings if needed, otherwise this will always return true
        /// </summary>
        /// <value><c>true</c> if can change quality; otherwise, <c>false</c>.</value>
        public static bool _CanChangeQuality = true;
        private float mFrameRate = 100;
        /// <summary>
        /// Returns 33.33 before any instance exists. Otherwise it returns 100 until the first
        /// sample, then the median of the recent samples.
        /// </summary>
        public static float pFrameRate
        {
            get
            {
                if (mInstance == null)
                    return 33.33f;
                return mInstance.mFrameRate;
            }
        }

        /// <summary>
        /// Does nothing if Start has not yet set mInstance, so it must be called after Start.
        /// </summary>
        public static void Init()
        {
            if (mInstance != null)
            {
                ResourceManager.Load("quality_settings.xml", mInstance.OnConfigLoaded, ResourceManager.ResourceType.Text);
            }
        }

        private DalvarenFSM mFSM = null;
        private static QualityManager mInstance = null;
        private void Start()
        {
            mInstance = this;
            // The config is not loaded yet, so a starting level below Simple only marks the
            // manager as degraded.
            pCurrentQualityType = (QualityType)QualitySettings.GetQualityLevel();
            TimeAtLastFrameRateSample = Time.realtimeSinceStartup;
            mFrames = 0;
            DontDestroyOnLoad(gameObject);

            // OnFSMCreated unsubscribes itself, so only the first state machine created is
            // tracked.
            DalvarenFSM.AddOnCreateListener(OnFSMCreated);
        }

        private void OnFSMCreated(DalvarenFSM fsm)
        {
            DalvarenFSM.RemoveOnCreateListener(OnFSMCreated);
            if (fsm != null)
            {
                mFSM = fsm;
                fsm.OnStateChange += OnStateChange;
            }
        }

        /// <summary>
        /// Unsubscribes itself, so it fires once for each time a scenario state was entered.
        /// </summary>
        private void OnScenarioReady(string scenarioName, bool isBonusShot)
        {
            if (mDegraded)
            {
                mQualityConfig.AutoUpdate = true;
            }
            ScenarioLogic.OnScenarioStart -= OnScenarioReady;
        }

        private void OnStateChange()
        {
            if (mQualityConfig == null || mFSM == null)
                return;

            // State names are compared as exact literal strings.
            if ( mDegraded && (mFSM.current.name == "MainMenu" || mFSM.current.name == "Career Map") )
            {
                Log( "QualitySettings were degraded & AutoUpdate was off, we are in " + mFSM.current.name + ", enabling AutoUpdate again" );
                mQualityConfig.AutoUpdate = true;   // we are back in the mainmenu, so turn on quality switching again
                return;
            }

            // when entering a scenario (single player, 1 v 1, KO tournament), wait for the scenario to be ready then turn quality switching back on
            if ( mFSM.current.name == "Single Player"
                || mFSM.current.name == "OneVsOne"
               || mFSM.current.name == "KOTournament"
               || mFSM.current.name == "ChallengeFriends" )
            {
                // Subscribed on every entry into one of these states; OnScenarioReady removes the
                // handler after it fires.
                ScenarioLogic.OnScenarioStart += OnScenarioReady;
            }
        }

        private void OnConfigLoaded ( ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserData )
        {
            if ( inEvent == ResourceEvent.COMPLETE )
            {
                if (inObject != null)
                {
                    // SetQuality must run before SetVariant, because SetVariant reads the config
                    // that SetQuality selects. The first automatic check then waits UpgradeTime
                    // seconds.
                    mQualityConfig = Utilities.DeserializeFromXml<CGQualityConfigs> (inObject as string, inURL, false);
                    SetQuality ();
                    SetVariant ();
                    mUpgradeTime = mQualityConfig.UpgradeTime;
                }
                else
                {
                    Debug.LogError ("quality setting are empty");
                }
            }
            else if ( inEvent == ResourceEvent.ERROR )
            {
                CGDebug.LogError ("Failed to load : " + inURL, CGDebug.Mask.None, CGDebug.Priority.High);
            }
        }

        private void SetVariant()
        {
            if (mQualityConfig != null && mCurrentQualityConfig != null)
            {
                // A tag equal to "high" selects the "hd" variant; any other tag, including "Mid",
                // selects "sd".
                if (Utilities.Equals (mCurrentQualityConfig.Tag, "high" ))
                {
                    Common.ResourceManager.AddVariant("hd");
                }
                else
                {
                    Common.ResourceManager.AddVariant("sd");
                }
            }
        }

        /// <summary>
        /// Linear, case-sensitive search that returns the first matching config, or null with an
        /// error log.
        /// </summary>
        private QualityConfig GetQualityConfig(string tag)
        {
            foreach (QualityConfig config in mQualityConfig.QualityConfigs)
            {
                if (tag == config.Tag)
                {
                    return config;
                }
            }

            Debug.LogError("QualityConfig with tag " + tag + " not found.");
            return null;
        }

        private void SetQuality()
        {
            if(mQualityConfig == null)
            {
                LogWarning("QualityConfig not found. Will use defaults.");
                return;
            }

            //Sort configs in Desending order
            System.Array.Sort(mQualityConfig.QualityConfigs, (QualityConfig res1, QualityConfig res2) => { return ((res1.MinSystemMemory.CompareTo(res2.MinSystemMemory) * -1)); });

            foreach (QualityConfig qualityConfig in mQualityConfig.QualityConfigs)
            {
                if(qualityConfig.DeviceModel != null)
                {
                    for (int i = 0; i < qualityConfig.DeviceModel.Length; ++i)
                    {
                        // Device models match case-insensitively. If a matched config's quality
                        // name gives no valid index, it is still stored as current and the search
                        // goes on.
                        if(qualityConfig.DeviceModel[i].Equals (PlatformUtilities.GetDeviceModel (), StringComparison.OrdinalIgnoreCase))
                        {
                            mCurrentQualityConfig = qualityConfig;
                            int qualityIndex = Utilities.GetQualityIndexByName (qualityConfig.QualitySetting);
                            if (qualityIndex >= 0 && qualityIndex < QualitySettings.names.Length)
                            {
                                QualitySettings.SetQualityLevel (qualityIndex, qualityConfig.ApplyExpensiveChanges);
                                Log(string.Format ("Based on Device Model using Quality config : {0} QualitySetting Index {1} QualitySetting Name {2}", qualityConfig.Tag, qualityIndex, QualitySettings.names[qualityIndex]));
                                return;
                            }
                        }
                    }
                }
            }

            LogWarning(string.Format("Quality config not found for the device model {0}, trying to use memory", PlatformUtilities.GetDeviceModel()));

            // Reached when no device model matched with a valid quality name.
            long currentMemory = MobileUtilities.GetSystemMemory();
            Log("System Memory : " + currentMemory);
            foreach(QualityConfig qualityConfig in mQualityConfig.QualityConfigs)
            {
                if (currentMemory >= qualityConfig.MinSystemMemory)
                {
                    mCurrentQualityConfig = qualityConfig;
                    int qualityIndex = Utilities.GetQualityIndexByName (qualityConfig.QualitySetting);
                    if (qualityIndex >= 0 && qualityIndex < QualitySettings.names.Length)
                    {
                        QualitySettings.SetQualityLevel (qualityIndex, qualityConfig.ApplyExpensiveChanges);
                        Log(string.Format ("Based on memory using Quality config : {0} QualitySetting Index {1} QualitySetting Name {2}", qualityConfig.Tag, qualityIndex, QualitySettings.names[qualityIndex]));
                        return;
                    }
                }
            }

            // Only when nothing matched by model or memory. The "Mid" config becomes current but
            // the Unity quality level is left unchanged.
            if (mCurrentQualityConfig == null)
            {
                mCurrentQualityConfig = GetQualityConfig("Mid");
            }

            LogWarning("QualityConfig not found. Will use defaults.");
        }

        private void Log(string msg)
        {
            CGDebug.Log(msg, CGDebug.Mask.Optimization, CGDebug.Priority.Low);
        }

        private void LogWarning(string msg)
        {
            CGDebug.LogWarning (msg, CGDebug.Mask.Optimization, CGDebug.Priority.Mid);
        }

        /// <summary>
        /// Walks the list from last to first and applies the first entry whose MinFPS is at most
        /// the median frame rate. With entries [15 Fastest, 30 Good] at 25 fps, it picks Fastest.
        /// If no threshold is met, the level stays unchanged. Expensive changes are never applied
        /// here.
        /// </summary>
        private void SetQualityByFPS()
        {
            if(mQualityConfig.GraphicsQualitySettings != null)
            {
                for(int i = mQualityConfig.GraphicsQualitySettings.Length - 1; i >= 0; i--)
                {
                    if(mQualityConfig.GraphicsQualitySettings[i].MinFPS <= mFrameRate)
                    {
                        int qualityIndex = Utilities.GetQualityIndexByName(mQualityConfig.GraphicsQualitySettings[i].QualitySetting);
                        if (qualityIndex >= 0 && qualityIndex < QualitySettings.names.Length)
                        {
                            QualitySettings.SetQualityLevel(qualityIndex, false);
                            Log("Set Quality setting to : " + QualitySettings.GetQualityLevel());
                            break;
                        }
                    }
                }
            }
        }
        private float TimeAtLastFrameRateSample;
        private int mFrames;
        private float mUpgradeTime = 0;
        private bool mDegraded = false;

        /// <summary>
        /// Ring buffer of the last 15 frame-rate samples, used to take a median.
        /// </summary>
        private float[] AccumulatedFPS = null;
        private float[] SortedAccumulatedFPS = null;
        /// <summary>
        /// Next slot to overwrite; it wraps modulo the buffer length.
        /// </summary>
        private int NextAccumulatedIndex = 0;

        private CGQualityConfigs mQualityConfig = null;
        private QualityConfig mCurrentQualityConfig = null;

        private void Update()
        {
            if (mQualityConfig == null)
            {
                return;
            }

            mFrames++;

            if(mFrames >= mQualityConfig.UpdateInterval)
            {
                float timeNow = Time.realtimeSinceStartup;

                float timeSpan = timeNow - TimeAtLastFrameRateSample;
                TimeAtLastFrameRateSample = timeNow;
                // Frames divided by real elapsed time, so time scale has no effect: 5 frames over
                // 0.2 s gives 25 fps.
                mFrameRate = mFrames / timeSpan;
                mFrames = 0;

                if (AccumulatedFPS == null)
                {
                    // The first sample fills every slot, so the median starts at that value rather
                    // than at zero.
                    AccumulatedFPS = new float[15];
                    SortedAccumulatedFPS = new float[15];
                    for(int i = 0; i < AccumulatedFPS.Length; i++)
                    {
                        AccumulatedFPS[i] = mFrameRate;
                    }
                }

                AccumulatedFPS[NextAccumulatedIndex] = mFrameRate;
                NextAccumulatedIndex = (NextAccumulatedIndex + 1) % AccumulatedFPS.Length;

                System.Array.Copy(AccumulatedFPS, SortedAccumulatedFPS, AccumulatedFPS.Length);
                // The comparer truncates the difference to int, so samples less than 1 fps apart
                // count as equal.
                System.Array.Sort(SortedAccumulatedFPS, (float a, float b) => { return (int)(a - b); });

                // The middle element, index 7 of 15, is the median, which damps single spikes.
                mFrameRate = SortedAccumulatedFPS[SortedAccumulatedFPS.Length/2];
            }

            // This countdown uses scaled Time.deltaTime, unlike the frame sampling, and it runs
            // only while AutoUpdate is on and _CanChangeQuality allows it.
            if (mQualityConfig.AutoUpdate && _CanChangeQuality)
            {
                mUpgradeTime -= Time.deltaTime;
                if (mUpgradeTime <= 0)
                {
                    mUpgradeTime = mQualityConfig.DegradeTime;
                    SetQualityByFPS();
                    // Feeds the applied level into the setter. If it dropped, AutoUpdate turns off
                    // and no further automatic change happens until a state change re-enables it.
                    pCurrentQualityType = (QualityType)QualitySettings.GetQualityLevel();
                }
            }
        }
    }
}
