/*
 * Serializable settings for one sound entry; the constructor sets Probability to 100 and Volume
 * and Pitch to 1.
 */
using UnityEngine;

namespace SelneRa
{
    [System.Serializable]
    public class AudioItem
    {
        public string Name;
        public float Delay;
        public bool Loop;
        public int Probability;
        public float Volume;
        public float Pitch;

        public AudioItem()
        {
            Probability = 100;
            Volume = 1f;
            Pitch = 1f;
        }
    }
}
