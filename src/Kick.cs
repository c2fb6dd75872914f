/*
 * An empty serializable class that declares no fields or methods.
 */
using UnityEngine;
using System;


[Serializable]
public class Kick
{
}
