/*
 * Placeholder carrier lookup: both static getters always return an empty string.
 */
using UnityEngine;

public class CarrierInfo
{
	public CarrierInfo()
	{

	}

	public static string GetCarrierName()
	{
		return string.Empty;
	}

	public static string GetIsoCountryCode()
	{
		return string.Empty;
	}

}
