/*
 * Carries an ID name and type for a property drawer to read when it shows the field.
 */
using System;
using UnityEngine;
using DebugLogLevel = AssetsCore.DebugLogLevel;

public class IdPopupAttribute : PropertyAttribute
{
	public Type IdType;
	public string IdName;

	public IdPopupAttribute(string idName, Type idType)
	{
		IdType = idType;
		IdName = idName;
	}
}
