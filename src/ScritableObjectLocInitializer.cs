/*
 * Empty MonoBehaviour; it declares no fields or methods of its own.
 */
using Dalvaren.Loc;
using UnityEngine;

public class ScritableObjectLocInitializer : MonoBehaviour {

}
