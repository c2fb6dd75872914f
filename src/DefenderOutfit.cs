/*
 * Material arrays and a gender tag that Defender.Initialize applies to a defender's clothing
 * renderers.
 */
using UnityEngine;

public class DefenderOutfit : MonoBehaviour {

	public string _Gender;
	public Material[] shirt = new Material[1];
	public Material[] shorts = new Material[1];
	public Material[] socks = new Material[1];
	public Material[] shoes = new Material[1];

}
