/*
 * Serializable pair of a shader property's name and its type string.
 */
using UnityEngine;
using System;

[Serializable]
public class ZoneShaderProperty
{
    [SerializeField]
    public string ProperName;
    [SerializeField]
    public string PropertyType;
}
