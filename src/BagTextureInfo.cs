/*
 * Holds a serializable asset list that pairs each bag ID string with a texture and two materials,
 * one standard and one saga.
 */
using UnityEngine;
using SelneRa;
using System.Collections.Generic;


public class BagTextureInfo : ScriptableObject
{
    [System.Serializable]
    public class TextureInfo
    {
        public string ID;
        public Texture _BagTexture;
        public Material _BagMaterial;
        public Material _SagaBagMaterial;
    }

    public List<TextureInfo> _BagTextureInfo;
}
