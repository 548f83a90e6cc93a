/*
 * Holds serializable descriptions of a method and its parameters so Unity can store them with a
 * scene or asset. ZoneMethod keeps the target object, component name, method name and a
 * MethodSignature list. Each ZoneMethodParamater has one typed slot per supported value kind, and
 * its Position fixes its place in the call. Parameters sort by Position and methods by MethodName.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


[Serializable]
public class ZoneMethodParamater : IComparable<ZoneMethodParamater>
{

    [SerializeField]
    public string ParamType;

    [SerializeField]
    public string ParamName;

    [SerializeField]
    public int Position;

    [SerializeField]
    public string RuntimeValueString;

    [SerializeField]
    public int RuntumeValiuInt;

    [SerializeField]
    public float RuntumeValiuFloat;

    [SerializeField]
    public Color RuntumeValueColor;

    [SerializeField]
    public Texture RuntumeValueTexture;

    [SerializeField]
    public Texture2D RuntumeValueTexture2D;

    [SerializeField]
    public AudioClip RuntumeValueAudioClip;

    [SerializeField]
    public Vector2 RuntumeValueVector2;

    [SerializeField]
    public Vector3 RuntumeValueVector3;

    [SerializeField]
    public Vector4 RuntumeValueVector4;




    /// <summary>
    /// Orders parameters by ascending Position, so sorting MethodSignature restores call order. For
    /// example, Positions 2, 0 and 1 come out as 0, 1 and 2. other must not be null.
    /// </summary>
    public int CompareTo(ZoneMethodParamater other)
    {
        int compare = Position;
        int otherCompare = other.Position;
        return compare.CompareTo(otherCompare);
    }
}



[Serializable]
public class ZoneMethod : IComparable<ZoneMethod>
{

    [SerializeField]
    public UnityEngine.GameObject ParentGameObject;

    [SerializeField]
    public string ParentComponent;

    [SerializeField]
    public bool IsExpanded;

	[SerializeField]
	public string MethodName;

    [SerializeField]
    public int Protection;

    [SerializeField]
    public List<ZoneMethodParamater> MethodSignature;

    [SerializeField]
    public bool Is_Selected;

    [SerializeField]
    public bool OnEnter; 
    [SerializeField]
    public bool OnExit;

    public int CompareTo(ZoneMethod other)
    {
        string compare = MethodName;
        string otherCompare = other.MethodName;
        return compare.CompareTo(otherCompare);
    }


}
