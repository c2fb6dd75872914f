using UnityEngine;
using SelneRa;


public class BillboardConfig : ScriptableObject
{
    /// <summary>
    /// Set the textures whose set will be cycled.
    /// </summary>
    public Texture2D[] textures;

    public bool oneAdAtATime = false;

    public Texture2D RandomTexture
    {
        get
        {
            // Random.Range with int arguments excludes the upper bound, so the index stays within
            // the array. An empty array throws.
            return textures[UnityEngine.Random.Range(0, textures.Length)];
        }             
    }
}
