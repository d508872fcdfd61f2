/*
 * Inspector attribute that records an enum's value names when constructed, so that list elements
 * can be labeled by their index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnumListAttribute : PropertyAttribute
{
    private Type enumType;
    private List<string> valueNames = new List<string>();

    public EnumListAttribute( Type enumType )
    {
        this.enumType = enumType;
        valueNames = new List<string>();
        // Names follow the order Enum.GetValues returns, so index 0 is the first value in that
        // order and not necessarily the value equal to 0.
        var values = Enum.GetValues(enumType);
        for( int i = 0; i < values.Length; i++ )
        {
            valueNames.Add(values.GetValue(i).ToString());
        }
    }
    public string GetName( int index )
    {
        if(index >= 0 && index < valueNames.Count)
        {
            return valueNames[index];
        }
        // An index outside the name list gets a padded number instead; for example, index 7 with
        // five names gives "    7".
        return "    " + index;
    }
}
