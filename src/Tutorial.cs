using UnityEngine;
/******************************************************
 * This script houses all the data for a single tutorial, defining all settings and behaviors to be exhibited
 * 
 * don't have to have a mask type, but doesn't hurt
 */
public class Tutorial : MonoBehaviour
{
	/// <summary>
	/// Shape of the highlight mask drawn around the target.
	/// </summary>
	public enum MaskType
	{
		Circle,
		Square,
	}
	
	/*************************
	 * 
	 * SCREEN POSITION
	 * 
	 *************************/
	public enum ScreenPos
	{
		/// <summary>
		/// The enum values are vertical offsets for the instruction window, so LOW sits 245 units
		/// below centre and HIGH 354 above.
		/// </summary>
		LOW		= -245,
		MIDDLE	= 0,
		HIGH 	= 354,
	}
	
	/*************************
		
		 DO NOT SET, IT'S BEING SET BY THE INSPECTOR,
		 if you make public things that are supposed to be private
		 they will always be overridden by the default values that
		 are set in the inspector.
		 
	 *************************/
	public BoxCollider target;
	/// <summary>
	/// Serialized so the inspector can author the text; use Instructions or SetTutorialText to
	/// change it at run time.
	/// </summary>
	[SerializeField] private string instructions;
	/// <summary>
	/// When set, finishing this tutorial starts the next one straight away and keeps the manager's
	/// active slot filled.
	/// </summary>
	public Tutorial nextTutorial;
	public float time;
	public GameObject overlay;
	public GameObject overlay2;
	
	public ScreenPos screenPos;
	
	public MaskType _MaskType;
	
	public bool _ShowArrow = true;
	public bool _ShowMasking = true;
	public bool isRepeatable;
	public bool blocksInput;
	public bool _UseBiggerWindow;
	/// <summary>
	/// Serialized inspector values overwrite field initializers, so change defaults in the scene
	/// rather than here.
	/// </summary>
	public bool _ShowMiniWindow;
	
	public bool _Skippable;
	
	[Space]
	public Vector3 _ArrowPos = Vector3.zero;
	public Vector3 _ArrowRotation = Vector3.zero;
	
	[Space]
	public Vector3 _MaskPos = Vector3.zero;
	public Vector3 _MaskScale = Vector3.one;
	
	[Space]
	public Vector3 _MiniWindowPosition = Vector3.zero;
	public Vector3 _MiniWindowRotation = Vector3.zero;
	public Vector3 _MiniWindowScale = Vector3.one;
	
	// Private variables
	private bool mPlayed;
	
	//--------------------- FUNCTIONS ------------------\\
	
	//################ GETTERS/SETTERS ##################\\
	public bool pPlayed { 
		get{ return mPlayed;}
		set{mPlayed = value;}	
	}
	
	/// <summary>
	/// No arrow is shown without a target, whatever _ShowArrow says.
	/// </summary>
	public bool pShowArrow
	{
		get {
			return _ShowArrow && target != null;
		}
	}
	
	public string Instructions {
		get {
			return instructions;
		}
		set {
			instructions = value;
		}
	}
	
	public void SetTutorialText(string inText)
	{
		instructions = inText;
	}
}
