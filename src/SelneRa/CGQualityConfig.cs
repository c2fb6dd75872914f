/*
 * XML-bound data classes for quality selection. The root holds per-device or per-memory quality
 * configs, minimum-FPS thresholds mapped to Unity quality level names, and tuning values for
 * automatic switching. Field initialisers supply the values when elements are absent.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

namespace SelneRa
{
    [System.Serializable]
    [XmlRoot(ElementName = "QualityConfigs", Namespace = "")]
    public class CGQualityConfigs
    {
        [XmlElement(ElementName = "QualityConfig")]
        public QualityConfig[] QualityConfigs;

        [XmlElement(ElementName = "GraphicsQualitySetting")]
        public GraphicsQualitySetting[] GraphicsQualitySettings;

        public bool AutoUpdate = true;
        public float MaximumFrameRate = 40;
        public float MinimumFrameRate = 15;
        /// <summary>
        /// QualityManager waits UpgradeTime seconds before its first FPS-based check and
        /// DegradeTime seconds between later ones.
        /// </summary>
        public float DegradeTime = 10f;
        public float UpgradeTime = 10f;
        /// <summary>
        /// Counted in frames, not seconds: this is the number of frames in each frame-rate sample.
        /// </summary>
        public int UpdateInterval = 5;
    }

    [System.Serializable]
    [XmlRoot(ElementName="QualityConfig", Namespace="")]
    public class QualityConfig
    {
        [XmlElement(ElementName="ApplyExpensiveChanges")]
        public bool ApplyExpensiveChanges;

        [XmlArray(ElementName="DeviceModel")]
        public string[] DeviceModel;

        [XmlElement(ElementName="MinSystemMemory")]
        public int MinSystemMemory = 768;

        [XmlElement(ElementName="Tag")]
        public string Tag = "Mid";

        [XmlElement(ElementName="QualitySetting")]
        public string QualitySetting = "Fastest";
    }

    [System.Serializable]
    [XmlRoot(ElementName="GraphicsQualitySetting", Namespace="")]
    public class GraphicsQualitySetting 
    {
        [XmlElement(ElementName="MinFPS")]
        public int MinFPS = 30;

        [XmlElement(ElementName="QualitySetting")]
        public string QualitySetting = "Fastest";
    }
}
