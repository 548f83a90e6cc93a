/*
 * Applies zone-based property overrides to components through reflection, and keeps the values
 * that were there before so they can be put back. EnterZone first writes the remembered values in
 * WorldSpaceZone back onto the live components. It then replaces WorldSpaceZone with a new
 * ZoneConfig component that holds a snapshot of the current live value of every property the new
 * zone lists, makes the new zone the active ZoneConfig and broadcasts an enter message. ExitZone
 * broadcasts an exit message and makes that snapshot the active zone. Update or FixedUpdate,
 * chosen by the active zone's UseFixedTime, then call UpdateAsTime, and OnDisable puts snapshot
 * materials back on mesh renderers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

public partial class ZoneMasterController : MonoBehaviour
{  
    [SerializeField]
    public float RoundingMargin;
    /// <summary>
    /// Start sets this to NoZone, EnterZone sets it to TransitionIn and ExitZone sets it to
    /// TransitionOut.
    /// </summary>
    [SerializeField]
    public ZoneTransitionMode TransitionMode;
    /// <summary>
    /// EnterZone raises this by one and ExitZone lowers it by one, with no bound either way.
    /// Starting at 0, two entries and one exit leave 1, and an exit with no entry gives -1.
    /// </summary>
    [SerializeField]
    public int ZoneDepthCount;
    [SerializeField]
    public float CrossZoneDelay;
    /// <summary>
    /// Zones added through RegisterZone. Start and RegisterZone create the list when it is null,
    /// and the same zone may appear more than once.
    /// </summary>
    [SerializeField]
    public List<ZoneConfig> ControlledZones;
    /// <summary>
    /// Reloaded from CrossZoneDelay on every EnterZone and every ExitZone.
    /// </summary>
    public float CrossZoneDelayCounter;
    /// <summary>
    /// Snapshot of the pre-zone values, held as a ZoneConfig component added to this GameObject.
    /// Each EnterZone destroys and re-creates it, and ExitZone makes it the active zone.
    /// </summary>
    ZoneConfig WorldSpaceZone;
    /// <summary>
    /// The zone that currently drives UpdateAsTime. It is null until the first EnterZone, and both
    /// Update and FixedUpdate check it for null before each tick.
    /// </summary>
    ZoneConfig ZoneConfig;

    //NEW ZONE!
    public void EnterZone(ref ZoneConfig NewZoneData)
    {
        // The incoming zone's timers are cleared first, so its transition starts from zero once it
        // becomes the active ZoneConfig further down.
        NewZoneData.TimerIn = 0;
        NewZoneData.TimerOut = 0;


        //if existing zone deformation - reset to nutral state

        if (WorldSpaceZone != null)
        {

			// Restore step: each stored snapshot entry is written back onto its component, fields
			// first and then properties, matched by name with case ignored. This undoes the
			// previous zone's changes before the new live values are captured below.
			foreach (ZoneProperty ZC in WorldSpaceZone.Selected)
			{
                // TT is the runtime type of the target component. The five built-in types are
                // fetched with the generic GetComponent, and any other name goes through the
                // string overload.
                Type TT;
                //Fix Exceptions
                switch (ZC.Parent_Component)
                {
                  
                    case "UnityEngine.Light":
                        TT = ZC.OwnerGameObject.GetComponent<UnityEngine.Light>().GetType();
                        break;
                 

                    case "UnityEngine.AudioSource":
                        TT = ZC.OwnerGameObject.GetComponent<UnityEngine.AudioSource>().GetType();
                        break;


                    case "UnityEngine.Camera":
                        TT = ZC.OwnerGameObject.GetComponent<UnityEngine.Camera>().GetType();
                        break;


                    case "UnityEngine.MeshRenderer":
                        TT = ZC.OwnerGameObject.GetComponent<UnityEngine.MeshRenderer>().GetType();
                        break;


                    case "UnityEngine.ParticleSystem":
                        TT = ZC.OwnerGameObject.GetComponent<UnityEngine.ParticleSystem>().GetType();
                        break;

                    default:
                        TT = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component).GetType();
                        break;
                }
               
                // Every field is checked: public or not, instance or static. A stored name such as
                // "Intensity" matches a field "intensity". The stored value to write is picked by
                // Property_Type, so an entry whose type string matches none of the cases writes
                // nothing.
                foreach (FieldInfo FI in TT.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {
                    if (ZC.Property_Name.ToLower() == FI.Name.ToLower())
                    {
                        switch (ZC.Property_Type)
                        {
                            case "System.Int32":
                                FI.SetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component), ZC.Property_Value_Int);
                                break;
                            case "System.Single":
                                FI.SetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component), ZC.Property_Value_Float);
                                break;
                            case "System.Boolean":
                                FI.SetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component), ZC.Property_Value_Bool);
                                break;
                            case "UnityEngine.Color":
                                FI.SetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component), ZC.Property_Value_Color);
                                break;
                            case "UnityEngine.Texture":
                                FI.SetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component), ZC.Property_Value_Texture);
                                break;
                            case "UnityEngine.Texture2D":
                                FI.SetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component), ZC.Property_Value_Texture2D);
                                break;
                            case "UnityEngine.AudioClip":
                                FI.SetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component), ZC.Property_Value_AudioClip);
                                break;
                            case "System.String":
                            case "string":
                                FI.SetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component), ZC.Property_Value_String);
                                break;
                            case "UnityEngine.Material":
                                FI.SetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component), ZC.Property_Value_Material);
                                break;
                            case "UnityEngine.Vector2":
                                FI.SetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component), ZC.Property_Vector_2);
                                break;
                            case "UnityEngine.Vector3":
                                FI.SetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component), ZC.Property_Vector_3);
                                break;
                            case "UnityEngine.Vector4":
                                FI.SetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component), ZC.Property_Vector_4);
                                break;
                            default:

                                // Any type name starting with "Enum" writes the stored
                                // Property_Value_Enum. Other unmatched types are left as they are.
                                if (ZC.Property_Type.StartsWith("Enum"))
                                {
                                    FI.SetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component), ZC.Property_Value_Enum);
                                }

                                break;
                           
                        }

                    }

                }


                //Now just properties
                foreach (PropertyInfo PI in TT.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    //Replace if droppable
                    if (ZC.Property_Name.ToLower() == PI.Name.ToLower())
                    {
                      
                        // Property writes look the component up by its short type name, so
                        // "UnityEngine.Light" becomes "Light". They pass noVals because these
                        // properties take no index. This switch has no Material or enum case,
                        // unlike the field path.
                        switch (ZC.Property_Type)
                        {
                            case "UnityEngine.Vector2":
                                object AS1 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                          
                                    PI.SetValue(AS1, ZC.Property_Vector_2, noVals);
                                AS1 = null;
                                break;
                            case "UnityEngine.Vector3":
                                object AS2 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                           
                                    PI.SetValue(AS2, ZC.Property_Vector_3, noVals);

                                AS2 = null;
                                break;
                            case "UnityEngine.Vector4":
                                object AS3 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                          
                                    PI.SetValue(AS3, ZC.Property_Vector_4, noVals);
                                AS3 = null;
                                break;
                            case "System.Int32":
                                object AS4 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));

                                
                                    PI.SetValue(AS4, ZC.Property_Value_Int, noVals);

                                AS4 = null;
                                break;
                            case "System.Single":
                                object AS5 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));

                              
                                    PI.SetValue(AS5, ZC.Property_Value_Float, noVals);
                                AS5 = null;
                                break;
                            case "System.Boolean":

                                object AS60 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                              
                                    PI.SetValue(AS60, ZC.Property_Value_Bool, noVals);
                                AS60 = null;

                                break;
                            case "UnityEngine.Color":
                                object AS6 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                           
                                    PI.SetValue(AS6, ZC.Property_Value_Color, noVals);

                                AS6 = null;
                                break;
                            case "UnityEngine.Texture":
                                object AS7 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                             
                                    PI.SetValue(AS7, ZC.Property_Value_Texture, noVals);

                                AS7 = null;
                                break;
                            case "UnityEngine.Texture2D":
                                object AS8 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));

                              
                                    PI.SetValue(AS8, ZC.Property_Value_Texture2D, noVals);

                                AS8 = null;
                                break;


                            case "UnityEngine.AudioClip":
                                object AS9 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));

                             
                                    PI.SetValue(AS9, ZC.Property_Value_AudioClip, noVals);

                                AS9 = null;
                                break;

                            case "System.String":
                            case "string":
                                object AS10 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                            
                                    PI.SetValue(AS10, ZC.Property_Value_String, noVals);

                                AS10 = null;
                                break;


                            default:
                                //possiably Materials special or shader type.
                                //outside scope of single properties for now.
                                break;
                        }
                    }

                }


             }

        }



        //delete old data
        Destroy(WorldSpaceZone);

        //Create new data
        WorldSpaceZone = gameObject.AddComponent<ZoneConfig>();
        // The old snapshot component was destroyed just above (Unity defers Destroy to the end of
        // the frame) and a new one added. Only the transition time, the fixed-time flag and the
        // in-curve are carried over from the new zone.
        WorldSpaceZone.TransitionTime = NewZoneData.TransitionTime;
        WorldSpaceZone.UseFixedTime = NewZoneData.UseFixedTime;
      
        WorldSpaceZone.TransitionCurveIn = NewZoneData.TransitionCurveIn;
        // Selected is filled with fresh ZoneProperty copies, never the new zone's own entries, so
        // the live reads below leave NewZoneData's values untouched.
        WorldSpaceZone.Selected = new List<ZoneProperty>();
        foreach (ZoneProperty ZC in NewZoneData.Selected)
        {

            var CCC = new ZoneProperty();

       
            // Entries named " Active", with a leading space, stand for a component's enabled
            // switch. The snapshot stores the Behaviour's current enabled flag instead of the
            // zone's bool, and no reflection lookup follows. When the component is not found, the
            // flag is left unset.
            if (ZC.Property_Name == " Active")
            {

                UnityEngine.Behaviour Comp = (Behaviour)ZC.OwnerGameObject.GetComponent(ZC.Parent_Component);
                if (Comp != null)
                {
                    CCC.Property_Value_Bool = Comp.enabled;
                }

					CCC.Is_Enabled = ZC.Is_Enabled;
					CCC.Is_Selected = ZC.Is_Selected;
					CCC.ItemCurve = ZC.ItemCurve;
					CCC.Max_Value = ZC.Max_Value;
					CCC.Min_Value = ZC.Min_Value;
					CCC.OwnerComponent = ZC.OwnerComponent;
					CCC.OwnerGameObject = ZC.OwnerGameObject;
					CCC.Parent_Component = ZC.Parent_Component;
					CCC.Property_Name = ZC.Property_Name;
					CCC.Property_Type = ZC.Property_Type;
					CCC.Property_Value = ZC.Property_Value;
					
					CCC.Property_Value_Color = ZC.Property_Value_Color;
					CCC.Property_Value_Enum = ZC.Property_Value_Enum;
					CCC.Property_Value_Float = ZC.Property_Value_Float;
					CCC.Property_Value_Int = ZC.Property_Value_Int;
					CCC.Property_Value_Texture = ZC.Property_Value_Texture;
					CCC.Property_Value_Texture2D = ZC.Property_Value_Texture2D;
					CCC.Property_Value_Material = ZC.Property_Value_Material;
					CCC.Property_Value_Material_Shader_Util = ZC.Property_Value_Material_Shader_Util;
					CCC.Protection_Level = ZC.Protection_Level;
                WorldSpaceZone.Selected.Add(CCC);
            }
            else
            {

                // Everything is first copied from the zone entry. Any value that no matching field
                // or property overwrites below therefore keeps the zone's own value in the
                // snapshot.
                CCC.Is_Enabled = ZC.Is_Enabled;
                CCC.Is_Selected = ZC.Is_Selected;
                CCC.ItemCurve = ZC.ItemCurve;
                CCC.Max_Value = ZC.Max_Value;
                CCC.Min_Value = ZC.Min_Value;
                CCC.OwnerComponent = ZC.OwnerComponent;
                CCC.OwnerGameObject = ZC.OwnerGameObject;
                CCC.Parent_Component = ZC.Parent_Component;
                CCC.Property_Name = ZC.Property_Name;
                CCC.Property_Type = ZC.Property_Type;
                CCC.Property_Value = ZC.Property_Value;
                CCC.Property_Value_Bool = ZC.Property_Value_Bool;
                CCC.Property_Value_Color = ZC.Property_Value_Color;
                CCC.Property_Value_Enum = ZC.Property_Value_Enum;
                CCC.Property_Value_Float = ZC.Property_Value_Float;
                CCC.Property_Value_Int = ZC.Property_Value_Int;
                CCC.Property_Value_Texture = ZC.Property_Value_Texture;
                CCC.Property_Value_Texture2D = ZC.Property_Value_Texture2D;
                CCC.Property_Value_Material = ZC.Property_Value_Material;
                CCC.Property_Value_Material_Shader_Util = ZC.Property_Value_Material_Shader_Util;
                CCC.Protection_Level = ZC.Protection_Level;

                // Same component type resolution as in the restore step.
                Type TT;
                //Fix Exceptions
                switch (CCC.Parent_Component)
                {

                    case "UnityEngine.Light":
                        TT = CCC.OwnerGameObject.GetComponent<UnityEngine.Light>().GetType();
                        break;


                    case "UnityEngine.AudioSource":
                        TT = CCC.OwnerGameObject.GetComponent<UnityEngine.AudioSource>().GetType();
                        break;


                    case "UnityEngine.Camera":
                        TT = CCC.OwnerGameObject.GetComponent<UnityEngine.Camera>().GetType();
                        break;


                    case "UnityEngine.MeshRenderer":
                        TT = CCC.OwnerGameObject.GetComponent<UnityEngine.MeshRenderer>().GetType();
                        break;


                    case "UnityEngine.ParticleSystem":
                        TT = CCC.OwnerGameObject.GetComponent<UnityEngine.ParticleSystem>().GetType();
                        break;

                    default:
                        TT = CCC.OwnerGameObject.GetComponent(CCC.Parent_Component).GetType();
                        break;
                }

         

                // Capture step: the current live value of the matching field is read into the
                // snapshot. This mirrors the writes in the restore step, and the next EnterZone
                // replays these values.
                foreach (FieldInfo FI in TT.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {
                    if (CCC.Property_Name.ToLower() == FI.Name.ToLower())
                    {
                        switch (CCC.Property_Type)
                        {
                            case "UnityEngine.Vector2":
                                CCC.Property_Vector_2 = (UnityEngine.Vector2)FI.GetValue(CCC.OwnerGameObject.GetComponent(CCC.Parent_Component));
                                break;
                            case "UnityEngine.Vector3":
                                CCC.Property_Vector_3 = (UnityEngine.Vector3)FI.GetValue(CCC.OwnerGameObject.GetComponent(CCC.Parent_Component));
                                break;
                            case "UnityEngine.Vector4":
                                CCC.Property_Vector_4 = (UnityEngine.Vector4)FI.GetValue(CCC.OwnerGameObject.GetComponent(CCC.Parent_Component));
                                break;
                            case "System.Int32":
                                CCC.Property_Value_Int = (int)FI.GetValue(CCC.OwnerGameObject.GetComponent(CCC.Parent_Component));
                                break;
                            case "System.Single":
                                CCC.Property_Value_Float = (float)FI.GetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component));
                                break;
                            case "System.Boolean":
                                if (ZC.Property_Name != " Active")
                                {
                                    CCC.Property_Value_Bool = (bool)FI.GetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component));
                                }
                                break;
                            case "UnityEngine.Color":
                                CCC.Property_Value_Color = (UnityEngine.Color)FI.GetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component));
                                break;
                            case "UnityEngine.Texture":
                                CCC.Property_Value_Texture = (UnityEngine.Texture)FI.GetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component));
                                break;
                            case "UnityEngine.Texture2D":
                                CCC.Property_Value_Texture2D = (UnityEngine.Texture2D)FI.GetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component));
                                break;


                            case "UnityEngine.AudioClip":
                                CCC.Property_Value_AudioClip = (UnityEngine.AudioClip)FI.GetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component));
                                break;

                            case "System.String":
                            case "string":
                                CCC.Property_Value_String = (string)FI.GetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component));
                                break;
                            default:

                                // Enum-typed entries are read back as int into
                                // Property_Value_Enum.
                                if (ZC.Property_Type.StartsWith("Enum"))
                                {
                                    CCC.Property_Value_Enum = (int)FI.GetValue(ZC.OwnerGameObject.GetComponent(ZC.Parent_Component));
                                }

                                break;

                        }

                    }

                }

                // Properties are matched the same way and read with no index. If both a field and
                // a property match the same name, the property is read last, so its value is the
                // one kept.
                foreach (PropertyInfo PI in TT.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {
                    if (CCC.Property_Name.ToLower() == PI.Name.ToLower())
                    {
                        switch (CCC.Property_Type)
                        {
                            case "UnityEngine.Vector2":
                                object AS1 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                                CCC.Property_Vector_2 = (UnityEngine.Vector2)PI.GetValue(AS1, null);
                                AS1 = null;
                                break;
                            case "UnityEngine.Vector3":
                                object AS2 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                                CCC.Property_Vector_3 = (UnityEngine.Vector3)PI.GetValue(AS2, null);
                                AS2 = null;
                                break;
                            case "UnityEngine.Vector4":
                                object AS3 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                                CCC.Property_Vector_4 = (UnityEngine.Vector4)PI.GetValue(AS3, null);
                                AS3 = null;
                                break;
                            case "System.Int32":
                                object AS4 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                                CCC.Property_Value_Int = (int)PI.GetValue(AS4, null);
                                AS4 = null;
                                break;
                            case "System.Single":
                                object AS5 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                                CCC.Property_Value_Float = (float)PI.GetValue(AS5, null);
                                AS5 = null;
                                break;
                            case "System.Boolean":
                                if (ZC.Property_Name != " Active")
                                {
                                    object AS60 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                                    CCC.Property_Value_Bool = (bool)PI.GetValue(AS60, null);
                                    AS60 = null;
                                }
                                break;
                            case "UnityEngine.Color":
                                object AS6 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                                CCC.Property_Value_Color = (UnityEngine.Color)PI.GetValue(AS6, null);
                                AS6 = null;
                                break;
                            case "UnityEngine.Texture":
                                object AS7 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                                CCC.Property_Value_Texture = (UnityEngine.Texture)PI.GetValue(AS7, null);
                                AS7 = null;
                                break;
                            case "UnityEngine.Texture2D":
                                object AS8 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                                CCC.Property_Value_Texture2D = (UnityEngine.Texture2D)PI.GetValue(AS8, null);
                                AS8 = null;
                                break;


                            case "UnityEngine.AudioClip":
                                object AS9 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                                CCC.Property_Value_AudioClip = (UnityEngine.AudioClip)PI.GetValue(AS9, null);
                                AS9 = null;
                                break;

                            case "System.String":
                            case "string":
                                object AS10 = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component.Replace("UnityEngine.", ""));
                                CCC.Property_Value_String = (string)PI.GetValue(AS10, null);
                                break;

                            default:
                                //possiably Materials special or shader type.
                                //outside scope of single properties for now.
                                break;

                        }

                    }

                    // This check is separate from the name match. When the component type has a
                    // property named materials, the MeshRenderer's materials are scanned with a
                    // 1-based counter. An entry named "Material 2" therefore matches the second
                    // material, at index 1.
                    if (PI.Name.ToLower() == "materials")
                    {
                        //loop to add index keyed to material windows.
                        int OIncrement = 1;
                        foreach (UnityEngine.Material AA in CCC.OwnerGameObject.GetComponent<UnityEngine.MeshRenderer>().materials)
                        {
                            if (CCC.Property_Name.ToLower() == "material " + OIncrement)
                            {
                                // new Material(AA) copies the material, so later edits to the live
                                // one leave the snapshot as captured.
                                CCC.Property_Value_Material = new Material(AA);
                              
                            }
                            OIncrement += 1;
                        }
                    }

                }

                // The finished snapshot entry is added whether or not any field or property
                // matched.
                WorldSpaceZone.Selected.Add(CCC);

            }

        } // end

        // The new zone's own object becomes the active ZoneConfig, so UpdateAsTime starts from the
        // timers cleared at the top of the method.
        ZoneDepthCount += 1;
        //Set
        this.ZoneConfig = NewZoneData;


        //announce enter
        foreach (ZoneProperty ZC in this.ZoneConfig.Selected)
        {

            //call method
            try
            {

                // Enter notice: the component's methods are searched for ZonePluginZoneEnter, and
                // GetMethods without flags lists only public ones, inherited ones included. When
                // the method is found, BroadcastMessage sends it, with Property_Name, to every
                // MonoBehaviour on the owner object and its children. A zone listing several
                // properties of one object therefore sends the message once per entry, and an
                // exception in one entry is swallowed so the loop continues.
                var GCheck = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component);
                Type TE = GCheck.GetType();

                bool EventEnabled = false;

                foreach (MethodInfo CC in TE.GetMethods())
                {
                    if (CC.Name == "ZonePluginZoneEnter")
                    {
                        EventEnabled = true;
                    }
                }

                if (EventEnabled)
                {
                    ZC.OwnerGameObject.BroadcastMessage("ZonePluginZoneEnter", ZC.Property_Name);
                }


            }

            catch
            {
            }





        }


        // The cross-zone delay restarts and the mode switches to TransitionIn only after the
        // snapshot and the notices are done.
        CrossZoneDelayCounter = CrossZoneDelay;
        TransitionMode = ZoneTransitionMode.TransitionIn;


       
    }


    /// <summary>
    /// Works on the state EnterZone left behind: the active zone's entries get exit notices, then
    /// the snapshot becomes the active zone, so Update or FixedUpdate keep calling UpdateAsTime
    /// with it. Called before any EnterZone, it skips the notices but still lowers ZoneDepthCount.
    /// </summary>
    public void ExitZone()
    {
        if (this.ZoneConfig != null)
        {
            foreach (ZoneProperty ZC in this.ZoneConfig.Selected)
            {

              
                try
                {

                    // The exit notice mirrors the enter notice. A public ZonePluginZoneExit on the
                    // component lets the message go out with the entry's name, and failures are
                    // swallowed per entry.
                    var GCheck = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component);
                    Type TE = GCheck.GetType();

                    bool EventEnabled = false;

                    foreach (MethodInfo CC in TE.GetMethods())
                    {
                        if (CC.Name == "ZonePluginZoneExit")
                        {
                            EventEnabled = true;
                        }
                    }

                    if (EventEnabled)
                    {
                        ZC.OwnerGameObject.BroadcastMessage("ZonePluginZoneExit", ZC.Property_Name);
                    }


                }

                catch
                {
                }
            }
        }

        ZoneDepthCount -= 1;
      
      
        CrossZoneDelayCounter = CrossZoneDelay;
        // If WorldSpaceZone is null, ZoneConfig becomes null and the timer write throws, which the
        // catch absorbs. Update and FixedUpdate then stop calling UpdateAsTime, since both check
        // for null.
        try{
        this.ZoneConfig = WorldSpaceZone;
            this.ZoneConfig.TimerIn = 0;
            this.ZoneConfig.TimerOut = 0;
        }
        catch { }
        TransitionMode = ZoneTransitionMode.TransitionOut;
    }



    /// <summary>
    /// Adds the zone to ControlledZones and creates the list on first use. Adding the same zone
    /// again keeps both copies.
    /// </summary>
    public void RegisterZone(ref ZoneConfig NewZone)
    {

        if(this.ControlledZones == null)
        {
            this.ControlledZones = new List<ZoneConfig>();
        }


        this.ControlledZones.Add(NewZone);
    }

	// Use this for initialization
	void Start ()
    {
        // Guards against a null list on a fresh component; a serialized list that already exists
        // is kept as is. The mode starts at NoZone.
        if (this.ControlledZones == null)
        {
            this.ControlledZones = new List<ZoneConfig>();
        }
        TransitionMode = ZoneTransitionMode.NoZone;

    }

    /// <summary>
    /// Empty index argument list handed to PropertyInfo.SetValue for properties that take no index.
    /// </summary>
    private object[] noVals = new object[0];

    void FixedUpdate()
    {
        // FixedUpdate drives the zone only when UseFixedTime is true, and Update only when it is
        // false, so each zone is advanced by exactly one of the two loops.
        if (this.ZoneConfig != null)
        {
            if (this.ZoneConfig.UseFixedTime == true)
            {
                UpdateAsTime();
            }

            
        }
    }

    // Update is called once per frame
    void Update()
    {
		// Per-frame counterpart to FixedUpdate, for zones whose UseFixedTime is false.
		if (this.ZoneConfig != null)
        {
            if (this.ZoneConfig.UseFixedTime == false)
            {
                UpdateAsTime();
            }
        }
    }

    
// Reset edited values to default
private void OnDisable()
    {

        // Puts snapshot materials back on mesh renderers when this component is disabled. The
        // entry's Min_Value, truncated to int, is taken as the material slot, so 1.0 replaces slot
        // 1 and 1.9 also gives slot 1.
        if (WorldSpaceZone != null)
        {
            foreach (ZoneProperty ZC in WorldSpaceZone.Selected)
            {
                //Materials
                if (ZC.Parent_Component == "UnityEngine.MeshRenderer")
                {
                    // Any exception while restoring one entry is swallowed, so the remaining
                    // entries are still processed.
                    try
                    {
                        var Mesh = ZC.OwnerGameObject.GetComponent<MeshRenderer>();
                        for (int i = 0; i < Mesh.materials.Length; i++)
                        {

                            if ((int)ZC.Min_Value == (i))
                            {
                                //apply the original properties back to original material.
                                var Mats = Mesh.materials;
                                // Renderer.materials returns a copy of the array, so the edited
                                // array has to be assigned back for the renderer to use it.
                                Mats[i] = ZC.Property_Value_Material;
                                Mesh.materials = Mats;
                            }
                          
                        }

                    }

                    catch { }
                }
            }
        }
    }
}
