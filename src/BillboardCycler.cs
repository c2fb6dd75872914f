using System;
using UnityEngine;
using System.Collections.Generic;

using SelneRa;
using Object = UnityEngine.Object;


//=====================================================================#
public class BillboardCycler : MonoBehaviour 
{
    //=========================================================================#
    #region Events
    public static event Action<BillboardCycler> OnStart;
    public static event Action<BillboardCycler> OnDestroyed;
    #endregion Events

    //=========================================================================#
    #region Serializables

    /// <summary>
    /// Set the name of the shader's texture to alter.
    /// </summary>
    public string shaderTexName = "_MainTex";

    /// <summary>
    /// Stores the gameobjects that will have their textures switched out.
    /// </summary>
    [Serializable]
    public class BillboardAdGroup
    {
        public Renderer[] billboards;
    }
    public BillboardAdGroup[] billboardGroups;

    /// <summary>
    /// Set the index at which the shader texture will be cycled.
    /// </summary>
    public int materialIndex;

    /// <summary>
    /// Determines in what order the ads will cycle.
    /// </summary>
    public enum Mode 
    {
        RandomEverytime,
        RandomRepeatingPattern,
        PreconfigPattern
    }

    public Mode mode = Mode.RandomRepeatingPattern;
    #endregion Serializables

    //=========================================================================#

    #region Private variables
    static int lastIndex = 0;
    /// <summary>
    /// Static fields, so every cycler shares one texture list and one position in the cycle.
    /// </summary>
    static List<Texture2D> pattern = null;
    #endregion Private variables


    #region MonoBehaviours
    void Start()
    {
    }

    void FinishStarting()
    {
        // we need to duplicate the materials so the static ones aren't memory leaked
        foreach (var adGroup in billboardGroups)
        {
            foreach (Renderer rend in adGroup.billboards)
            {
                // Each renderer gets its own copy of the material, so the texture swaps below do
                // not change the shared asset.
                rend.materials[materialIndex] = new Material(rend.materials[materialIndex]);
            }
        }


        // The order is shuffled before the first cycle, so the first textures shown already follow
        // the new order.
        GeneratePattern();
        CycleBillboards();


        if (OnStart != null)
            OnStart(this);
    }

    void OnDestroy()
    {
        if (OnDestroyed != null)
            OnDestroyed(this);
    }
    #endregion MonoBehaviours


    //=========================================================================#
    #region Billboard Getters and Setters

    void GeneratePattern()
    {
        // Random mode picks a new index on every call, so a stored order is not needed.
        if (mode == Mode.RandomEverytime)
            return;

        if (mode == Mode.RandomRepeatingPattern)
        {
            // With zero or one texture, shuffling would change nothing.
            if (pattern.Count > 1)
            {
                List<Texture2D> copy = new List<Texture2D>();
                // This is a Fisher–Yates style draw. For example, from [A,B,C] it picks one at
                // random, removes it, and repeats, giving an order such as [C,A,B].
                while (pattern.Count > 0)
                {
                    int index = UnityEngine.Random.Range(0, pattern.Count);
                    copy.Add(pattern[index]);
                    pattern.RemoveAt(index);
                }
                pattern = copy;
            }
         }
    }
    #endregion Billboard Getters and Setters

    //=========================================================================#

    /// <summary>
    /// This function gets and sets the next texture to have the shader's texture
    /// </summary>
    public void CycleBillboards()
    {
        // Each group gets the next texture in turn. For example, with 3 groups and a pattern of 2,
        // the groups show pattern[1], pattern[0], pattern[1].
        for (int i = 0; i < billboardGroups.Length; i++)
        {
            // this is set once per group because all billboards in a group are identical
            Texture2D nextTexture = GetNextTexture();
            for (int j = 0; j < billboardGroups[i].billboards.Length; j++)
            {            
                billboardGroups[i].billboards[j].materials[materialIndex].SetTexture(shaderTexName, nextTexture);
            }
        }  
    }
    
    Texture2D GetNextTexture()
    {
        int index = GenerateNextIndex();

        return pattern[index];
    }

    int GenerateNextIndex()
    {
        if (mode == Mode.RandomEverytime)
        {
            return UnityEngine.Random.Range(0, pattern.Count);
        }

        // The index moves forward before it is read. Starting from 0, the first texture returned
        // is pattern[1], or pattern[0] when the pattern holds a single texture.
        lastIndex++;

        if (lastIndex >= pattern.Count)
        {
            lastIndex = 0;
        }

        return lastIndex;
    }
}
