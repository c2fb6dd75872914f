/// <summary>
/// Gesture shapes a GesturePanel can be told to serve. A member's name is the name of the
/// GestureManager child spline it shows; no pattern is named in code yet, and a value with no name
/// lets the panel pick a spline at random.
/// </summary>
public enum GesturePattern
{
}
