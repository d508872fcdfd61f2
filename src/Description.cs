/*
 * Holds an object's display names and description text; each property rebuilds its string on every
 * read, with no caching.
 */
using System;
using UnityEngine;

public class Description : MonoBehaviour
{
    public string fullName = string.Empty;
    public string shortName = "MiG-92";
    [TextArea]
    public string description = string.Empty;

    public string combinedName
    {
        get
        {
            // The placeholders are in swapped order, so the short name comes first: shortName
            // "MiG-92" with a localized full name "Falcon" gives "'MiG-92' Falcon".
            return string.Format("'{1}' {0}", this.localizedFullName, this.shortName );
        }
    }

    public string localizedFullName
    {
        get
        {
            return Localization.Get(this.fullName);
        }
    }
    public string shortDescription
    {
        get
        {
            // Returns only the text before the first newline; Split always returns at least one
            // element, so an empty description yields an empty string.
            return this.description.Split('\n')[0];
        }
    }
}
