/*
 * Keeps an ordered, serializable list of shader property entries. Callers fill it with
 * AddShadeProperty and then read entries back by index through the count, name and type getters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ZoneShaderUtil {

    [SerializeField]
    public List<ZoneShaderProperty> ShaderProperties;

    // Use this for initialization
    public ZoneShaderUtil()
    {
        ShaderProperties = new List<ZoneShaderProperty>();
    }


    public void AddShadeProperty(ZoneShaderProperty NewProperty)
    {
        ShaderProperties.Add(NewProperty);
    }


    /// <summary>
    /// PropertyID must lie between 0 and GetPropertyCount() minus 1, or the list indexer throws.
    /// </summary>
    public string GetPropertyName(int PropertyID)
    {
        return ShaderProperties[PropertyID].ProperName;
    }

    public string GetPropertyType(int PropertyID)
    {
        return ShaderProperties[PropertyID].PropertyType;
    }


    public int GetPropertyCount()
    {
        return ShaderProperties.Count;
    }

}
