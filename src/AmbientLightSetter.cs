/*
 * On Start, replaces the scene's ambient light colour with its own and keeps the earlier colour,
 * so OnDestroy can restore it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AmbientLightSetter : MonoBehaviour 
{
	public bool changeOnStart 	   = true;
    public bool changeBackOnDestroy = true;

    public Color ambientLight = Color.gray; 
    private Color originalLight;
    

    public Color OriginalLight
    {
        get { return originalLight; }
    }

	void Start() 
	{
		// This is read before any change, so OriginalLight holds the scene's previous colour.
		originalLight = RenderSettings.ambientLight;

		if(changeOnStart)
		{
			RenderSettings.ambientLight = ambientLight;	
		}
	}
	
	void OnDestroy()
	{
		if(changeBackOnDestroy)
		{
			RenderSettings.ambientLight = originalLight;
		}
	}
}
