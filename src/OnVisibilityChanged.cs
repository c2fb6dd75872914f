/// <summary>
/// Raised by CGUIVisibilityNotify when its widget turns visible or hidden.
/// </summary>
public delegate void OnVisibilityChanged(UIWidget widget, bool isVisible);
