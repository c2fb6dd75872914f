/// <summary>
/// The swipe recognizer of the field camera, wired to FieldCameraController in the scene. A swipe
/// is sent as the OnSwipe message to its own object.
/// </summary>
public class FieldCamSwipeRecognizer : SwipeRecognizer
{
}
