/*
 * A string-keyed dictionary of arbitrary objects, marked for Unity and FullSerializer
 * serialization.
 */
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

[System.Serializable]
[fsObject]
public class ComponentDictionary : Dictionary<string, object> {}
