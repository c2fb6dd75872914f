/*
 * Looks up blob shadows by name without regard to case, using parallel arrays where names[i]
 * belongs to shadows[i].
 */
using UnityEngine;


public class BlobShadowCollection : MonoBehaviour
{
    public string[] names;
    public BlobShadow[] shadows;
    
    public bool ContainsName(string givenName)
    {
        for(int i = 0; i < names.Length; i++)
        {
            if(names[i].ToLower() == givenName.ToLower())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first match in array order, or null when no name matches.
    /// </summary>
    public BlobShadow GetShadow(string givenName)
    {
        for(int i = 0; i < names.Length; i++)
        {
            if(names[i].ToLower() == givenName.ToLower())
            {
                return shadows[i];
            }
        }

        return null;
    }
}
