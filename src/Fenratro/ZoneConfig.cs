using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ZoneConfig : MonoBehaviour
{
    [SerializeField]
    public List<string> SaveSettings = new List<string>();
    [SerializeField]
    public List<string> SearchSettings = new List<string>();

    [SerializeField]
    public float PercentForNonFloat;

    [SerializeField]
    public bool CollapseGeneralSettings;

    [SerializeField]
    public bool CollapseDropArea;

    [SerializeField]
    public bool CollapseFilters;

    [SerializeField]
    public int Triggers_Allowed;

    public int Triggers_Allowed_Live;

    [SerializeField]
    public float Time_Limit;

    [SerializeField]
    public float Time_Limit_Live;

    [SerializeField]
    public int ZoneStatus;

    [SerializeField]
    public float TimerIn;

    [SerializeField]
    public float TimerOut;

    [SerializeField]
    public float TransitionTime;

    [SerializeField]
    public AnimationCurve TransitionCurveIn;

    [SerializeField]
    public bool UseFixedTime;

    [SerializeField]
    public string GUID_Key;

    [SerializeField]
    private bool IVC04 = true;

    [SerializeField]
    public bool ShowPublicVariables;

    [SerializeField]
    public bool ShowPrivateVariables;

    [SerializeField]
    public bool ShowInstanceVariables;

    [SerializeField]
    public bool ShowStaticVariables;

    /// <summary>
    /// This will store a collection of game objects in this trigger zone for edit referance
    /// </summary>
    [SerializeField]
    public List<GameObject> DropTarget;

    /// <summary>
    /// This is the clone of our gameobject
    /// </summary>
    [SerializeField]
    public List<GameObject> DropTargetClone;

    /// <summary>
    /// Read in all the filters that have been applied
    /// </summary>
    [SerializeField]
    public List<bool> Folders;

    /// <summary>
    /// Should we allow for property editing?
    /// </summary>
    [SerializeField]
    public bool EditablePropertyFolder;

    /// <summary>
    /// Should we allow for method editing?
    /// </summary>
    [SerializeField]
    public bool EditableMethodFolder;

    private float SuggestedMinValue = -8096.0f;
    private float SuggestedMaxValue = 8096.0f;

    /// <summary>
    /// A list of components that CANNOT be applied to triggers, this way we can control against accidentaly harming the scene
    /// </summary>
    private List<string> BlockedComponents;

    [SerializeField]
    public List<ComponentDescription> DiscoveredCompoentnts = new List<ComponentDescription>();

    [SerializeField]
    public List<ZoneProperty> Selected;

    [SerializeField]
    public List<ZoneMethod> SelectedMethods;

    #region Event driven methods.

    private void OnEnable()
    {
        IVC04 = false;
    }

    /// <summary>
    /// The default Unity Start Function
    /// </summary>
    private void Start()
    {
        // Set our Zone Status
        ZoneStatus = 0;

        // Start all the timers at 0.0
        Time_Limit_Live = 0.0f;

        // Check to see if we are using unlimited triggers, if so then all triggers will be 10000000
        if (Triggers_Allowed == 0)
        {
            Triggers_Allowed_Live = 10000000;
        }
        else
        {
            Triggers_Allowed_Live = Triggers_Allowed;
        }

        try
        {
            ZoneMasterController ZMC = this.gameObject.GetComponent<ZoneController>().ZoneMaster.GetComponent<ZoneMasterController>();

            GUID_Key =
                UnityEngine.Random.Range(0, 10000).ToString() +
                UnityEngine.Random.Range(0, 10000).ToString() +
                UnityEngine.Random.Range(0, 10000).ToString();

            ZoneConfig ThisZone = this;
            ZMC.RegisterZone(ref ThisZone);
        }
        catch{}
    }
    #endregion

    #region Methods
    private ZoneProperty BuildZP(
            string PropertyName, 
            string ParentComponent,
            string Type,
            float Min,
            float Max,
            string Description,
            GameObject ParentGO
        )
    {
        ZoneProperty ZP = new ZoneProperty();

        ZP.Min_Value = Min;
        ZP.Max_Value = Max;
        ZP.Property_Name = PropertyName;
        ZP.Parent_Component = ParentComponent;
        ZP.Property_Type = Type;
        ZP.Protection_Level = 1;
        ZP.Is_Enabled = false;
        ZP.Property_Description = Description;
        ZP.OwnerGameObject = ParentGO;

        return ZP;
    }

    /// <summary>
    /// This parses a given game object and builds custom lists for it
    /// </summary>
    /// <param name="TheGameObject"></param>
    public void ParseGameObject(GameObject TheGameObject)
   {



        Component[] TC = TheGameObject.GetComponents<MonoBehaviour>();

        // We don't want blockes components to ever be used on triggers as results never come back will
        if (BlockedComponents == null)
        {
            BlockedComponents = new List<string>();
        }
        BlockedComponents.Clear();

        BlockedComponents.Add("ZoneMasterController");
        BlockedComponents.Add("ZoneConfig");
        BlockedComponents.Add("ZoneController");

        // Loop through all the components
        foreach (Component C in TC)
        {
            // Flag to check if we are blocked
            bool IsBlocked = false;

            // Loop through the blocked components list
            foreach (string BL in BlockedComponents)
            {
                // The reason I am using this method to check for componets is so if the string does not have the full text formatting then it will still
                // Be caught. We do not want to accidentally allow somthing on the block list GET THROUGH!
                if (C.GetType().ToString().ToLower().Contains(BL.ToLower()))
                {
                    IsBlocked = true;
                }
            }

            if (IsBlocked == false)
            {
                DiscoveredCompoentnts.Add(ParseComponents(C, TheGameObject));
            }
        }

        // Now we parse the rigidbodies because they do not come baked as Monobehaviors....we have to strip the Component type 
        // at a lower level
        Component[] LC = TheGameObject.GetComponents<Component>();

        // Now that we know we have a "Rigidbody" type we proceed to look for the rigid body
        foreach (Component C in LC)
        {
            // The name that we will build
            string ComponentNameHere = C.GetType().FullName;

            // Look for our injected restricted variables now
            switch (ComponentNameHere)
            {
                case "UnityEngine.Rigidbody":
                    {
                        ComponentDescription Component = new ComponentDescription();
                        Component.Blessed = true;
                        Component.ComponentName = C.GetType().FullName;
                        Component.ComponentProperties = new List<ZoneProperty>();

                        // Add all the properties now
                        Component.ComponentProperties.Add(BuildZP("mass", C.GetType().ToString(), "System.Single", 0.1f, 10.0f, "This mass of this body", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("drag", C.GetType().ToString(), "System.Single", 0.0f, 100000.0f, "This drag of this body", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("angularDrag", C.GetType().ToString(), "System.Single", 0.0f, 100000.0f, "This Angular drag of this body", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("useGravity", C.GetType().ToString(), "System.Boolean", 0.0f, 100000.0f, "Use gravity or not", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("isKinematic", C.GetType().ToString(), "System.Boolean", 0.0f, 100000.0f, "Use physics or not", TheGameObject));

                        // Hold our name again for some reason
                        Component.HoldingComponent = C.name;

                        // Push to our array of blessed
                        DiscoveredCompoentnts.Add(Component);
                    }
                    break;

                case "UnityEngine.Rigidbody2D":
                    {
                        ComponentDescription Component = new ComponentDescription();
                        Component.Blessed = true;
                        Component.ComponentName = C.GetType().FullName;
                        Component.ComponentProperties = new List<ZoneProperty>();

                        // Add all the properties now
                        Component.ComponentProperties.Add(BuildZP("useAutoMass", C.GetType().ToString(), "System.Single", 0.0f, 100000.0f, "Auto calculate mass", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("mass", C.GetType().ToString(), "System.Single", 0.1f, 10.0f, "This mass of this body", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("drag", C.GetType().ToString(), "System.Single", 0.0f, 100000.0f, "This drag of this body", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("angularDrag", C.GetType().ToString(), "System.Single", 0.0f, 100000.0f, "This Angular drag of this body", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("gravityScale", C.GetType().ToString(), "System.Single", -1000000.0f, 1000000.0f, "Use gravity or not", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("isKinematic", C.GetType().ToString(), "System.Boolean", 0.0f, 100000.0f, "Use physics or not", TheGameObject));

                        // Hold our name again for some reason
                        Component.HoldingComponent = C.name;

                        // Push to our array of blessed
                        DiscoveredCompoentnts.Add(Component);
                    }
                    break;

                case "UnityEngine.AudioLowPassFilter":
                    {
                        ComponentDescription Component = new ComponentDescription();
                        Component.Blessed = true;
                        Component.ComponentName = C.GetType().FullName;
                        Component.ComponentProperties = new List<ZoneProperty>();

                        // Add all the properties now
                        Component.ComponentProperties.Add(BuildZP("cutoffFrequency", C.GetType().ToString(), "System.Single", 0.0f, 22000.0f, "Low Pass Cutoff Frequency in Hz", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("lowpassResonanceQ", C.GetType().ToString(), "System.Single", 1.0f, 10.0f, "The number of maximum particles", TheGameObject));

                        // Hold our name again for some reason
                        Component.HoldingComponent = C.name;

                        // Push to our array of blessed
                        DiscoveredCompoentnts.Add(Component);
                    }
                    break;

                case "UnityEngine.AudioChorusFilter":
                    {
                        ComponentDescription Component = new ComponentDescription();
                        Component.Blessed = true;
                        Component.ComponentName = C.GetType().FullName;
                        Component.ComponentProperties = new List<ZoneProperty>();

                        // Add all the properties now
                        Component.ComponentProperties.Add(BuildZP("dryMix", C.GetType().ToString(), "System.Single", 0.0f, 1.0f, "How much of the original signal to pass to the output", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("wetMix1", C.GetType().ToString(), "System.Single", 0.0f, 1.0f, "Volume of 1st chorus tap", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("wetMix2", C.GetType().ToString(), "System.Single", 0.0f, 1.0f, "Volume of 1st chorus tap", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("wetMix3", C.GetType().ToString(), "System.Single", 0.0f, 1.0f, "Volume of 1st chorus tap", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("delay", C.GetType().ToString(), "System.Single", 0.1f, 100.0f, "The delay in ms", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("rate", C.GetType().ToString(), "System.Single", 0.0f, 20.0f, "Chorus modulation rate", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("depth", C.GetType().ToString(), "System.Single", 0.0f, 1.0f, "Chorus modulation depth", TheGameObject));

                        // Hold our name again for some reason
                        Component.HoldingComponent = C.name;

                        // Push to our array of blessed
                        DiscoveredCompoentnts.Add(Component);
                    }
                    break;

                case "UnityEngine.AudioHighPassFilter":
                    {
                        ComponentDescription Component = new ComponentDescription();
                        Component.Blessed = true;
                        Component.ComponentName = C.GetType().FullName;
                        Component.ComponentProperties = new List<ZoneProperty>();

                        // Add all the properties now
                        Component.ComponentProperties.Add(BuildZP("cutoffFrequency", C.GetType().ToString(), "System.Single", 0.0f, 22000.0f, "Low Pass Cutoff Frequency in Hz", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("highpassResonanceQ", C.GetType().ToString(), "System.Single", 1.0f, 10.0f, "The number of maximum particles", TheGameObject));

                        // Hold our name again for some reason
                        Component.HoldingComponent = C.name;

                        // Push to our array of blessed
                        DiscoveredCompoentnts.Add(Component);
                    }
                    break;

                case "UnityEngine.AudioReverbFilter":
                    {
                        ComponentDescription Component = new ComponentDescription();
                        Component.Blessed = true;
                        Component.ComponentName = C.GetType().FullName;
                        Component.ComponentProperties = new List<ZoneProperty>();

                        // Add all the properties now
                        Component.ComponentProperties.Add(BuildZP("dryLevel", C.GetType().ToString(), "System.Single", -10000.0f, 0.0f, "Dry Mix Level", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("room", C.GetType().ToString(), "System.Single", -10000.0f, 0.0f, "Room Effect Mix Level", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("roomHF", C.GetType().ToString(), "System.Single", -10000.0f, 0.0f, "Room Effect in High Frequency Mix Level", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("roomLF", C.GetType().ToString(), "System.Single", -10000.0f, 0.0f, "Room Effect in Low Frequency Mix Level", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("decayTime", C.GetType().ToString(), "System.Single", 0.1f, 20.0f, "Decay Time", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("decayHFRatio", C.GetType().ToString(), "System.Single", 0.1f, 20.0f, "Decay HF Ration Time", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("reflectionsLevel", C.GetType().ToString(), "System.Single", -10000.0f, 1000.0f, "Early Reflections level", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("reflectionsDelay", C.GetType().ToString(), "System.Single", -10000.0f, 2000.0f, "Late Reflections level", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("reverbLevel", C.GetType().ToString(), "System.Single", -10000.0f, 2000.0f, "Late Reverberation level", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("reverbDelay", C.GetType().ToString(), "System.Single", 0.0f, 0.1f, "Late Reflections Delay Time", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("hfReference", C.GetType().ToString(), "System.Single", 20.0f, 20000.0f, "Reference High Frequency", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("lfReference", C.GetType().ToString(), "System.Single", 20.0f, 1000.0f, "Reference Low Frequency", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("diffusion", C.GetType().ToString(), "System.Single", 0.0f, 100.0f, "Reverberation Deiffusion", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("density", C.GetType().ToString(), "System.Single", 0.0f, 100.0f, "Reverberation Density", TheGameObject));

                        // Hold our name again for some reason
                        Component.HoldingComponent = C.name;

                        // Push to our array of blessed
                        DiscoveredCompoentnts.Add(Component);
                    }
                    break;

                case "UnityEngine.AudioEchoFilter":
                    {
                        ComponentDescription Component = new ComponentDescription();
                        Component.Blessed = true;
                        Component.ComponentName = C.GetType().FullName;
                        Component.ComponentProperties = new List<ZoneProperty>();

                        // Add all the properties now
                        Component.ComponentProperties.Add(BuildZP("delay", C.GetType().ToString(), "System.Single", 10.0f, 5000.0f, "Echo delay in Ms.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("decayRatio", C.GetType().ToString(), "System.Single", 0.0f, 1.0f, "Echo decay per delay", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("wetMix", C.GetType().ToString(), "System.Single", 0.0f, 1.0f, "Echo to pass to output", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("dryMix", C.GetType().ToString(), "System.Single", 0.0f, 1.0f, "Original signal to pass to output", TheGameObject));

                        // Hold our name again for some reason
                        Component.HoldingComponent = C.name;

                        // Push to our array of blessed
                        DiscoveredCompoentnts.Add(Component);
                    }
                    break;

                case "UnityEngine.AudioDistortionFilter":
                    {
                        ComponentDescription Component = new ComponentDescription();
                        Component.Blessed = true;
                        Component.ComponentName = C.GetType().FullName;
                        Component.ComponentProperties = new List<ZoneProperty>();

                        // Add all the properties now
                        Component.ComponentProperties.Add(BuildZP("distortionLevel", C.GetType().ToString(), "System.Single", 0.0f, 1.0f, "The amount of distortion to add", TheGameObject));

                        // Hold our name again for some reason
                        Component.HoldingComponent = C.name;

                        // Push to our array of blessed
                        DiscoveredCompoentnts.Add(Component);
                    }
                    break;

                case "UnityEngine.ParticleSystem":
                    {
                        ComponentDescription Component = new ComponentDescription();
                        Component.Blessed = true;
                        Component.ComponentName = C.GetType().FullName;
                        Component.ComponentProperties = new List<ZoneProperty>();

                        // Add all the properties now
                        Component.ComponentProperties.Add(BuildZP("maxParticles", C.GetType().ToString(), "System.Int32", 0.0f, 10000.0f, "The number of maximum particles", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("loop", C.GetType().ToString(), "System.Boolean", 0.0f, 1.0f, "Is the Particle System looping", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("gravityModifier", C.GetType().ToString(), "System.Single", -2000.0f, 2000.0f, "The direction of gravity", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("playbackSpeed", C.GetType().ToString(), "System.Single", 0.0f, 2000.0f, "The speed the particle system will play at", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("startColor", C.GetType().ToString(), "UnityEngine.Color", 0.0f, 2000.0f, "The Starting Color of the particles", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("startDelay", C.GetType().ToString(), "System.Single", 0.0f, 2000.0f, "The Start Delay", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("startLifetime", C.GetType().ToString(), "System.Single", 0.0f, 2000.0f, "The Start Lifetime", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("startRotation", C.GetType().ToString(), "System.Single", 0.0f, 2000.0f, "The Start Rotation", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("startSize", C.GetType().ToString(), "System.Single", 0.0f, 2000.0f, "The Start Size", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("startSpeed", C.GetType().ToString(), "System.Single", 0.0f, 2000.0f, "The Start Speed", TheGameObject));

                        // Hold our name again for some reason
                        Component.HoldingComponent = C.name;

                        // Push to our array of blessed
                        DiscoveredCompoentnts.Add(Component);
                    }
                    break;

                case "UnityEngine.MeshRenderer":
                    {
                        ComponentDescription Component = new ComponentDescription();
                        Component.Blessed = true;
                        Component.ComponentName = C.GetType().FullName;
                        Component.ComponentProperties = new List<ZoneProperty>();

                        // Add all the properties now
                        int i = 1;
                        Component.ComponentProperties.Add(BuildZP(" Active", C.GetType().ToString(), "System.Boolean", 0, 8, "Enable/Disable the whole component", TheGameObject));
                        foreach (Material m in TheGameObject.GetComponent<MeshRenderer>().sharedMaterials)
                        {
                            m.name = m.name;
                            Component.ComponentProperties.Add(BuildZP("material " + i.ToString(), C.GetType().ToString(), "UnityEngine.Material", i - 1, 8, "The collection of materials on thie object.", TheGameObject));
                            i += 1;
                        }

                        // Hold our name again for some reason
                        Component.HoldingComponent = C.name;

                        // Push to our array of blessed
                        DiscoveredCompoentnts.Add(Component);
                    }
                    break;

                case "UnityEngine.Light":
                    {
                        ComponentDescription Component = new ComponentDescription();
                        Component.Blessed = true;
                        Component.ComponentName = C.GetType().FullName;
                        Component.ComponentProperties = new List<ZoneProperty>();

                        // Add all the properties now
                        Component.ComponentProperties.Add(BuildZP(" Active", C.GetType().ToString(), "System.Boolean", 0, 8, "Enable/Disable the whole component", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("intensity", C.GetType().ToString(), "System.Single", 0, 8, "The overall intensity of the light.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("color", C.GetType().ToString(), "UnityEngine.Color", 0, 0, "The color of the light.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("bounceIntensity", C.GetType().ToString(), "System.Single", 0, 8, "Hoe many GI bounces the light will perform", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("shadowStrength", C.GetType().ToString(), "System.Single", 0, 1, "How long are the Shadows.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("range", C.GetType().ToString(), "System.Single", 0, 1, "What is the range of this light", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("spotAngle", C.GetType().ToString(), "System.Single", 0, 1, "what is the angle of the lights spotlight cone in degrees.", TheGameObject));

                        // Hold our name again for some reason
                        Component.HoldingComponent = C.name;

                        // Push to our array of blessed
                        DiscoveredCompoentnts.Add(Component);
                    }
                    break;

                case "UnityEngine.AudioSource":
                    {
                        ComponentDescription Component = new ComponentDescription();
                        Component.Blessed = true;
                        Component.ComponentName = C.GetType().FullName;
                        Component.ComponentProperties = new List<ZoneProperty>();

                        // Add all the properties now
                        Component.ComponentProperties.Add(BuildZP(" Active", C.GetType().ToString(), "System.Boolean", 0, 8, "Enable/Disable the whole component", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("mute", C.GetType().ToString(), "System.Boolean", 0, 0, "Enable or Disable the Audio Source.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("bypassEffects", C.GetType().ToString(), "System.Boolean", 0, 0, "Bypass all effects.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("bypassListenerEffects", C.GetType().ToString(), "System.Boolean", 0, 0, "Bypass effexts on the listener.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("bypassReverbZones", C.GetType().ToString(), "System.Boolean", 0, 0, "Bypass all reverb zones.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("loop", C.GetType().ToString(), "System.Boolean", 0, 0, "Cause the Audio Clip to loop.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("clip", C.GetType().ToString(), "UnityEngine.AudioClip", 0, 1, "The Audio Clip.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("volume", C.GetType().ToString(), "System.Single", 0, 1, "How loud is the clip.", TheGameObject)); 
                        Component.ComponentProperties.Add(BuildZP("pitch", C.GetType().ToString(), "System.Single", -3, 3, "How fast is the clip played.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("panStereo", C.GetType().ToString(), "System.Single", -1, 1, "Left to Right pan.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("spatialBlend", C.GetType().ToString(), "System.Single", 0, 1, "The amount of spatial blending to apply.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("reverbZoneMix", C.GetType().ToString(), "System.Single", 0, 1.1f, "Amount of Reverb Zone influence to mix.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("dopplerLevel", C.GetType().ToString(), "System.Single", 0, 5, "The amount of Doppler Effect to apply.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("spread", C.GetType().ToString(), "System.Single", 0, 360, "The amount of spread to apply.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("minDistance", C.GetType().ToString(), "System.Single", 0, 500, "The minimum distance that the audio source will be heard.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("maxDistance", C.GetType().ToString(), "System.Single", 0, 500, "The maximum distance that the audio source will be heard.", TheGameObject));

                        // Hold our name again for some reason
                        Component.HoldingComponent = C.name;

                        // Push to our array of blessed
                        DiscoveredCompoentnts.Add(Component);
                    }
                    break;

                case "UnityEngine.Camera":
                    {
                        ComponentDescription Component = new ComponentDescription();
                        Component.Blessed = true;
                        Component.ComponentName = C.GetType().FullName;
                        Component.ComponentProperties = new List<ZoneProperty>();

                        // Add all the properties now
                        Component.ComponentProperties.Add(BuildZP(" Active", C.GetType().ToString(), "System.Boolean", 0, 8, "Enable/Disable the whole component", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("fieldOfView", C.GetType().ToString(), "System.Single", 1f, 179f, "The field of view of the Camera.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("farClipPlane", C.GetType().ToString(), "System.Single", .01f, 2000, "The distance of the Far Clip Plane.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("nearClipPlane", C.GetType().ToString(), "System.Single", .01f, 2000, "The distance of the Near Clip Plane.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("hdr", C.GetType().ToString(), "System.Boolean", 0f, 0, "Use HDR lighting or not.", TheGameObject));
                        Component.ComponentProperties.Add(BuildZP("useOcclusionCulling", C.GetType().ToString(), "System.Boolean", 0f, 0, "Enable Occlusion Culling.", TheGameObject));

                        // Hold our name again for some reason
                        Component.HoldingComponent = C.name;

                        // Push to our array of blessed
                        DiscoveredCompoentnts.Add(Component);
                    }
                    break;
            }
        }
    }
        

    /// <summary>
    /// This will parse our objet that was sent in 'Javascript Style'
    /// Type Checking as if it were loosely typed.
    /// </summary>
    /// <param name="TheComponent"></param>
    /// <param name="ParentGO"></param>
    private ComponentDescription ParseComponents(UnityEngine.Component TheComponent, GameObject ParentGO)
    {
        // The component we will send back
        ComponentDescription CompToRetrun = new ComponentDescription();

        // Keep a reference to our list of properties
        CompToRetrun.ComponentProperties = new List<ZoneProperty>();
        CompToRetrun.ComponentMethods = new List<ZoneMethod>();

        // Check to see if this is a blessedd version of a compoenent
        bool IsBlessed = false;

        // Extract the current type
        System.Type CurrentType = TheComponent.GetType();

        // Add the name of the current type
        CompToRetrun.ComponentName = CurrentType.FullName.ToString();

        // Check if the class in question contains this method
        foreach (System.Reflection.MethodInfo CurrentMI in CurrentType.GetMethods())
        {
            // Now that we have a method that qualifies add a ZoneProperty Item to the list
            if (CurrentMI.Name == "ZonePluginActivator")
            {
                // We have a blessedd version of a type
                IsBlessed = true;
                CompToRetrun.Blessed = true;

                // Holds a reference to itself >_<
                CompToRetrun.HoldingComponent = TheComponent.name;

                // Extract the dynamic compiled code
                object TypeInstance = System.Activator.CreateInstance(CurrentType);
                    
                // Invoke the method where 'TypeInstance' is a singleton
                List<string> ListOfProperties = (List<string>)CurrentMI.Invoke(TypeInstance, null);

                // Nullify the item now
                TypeInstance = null;

                // Now apply the properties in
                // The name we use to display will be the monobehavior then any overridden values such as "," for comon
                // Then "Property_Name"
                // For example MeshRenderer,ReflectionProbeUsage
                // Where Component is MeshRenderer
                // And Property_Name is "ReflectionProbeUsage"
                // if we have this.Min = 10 this.Max = 80 this.Description = "This is a description of this item" then
                // the tagged list would read
                // "ReflectionProbeUsage|System.Single|10|80|1|This is a description of this item"
                // each value has been seperated with a "|" charater so we can easily track the position and that it has been
                // properly applied

                // If we have any properties that are for the user to know that we wan them to know then
                // we will not provide a "Plugin Activator" and instead do a "Methodology Check", this will check only none
                // private and none static methods. This way we can display one set of information to the user, and
                // another set of information to the script that executes the ZoneConfig

                // Check if anyone on the list doesn't have do not use
                bool DoNotEnablePlugin = true;
                foreach (string DNU in ListOfProperties)
                {
                    if (DNU == "DO NOT USE")
                    {
                        DoNotEnablePlugin = false;
                    }
                }

                // Process all the items now
                if (DoNotEnablePlugin)
                {
                    // First add the makings for the Active / Deactive parameters
                    /// This sets a component (Note that some components will act differently ie. on meshrenderer, these properties will turn off 'All' materials)
                    CompToRetrun.ComponentProperties.Add(BuildZP(" Active", TheComponent.GetType().ToString(), "System.Boolean", 0, 8, "Enable/Disable the whole component", ParentGO));

                    foreach (string CurrentProperty in ListOfProperties)
                    {
                        // Split our string up now
                        string[] Generic = CurrentProperty.Split('|');

                        // Check if the generic is larger then 0
                        if (Generic.Length > 0)
                        {
                            ZoneProperty ZP = new ZoneProperty();

                            // Now apply our data
                            // Property_Name
                            ZP.Parent_Component = TheComponent.GetType().ToString();
                            ZP.Property_Name = Generic[0];
                            ZP.Property_Type = Generic[1];
                            ZP.Min_Value = Convert.ToSingle(Generic[2]);
                            ZP.Max_Value = Convert.ToSingle(Generic[3]);
                            ZP.Protection_Level = Convert.ToInt32(Generic[4]);
                            ZP.IsStatic = false;

                            try
                            {
                                ZP.Property_Description = Generic[5];
                            }
                            catch { }

                            ZP.Is_Enabled = false;
                            ZP.OwnerGameObject = ParentGO;

                            CompToRetrun.ComponentProperties.Add(ZP);

                            Generic = null;
                            ZP = null;
                        }
                    }
                }
            }

            if (CurrentMI.Name == "ZonePluginActivatorMethods")
            {
                object TypeInstance = System.Activator.CreateInstance(CurrentType);

                List<string> Methods = (List<string>)CurrentMI.Invoke(TypeInstance, null);

                TypeInstance = null;
                foreach (string Method in Methods)
                {
                    // Split the method out
                    string[] MMM = Method.Split('(');

                    // $1 Now contains all the parameters
                    // $2 Now contains new FullScreenMode ( FullScreenMode value, int width, int height) Each paramater is split by a comma
                    string[] Paramters = MMM[1].Replace(")", "").Trim().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    // Build a method based upon the parameters sent
                    ZoneMethod ZM = new ZoneMethod();
                    ZM.MethodSignature = new List<ZoneMethodParamater>();
                    ZM.MethodName = MMM[0];
                    ZM.ParentGameObject = ParentGO;
                    ZM.ParentComponent = TheComponent.GetType().ToString();

                    // Loop through the methods
                    for(int i = 0; i < Paramters.Length; i++)
                    {
                        // $1 contains the paramater type
                        // $2 contains the param name
                        string[] Param = Paramters[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        ZoneMethodParamater ZMP = new ZoneMethodParamater();
                        ZMP.ParamName = Param[1];
                        ZMP.ParamType = Param[0];
                        ZMP.Position = i;

                        ZM.MethodSignature.Add(ZMP);

                        ZMP = null;
                        Param = null;
                    }

                    // Register our method
                    CompToRetrun.ComponentMethods.Add(ZM);

                    Paramters = null;
                    MMM = null;
                    ZM = null;
                }
            }
        }

        // Simple flag for OTB properties
        if (IsBlessed == false)
        {
            // First add the makings for the Active / Deactive parameters
            /// This sets a component (Note that some components will act differently ie. on meshrenderer, these properties will turn off 'All' materials)
            CompToRetrun.ComponentProperties.Add(BuildZP(" Active", TheComponent.GetType().ToString(), "System.Boolean", 0, 8, "Enable/Disable the whole component", ParentGO));

            // Loop through all the fields
            foreach (System.Reflection.FieldInfo FI in CurrentType.GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public))
            {
                // Check if we have a valid type
                bool IsValidType = false;
                
                switch (FI.FieldType.ToString())
                {
                    case "System.Int32":
                        IsValidType = true;
                        break;
                    case "System.Boolean":
                        IsValidType = true;
                        break;
                    case "UnityEngine.Color":
                        IsValidType = true;
                        break;
                    case "System.Single":
                        IsValidType = true;
                        break;
                    case "UnityEngine.Texture":
                        IsValidType = true;
                        break;
                    case "UnityEngine.Texture2D":
                        IsValidType = true;
                        break;
                    case "UnityEngine.AudioClip":
                        IsValidType = true;
                        break;
                    case "UnityEngine.Vector2":
                        IsValidType = true;
                        break;
                    case "UnityEngine.Vector3":
                        IsValidType = true;
                        break;
                    case "UnityEngine.Vector4":
                        IsValidType = true;
                        break;
                    case "System.String":
                        IsValidType = true;
                        break;
                }

                // Parse the variable IF and the variable Data Type matches one of those that we allow
                if (IsValidType)
                {
                    ZoneProperty ZP = new ZoneProperty();
                    ZP.Parent_Component = TheComponent.GetType().ToString();

                    // Holds a reference to itself >_<
                    CompToRetrun.HoldingComponent = TheComponent.name;

                    // Address the basic meta data
                    ZP.Property_Name = FI.Name;
                    ZP.Property_Type = FI.FieldType.ToString();
                    ZP.IsStatic = FI.IsStatic;
                    // Setup our suggesteds
                    ZP.Min_Value = SuggestedMinValue;
                    ZP.Max_Value = SuggestedMaxValue;
                    ZP.Property_Description = "";
                    // Check Protection Levels
                    if (FI.IsPublic || FI.IsFamily)
                    {
                        ZP.Protection_Level = 1;
                    }
                    if (FI.IsPrivate)
                    {
                        ZP.Protection_Level = 2;
                    }

                    // Set default properties now
                    ZP.Is_Enabled = false;
                    ZP.OwnerGameObject = ParentGO;
                    // Add the actual property to the correct component in the correct property collection now

                    CompToRetrun.ComponentProperties.Add(ZP);
                    ZP = null;
                }
            }
            
            // Now we proccess all the outgoing methods on this item. Methods can only be public!
            foreach (System.Reflection.MethodInfo MI in CurrentType.GetMethods(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public))
            {
                // Create our method and add it to the list
                ZoneMethod ZM = new ZoneMethod();
                ZM.MethodSignature = new List<ZoneMethodParamater>();
                ZM.MethodName = MI.Name;
                ZM.ParentGameObject = ParentGO;
                ZM.ParentComponent = TheComponent.GetType().ToString();

                // Now we look for the paramaters for this method
                foreach (System.Reflection.ParameterInfo PI in MI.GetParameters())
                {
                    // Build our paramter information
                    ZoneMethodParamater ZMP = new ZoneMethodParamater();
                    ZMP.ParamName = PI.Name;
                    ZMP.ParamType = PI.ParameterType.ToString();
                    ZMP.Position = PI.Position;

                    ZM.MethodSignature.Add(ZMP);
                    ZMP = null;
                }
                CompToRetrun.ComponentMethods.Add(ZM);

                ZM = null;
            }
        }

        CurrentType = null;

        return CompToRetrun;
    }//End of method
    #endregion
}
