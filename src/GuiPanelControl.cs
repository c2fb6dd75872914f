/*
 * Empty MonoBehaviour with no members; GuiPanel requires it alongside itself.
 */
using UnityEngine;


public class GuiPanelControl : MonoBehaviour {

}
