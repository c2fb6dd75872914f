using System;
using System.Xml.Serialization;

/// <summary>
/// A range of numbers read from the data files as Min/Max elements.
/// </summary>
[Serializable]
public class FloatRange
{
	[XmlElement("Min")]
	public float _Min;

	[XmlElement("Max")]
	public float _Max;

	public float GetRandomValue()
	{
		return UnityEngine.Random.Range(_Min, _Max);
	}

	public FloatRange()
	{
	}
}
