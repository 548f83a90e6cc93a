/*
 * Stores one editable property of a component on a GameObject in a form Unity can serialize. Along
 * with the name, type and owning component, it has a separate typed field for each supported value
 * kind, so the value sits in whichever field matches Property_Type. It also carries a range in
 * Min_Value and Max_Value and a curve. Instances sort by a key built from the owner name,
 * component and property name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// ZoneProperty.
/// Changed to assist object serialization and portability for zones.
/// Status - Compatible with old zone structure for portability.
/// </summary>
[Serializable]
public class ZoneProperty : IComparable<ZoneProperty>
{

    [SerializeField]
    public bool NeedsDelete;

    [SerializeField]
    public bool IsStatic;

    [SerializeField]
    public bool ReachedValue;

    [SerializeField]
    public string Property_Description;

    [SerializeField]
    public AnimationCurve ItemCurve;

    [SerializeField]
    public string Parent_Component;

    [SerializeField]
    public string Property_Name;

    [SerializeField]
    public string Property_Type;

    [SerializeField]
    public System.Object Property_Value;

    //Additions to format

    [SerializeField]
    public int Property_Value_Int;

    [SerializeField]
    public float Property_Value_Float;

    [SerializeField]
    public bool Property_Value_Bool;

    [SerializeField]
    public Color Property_Value_Color;

    [SerializeField]
    public int Property_Value_Enum;

    [SerializeField]
    public Texture Property_Value_Texture;

    [SerializeField]
    public Texture2D Property_Value_Texture2D;

    [SerializeField]
    public AudioClip Property_Value_AudioClip;

    [SerializeField]
    public Material Property_Value_Material;

    [SerializeField]
    public ZoneShaderUtil Property_Value_Material_Shader_Util;

    [SerializeField]
    public List<Material> Property_Value_Materials;

    [SerializeField]
    public Vector2 Property_Vector_2;

    [SerializeField]
    public Vector3 Property_Vector_3;

    [SerializeField]
    public Vector4 Property_Vector_4;

    [SerializeField]
    public string Property_Value_String;
    [SerializeField]
    public float Min_Value;

    [SerializeField]
    public float Max_Value;

    [SerializeField]
    public bool Is_Enabled;

    [SerializeField]
    public bool Is_Selected;

    [SerializeField]
    public int Protection_Level;

    [SerializeField]
    public UnityEngine.GameObject OwnerGameObject;

    [SerializeField]
    public string OwnerComponent;

    //methods
    public int CompareTo(ZoneProperty other)
    {
        // Builds a key of the form object name, "::", Parent_Component, "|", Property_Name, and
        // compares the two keys with the culture-sensitive string.CompareTo. For example,
        // "Lamp::Light|color" sorts before "Lamp::Light|range". OwnerGameObject must be assigned
        // on both sides, because .name is read from each.
        String selectedGO = OwnerGameObject.name.ToString() + "::" + Parent_Component + "|" + Property_Name;
        String otherGO = other.OwnerGameObject.name.ToString() + "::" + other.Parent_Component + "|" + other.Property_Name;
        return selectedGO.CompareTo(otherGO);
    }

}
