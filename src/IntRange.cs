using System;
using System.Xml.Serialization;

/// <summary>
/// An inclusive range of whole numbers read from the data files as Min/Max elements.
/// </summary>
[Serializable]
public class IntRange
{
	[XmlElement("Min")]
	public int _Min;

	[XmlElement("Max")]
	public int _Max;

	public IntRange()
	{
	}

	public IntRange(int inMin, int inMax)
	{
		_Min = inMin;
		_Max = inMax;
	}
}
