using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Method)] // This prevents the attribute from being applied to any type other than a method
public class InspectorButtonAttribute : PropertyAttribute
{
    /// <summary>
    /// Static, so a change affects only attributes constructed after it.
    /// </summary>
    public static float kDefaultButtonWidth = 80;

    public readonly string MethodName; // This stores the name of the method specified when the attribute was applied.

    private float _buttonWidth = kDefaultButtonWidth;

    // Constructor
    public InspectorButtonAttribute(string MethodName)
    {
        this.MethodName = MethodName;
    }

    /// <summary>
    /// Starts at whatever kDefaultButtonWidth held when this attribute was constructed.
    /// </summary>
    public float ButtonWidth
    {
        get { return _buttonWidth; }
        set { _buttonWidth = value; }
    }
}
