/*
 * Assigns a new value to a field and returns true only when it differs from the old one.
 */
using UnityEngine.UI;
using System;

namespace UnityEngine.UI
{
	/// <summary>
	/// Utilities for setting property values, such as enum, bool and float properties.
	/// </summary>
	internal class SetPropertyUtility
	{
		/// <summary>
		/// Compares each channel exactly, with no tolerance.
		/// </summary>
		public static bool SetColor(ref Color currentValue, Color newValue)
		{
			if (currentValue.r == newValue.r && currentValue.g == newValue.g && currentValue.b == newValue.b && currentValue.a == newValue.a)
				return false;
			currentValue = newValue;
			return true;
		}
		
		public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
		{
			if (currentValue.Equals(newValue))
				return false;
			currentValue = newValue;
			return true;
		}
		
		public static bool SetClass<T>(ref T currentValue, T newValue) where T : class
		{
			// In this generic method == is reference equality, so a distinct but equal object
			// counts as a change.
			if ((currentValue == null && newValue == null) || (currentValue != null && currentValue == newValue))
				return false;
			currentValue = newValue;
			return true;
		}
	}
}
