using System;
using UnityEngine;
using System.Text;

[RequireComponent(typeof(ZoneConfig))]
[RequireComponent(typeof(Collider))]
public class ZoneController : MonoBehaviour
{
    [SerializeField] public KeyCode ActiveKeyCode;
    [SerializeField] public KeyCode DisableKeyCode;
    [SerializeField] public GameObject ZoneMaster;
    [SerializeField] public int TriggerMode;
    [SerializeField] public Collider TargetCollider;
    [SerializeField] public Collider2D TargetCollider2D;
    private ZoneMasterController MasterController;
    private ZoneConfig ZoneConfig;
    private bool ForceExit;
    [SerializeField] private bool IVC04 = true;

    void OnEnable()
    {
        IVC04 = true;
    }

    void OnDrawGizmosSelected() //This exectutes a draw in the editor construciton for gizmos, it just makes a highlight in editor to show the user
    {
        Gizmos.color = new Color(1, 0, 0, 0.5f);
        Gizmos.DrawCube(transform.position,
            new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z));
    }

    void Update() //This exectutes per frame, we need to take user input into account, and determine if we are going to disable the zone as well as any time limits
    {
        //This will be mainly for zone cotainers as they need to be manually triggered rather than be triggered via collision.
        if (TriggerMode == 2) //2 = Call via buttons Control + Disable Button
        {
            if (Input.GetKey(ActiveKeyCode))
            {
                if (this.ZoneConfig.ZoneStatus == 0)
                {
                    this.ZoneConfig.ZoneStatus = 1; //Sets the Status to Active, in Collider Mode one target zone can only be active. Also it makes it easier to couple with the method status

                    foreach (ZoneMethod colliderMethod in this.ZoneConfig.SelectedMethods) //Loops through every method in the method register
                    {
                        //Run all the methods that are linked to "OnEnter"
                        if (colliderMethod.OnEnter)
                        {
                            var ScriptToRun = colliderMethod.ParentGameObject.GetComponent(colliderMethod.ParentComponent); //Gets the parent component
                            foreach (var methodName in ScriptToRun.GetType().GetMethods()) //Itterates through all the methods that the target component has
                            {
                                if (methodName.Name == colliderMethod.MethodName)
                                {
                                    object[] ParamaterList = new object[colliderMethod.MethodSignature.Count]; //Creates an empty paramater list for the method to use
                                    int i = 0;
                                    colliderMethod.MethodSignature.Sort(); //Sorts the order of paramaters so they are in the neccecary order
                                    foreach (ZoneMethodParamater Paramater in colliderMethod.MethodSignature)
                                    {
                                        ParamaterList[i] = new System.Object();
                                        switch (colliderMethod.MethodSignature[i].ParamType.ToLower())
                                        {
                                            case "system.string":
                                                ParamaterList[i] = Paramater.RuntimeValueString.ToString();
                                                break;
                                            case "system.int32":
                                                ParamaterList[i] = Paramater.RuntumeValiuInt;
                                                break;
                                            case "system.single":
                                                ParamaterList[i] = Paramater.RuntumeValiuFloat;
                                                break;
                                            case "unityengine.color":
                                                ParamaterList[i] = Paramater.RuntumeValueColor;
                                                break;
                                            case "unityengine.texture":
                                                ParamaterList[i] = Paramater.RuntumeValueTexture;
                                                break;
                                            case "unityengine.texture2d":
                                                ParamaterList[i] = Paramater.RuntumeValueTexture2D;
                                                break;
                                            case "unityengine.audioclip":
                                                ParamaterList[i] = Paramater.RuntumeValueAudioClip;
                                                break;
                                        }

                                        i = i + 1;

                                    }

                                    try
                                    {
                                        methodName.Invoke(ScriptToRun, ParamaterList);
                                    }
                                    catch (Exception ex)
                                    {
                                        StringBuilder errorMessage = new StringBuilder();
                                        errorMessage.Append("Failed to Invoke the Method " + methodName.Name +
                                                            " Because the following Exception occcured");
                                        errorMessage.Append("\r\n");
                                        errorMessage.Append(ex.GetType().ToString());
                                        errorMessage.Append("\r\n");
                                        errorMessage.Append(ex.Message.ToString());
                                        Debug.Log(errorMessage.ToString());
                                    }

                                    ParamaterList = null; //Need to reset it for the next in the itteration list

                                }
                            }

                            ScriptToRun = null; //Need to set to null due to the error loop above, got to re-get the parent component
                        }

                    }

                    MasterController.EnterZone(ref ZoneConfig);
                }
            }

            if (Input.GetKey(DisableKeyCode))
            {
                if (this.ZoneConfig.ZoneStatus == 1)
                {
                    this.ZoneConfig.ZoneStatus = 0;
                    this.ZoneConfig.Time_Limit_Live= 0.0f; //Restarts the time limit
                    foreach (ZoneMethod colliderMethod in this.ZoneConfig.SelectedMethods) //Loops through every method in the method register
                    {


                        if (colliderMethod.OnExit)
                        {
                            var ScriptToRun = colliderMethod.ParentGameObject.GetComponent(colliderMethod.ParentComponent); //Gets the parent component
                            foreach (var methodName in ScriptToRun.GetType().GetMethods()) //Itterates through all the methods that the target component has
                            {
                                if (methodName.Name == colliderMethod.MethodName)
                                {
                                    object[] ParamaterList = new object[colliderMethod.MethodSignature.Count]; //Creates an empty paramater list for the method to use
                                    int i = 0;
                                    colliderMethod.MethodSignature.Sort(); //Sorts the order of paramaters so they are in the neccecary order
                                    foreach (ZoneMethodParamater Paramater in colliderMethod.MethodSignature)
                                    {
                                        ParamaterList[i] = new System.Object();
                                        switch (colliderMethod.MethodSignature[i].ParamType.ToLower())
                                        {
                                            case "system.string":
                                                ParamaterList[i] = Paramater.RuntimeValueString.ToString();
                                                break;
                                            case "system.int32":
                                                ParamaterList[i] = Paramater.RuntumeValiuInt;
                                                break;
                                            case "system.single":
                                                ParamaterList[i] = Paramater.RuntumeValiuFloat;
                                                break;
                                            case "unityengine.color":
                                                ParamaterList[i] = Paramater.RuntumeValueColor;
                                                break;
                                            case "unityengine.texture":
                                                ParamaterList[i] = Paramater.RuntumeValueTexture;
                                                break;
                                            case "unityengine.texture2d":
                                                ParamaterList[i] = Paramater.RuntumeValueTexture2D;
                                                break;
                                            case "unityengine.audioclip":
                                                ParamaterList[i] = Paramater.RuntumeValueAudioClip;
                                                break;
                                        }

                                        i = i + 1;

                                    }

                                    try
                                    {
                                        methodName.Invoke(ScriptToRun, ParamaterList);
                                    }
                                    catch (Exception ex)
                                    {
                                        StringBuilder errorMessage = new StringBuilder();
                                        errorMessage.Append("Failed to Invoke the Method " + methodName.Name +
                                                            " Because the following Exception occcured");
                                        errorMessage.Append("\r\n");
                                        errorMessage.Append(ex.GetType().ToString());
                                        errorMessage.Append("\r\n");
                                        errorMessage.Append(ex.Message.ToString());
                                        Debug.Log(errorMessage.ToString());
                                    }

                                    ParamaterList = null; //Need to reset it for the next in the itteration list

                                }
                            }

                            ScriptToRun = null; //Need to set to null due to the error loop above, got to re-get the parent component
                        }

                    }

                    MasterController.ExitZone();
                }
            }
        }

        if (this.ZoneConfig.Time_Limit != 0)
        {
            if (this.ZoneConfig.ZoneStatus == 1) //Whilst we are in a zone we need to count up the time spent
            {
                this.ZoneConfig.Time_Limit_Live += Time.deltaTime;
                if (this.ZoneConfig.Time_Limit_Live > this.ZoneConfig.Time_Limit) //We have reached the time limit, we need to force exit the zone
                {
                    this.ZoneConfig.ZoneStatus = 0;
                    this.ZoneConfig.Time_Limit_Live = 0.0f;
                    ForceExit = true;
                    MasterController.ExitZone();
                }
            }
        }
    }

    private bool IsZoneCollider(GameObject Other, bool IsTarget) //Checks the collider is the camera or target this zone is watching
    {
        if (TriggerMode == 1) return IsTarget;
        foreach (var go in Other.GetComponentsInChildren<Camera>())
        {
            if (go.tag == "MainCamera") return true;
        }
        return false;
    }

    void Start() //This is executed straight after awake
    {
        try
        {
            MasterController = ZoneMaster.GetComponent<ZoneMasterController>(); //Gets the Zone Master
        }
        catch
        {
            Debug.Log(
                "Warning, You have not assigned a Master Zone Controller to this Zone. This Zone will not operate until it has a Master Zone Controller");
        }

        ZoneConfig = gameObject.GetComponent<ZoneConfig>(); //Gets the Zone Config File
    }

    private void OnTriggerEnter(Collider Coll) //Calls when a collider box is entered into the box
    {
        if (TriggerMode == 0 || TriggerMode == 1) //Both 0 & 1 are collider based
        {
            if (this.ZoneConfig.Triggers_Allowed_Live >= 1) //We have a trigger left in collider mode, 1 gets dedcremented per trigger. If it's set to 1 we can only use it once, when it reaches 0 it can no longer be used.
            {
                if (!IsZoneCollider(Coll.gameObject, Coll == TargetCollider)) return;
                this.ZoneConfig.ZoneStatus = 1;
                foreach (ZoneMethod colliderMethod in this.ZoneConfig.SelectedMethods) //Loops through every method in the method register
                {
                    if (colliderMethod.OnEnter)
                    {
                        var ScriptToRun = colliderMethod.ParentGameObject.GetComponent(colliderMethod.ParentComponent); //Gets the parent component
                        foreach (var methodName in ScriptToRun.GetType().GetMethods()) //Itterates through all the methods that the target component has
                        {
                            if (methodName.Name == colliderMethod.MethodName) //We find a matching method name
                            {
                                object[] ParamaterList = new object[colliderMethod.MethodSignature.Count]; //Creates an empty paramater list for the method to use
                                int i = 0;
                                colliderMethod.MethodSignature.Sort(); //Sorts the order of paramaters so they are in the neccecary order
                                foreach (ZoneMethodParamater Paramater in colliderMethod.MethodSignature)
                                {
                                    ParamaterList[i] = new System.Object();
                                    switch (colliderMethod.MethodSignature[i].ParamType.ToLower())
                                    {
                                        case "system.string":
                                            ParamaterList[i] = Paramater.RuntimeValueString.ToString();
                                            break;
                                        case "system.int32":
                                            ParamaterList[i] = Paramater.RuntumeValiuInt;
                                            break;
                                        case "system.single":
                                            ParamaterList[i] = Paramater.RuntumeValiuFloat;
                                            break;
                                        case "unityengine.color":
                                            ParamaterList[i] = Paramater.RuntumeValueColor;
                                            break;
                                        case "unityengine.texture":
                                            ParamaterList[i] = Paramater.RuntumeValueTexture;
                                            break;
                                        case "unityengine.texture2d":
                                            ParamaterList[i] = Paramater.RuntumeValueTexture2D;
                                            break;
                                        case "unityengine.audioclip":
                                            ParamaterList[i] = Paramater.RuntumeValueAudioClip;
                                            break;
                                    }

                                    i = i + 1;

                                }

                                try //Run through a try as the developer may have setup the method call badly, while this isn't a interrupt the user can see in the console a log about which method it was having trouble with
                                {
                                    methodName.Invoke(ScriptToRun, ParamaterList);
                                }
                                catch (Exception ex)
                                {
                                    StringBuilder errorMessage = new StringBuilder(); //Build a error message ready for logging
                                    errorMessage.Append("Failed to Invoke the Method " + methodName.Name +
                                                        " Because the following Exception occcured");
                                    errorMessage.Append("\r\n");
                                    errorMessage.Append(ex.GetType().ToString());
                                    errorMessage.Append("\r\n");
                                    errorMessage.Append(ex.Message.ToString());
                                    Debug.Log(errorMessage.ToString());
                                }

                                ParamaterList = null; //Need to reset it for the next in the itteration list

                            }
                        }

                        ScriptToRun = null; //Need to set to null due to the error loop above, got to re-get the parent component
                    }

                }

                if (TriggerMode == 0) //i.e. Basic 3D collider method
                {
                    //Time to check if the collider is a camera or not, if we entered a triggerzon with something else we don't want to cause the exit
                    bool FoundCamera = false;
                    try //Try any child with a camera contained within the passed in gameobject
                    {
                        foreach (var go in Coll.gameObject.GetComponentsInChildren<Camera>())
                        {
                            if (go.tag == "MainCamera") //Looking for a Main camera
                            {
                                FoundCamera = true;
                            }
                        }
                    }
                    catch
                    {
                    }


                    if (FoundCamera == true)
                    {
                        MasterController.EnterZone(ref this.ZoneConfig);
                        this.ZoneConfig.Triggers_Allowed_Live -= 1;
                    }
                }

                if (TriggerMode == 1) //i.e. Targetted 3D collider method
                {
                    if (Coll == TargetCollider)
                    {
                        MasterController.EnterZone(ref this.ZoneConfig);
                        this.ZoneConfig.Triggers_Allowed_Live -= 1;
                    }
                }
            }
        }

    }

    private void OnTriggerEnter2D(Collider2D Coll) //Calls when a collider box is entered into the box
    {
        if (IVC04)
        {
            if (TriggerMode == 0 || TriggerMode == 1) //Both 0 & 1 are collider based
            {
                if (this.ZoneConfig.Triggers_Allowed_Live >=
                    1) //We have a trigger left in collider mode, 1 gets dedcremented per trigger. If it's set to 1 we can only use it once, when it reaches 0 it can no longer be used.
                {
                    if (!IsZoneCollider(Coll.gameObject, Coll == TargetCollider2D)) return;
                    this.ZoneConfig.ZoneStatus = 1;
                    foreach (ZoneMethod colliderMethod in this.ZoneConfig.SelectedMethods) //Loops through every method in the method register
                    {
                        if (colliderMethod.OnEnter)
                        {
                            var ScriptToRun =
                                colliderMethod.ParentGameObject
                                    .GetComponent(colliderMethod.ParentComponent); //Gets the parent component
                            foreach (var methodName in ScriptToRun.GetType()
                                .GetMethods()) //Itterates through all the methods that the target component has
                            {
                                if (methodName.Name == colliderMethod.MethodName) //We find a matching method name
                                {
                                    object[] ParamaterList =
                                        new object[colliderMethod.MethodSignature.Count]; //Creates an empty paramater list for the method to use
                                    int i = 0;
                                    colliderMethod.MethodSignature
                                        .Sort(); //Sorts the order of paramaters so they are in the neccecary order
                                    foreach (ZoneMethodParamater Paramater in colliderMethod.MethodSignature)
                                    {
                                        ParamaterList[i] = new System.Object();
                                        switch (colliderMethod.MethodSignature[i].ParamType.ToLower())
                                        {
                                            case "system.string":
                                                ParamaterList[i] = Paramater.RuntimeValueString.ToString();
                                                break;
                                            case "system.int32":
                                                ParamaterList[i] = Paramater.RuntumeValiuInt;
                                                break;
                                            case "system.single":
                                                ParamaterList[i] = Paramater.RuntumeValiuFloat;
                                                break;
                                            case "unityengine.color":
                                                ParamaterList[i] = Paramater.RuntumeValueColor;
                                                break;
                                            case "unityengine.texture":
                                                ParamaterList[i] = Paramater.RuntumeValueTexture;
                                                break;
                                            case "unityengine.texture2d":
                                                ParamaterList[i] = Paramater.RuntumeValueTexture2D;
                                                break;
                                            case "unityengine.audioclip":
                                                ParamaterList[i] = Paramater.RuntumeValueAudioClip;
                                                break;
                                        }

                                        i = i + 1;

                                    }

                                    try //Run through a try as the developer may have setup the method call badly, while this isn't a interrupt the user can see in the console a log about which method it was having trouble with
                                    {
                                        methodName.Invoke(ScriptToRun, ParamaterList);
                                    }
                                    catch (Exception ex)
                                    {
                                        StringBuilder errorMessage =
                                            new StringBuilder(); //Build a error message ready for logging
                                        errorMessage.Append("Failed to Invoke the Method " + methodName.Name +
                                                            " Because the following Exception occcured");
                                        errorMessage.Append("\r\n");
                                        errorMessage.Append(ex.GetType().ToString());
                                        errorMessage.Append("\r\n");
                                        errorMessage.Append(ex.Message.ToString());
                                        Debug.Log(errorMessage.ToString());
                                    }

                                    ParamaterList = null; //Need to reset it for the next in the itteration list

                                }
                            }

                            ScriptToRun = null; //Need to set to null due to the error loop above, got to re-get the parent component
                        }

                    }

                    if (TriggerMode == 0) //i.e. Basic collider method
                    {
                        //Time to check if the collider is a camera or not, if we entered a triggerzon with something else we don't want to cause the exit
                        bool FoundCamera = false;
                        try //Try any child with a camera contained within the passed in gameobject
                        {
                            foreach (var go in Coll.gameObject.GetComponentsInChildren<Camera>())
                            {
                                if (go.tag == "MainCamera") //Looking for a Main camera
                                {
                                    FoundCamera = true;
                                }
                            }
                        }
                        catch
                        {
                        }


                        if (FoundCamera == true)
                        {
                            MasterController.EnterZone(ref this.ZoneConfig);
                            this.ZoneConfig.Triggers_Allowed_Live -= 1;
                        }
                    }

                    if (TriggerMode == 1) //i.e. Targetted collider method
                    {
                        if (Coll == TargetCollider2D)
                        {
                            MasterController.EnterZone(ref this.ZoneConfig);
                            this.ZoneConfig.Triggers_Allowed_Live -= 1;
                        }
                    }
                }
            }
        }

    }

    void OnTriggerExit(Collider Coll) //Calls when a collider box is exited from the box
    {
        if (TriggerMode == 0 || TriggerMode == 1) //Both 0 & 1 are collider based
        {
            if (!IsZoneCollider(Coll.gameObject, Coll == TargetCollider)) return;
            this.ZoneConfig.ZoneStatus = 0;
            this.ZoneConfig.Time_Limit_Live= 0.0f; //Restarts the time limit
            foreach (ZoneMethod colliderMethod in this.ZoneConfig.SelectedMethods) //Loops through every method in the method register
            {


                if (colliderMethod.OnExit)
                {
                    var ScriptToRun = colliderMethod.ParentGameObject.GetComponent(colliderMethod.ParentComponent); //Gets the parent component
                    foreach (var methodName in ScriptToRun.GetType().GetMethods()) //Itterates through all the methods that the target component has
                    {
                        if (methodName.Name == colliderMethod.MethodName) //We find a matching method name
                        {
                            object[] ParamaterList = new object[colliderMethod.MethodSignature.Count]; //Creates an empty paramater list for the method to use
                            int i = 0;
                            colliderMethod.MethodSignature.Sort(); //Sorts the order of paramaters so they are in the neccecary order
                            foreach (ZoneMethodParamater Paramater in colliderMethod.MethodSignature)
                            {
                                ParamaterList[i] = new System.Object();
                                switch (colliderMethod.MethodSignature[i].ParamType.ToLower())
                                {
                                    case "system.string":
                                        ParamaterList[i] = Paramater.RuntimeValueString.ToString();
                                        break;
                                    case "system.int32":
                                        ParamaterList[i] = Paramater.RuntumeValiuInt;
                                        break;
                                    case "system.single":
                                        ParamaterList[i] = Paramater.RuntumeValiuFloat;
                                        break;
                                    case "unityengine.color":
                                        ParamaterList[i] = Paramater.RuntumeValueColor;
                                        break;
                                    case "unityengine.texture":
                                        ParamaterList[i] = Paramater.RuntumeValueTexture;
                                        break;
                                    case "unityengine.texture2d":
                                        ParamaterList[i] = Paramater.RuntumeValueTexture2D;
                                        break;
                                    case "unityengine.audioclip":
                                        ParamaterList[i] = Paramater.RuntumeValueAudioClip;
                                        break;
                                }

                                i = i + 1;

                            }

                            try //Run through a try as the developer may have setup the method call badly, while this isn't a interrupt the user can see in the console a log about which method it was having trouble with
                            {
                                methodName.Invoke(ScriptToRun, ParamaterList);
                            }
                            catch (Exception ex)
                            {
                                StringBuilder errorMessage = new StringBuilder(); //Build a error message ready for logging
                                errorMessage.Append("Failed to Invoke the Method " + methodName.Name +
                                                    " Because the following Exception occcured");
                                errorMessage.Append("\r\n");
                                errorMessage.Append(ex.GetType().ToString());
                                errorMessage.Append("\r\n");
                                errorMessage.Append(ex.Message.ToString());
                                Debug.Log(errorMessage.ToString());
                            }

                            ParamaterList = null; //Need to reset it for the next in the itteration list

                        }
                    }

                    ScriptToRun = null; //Need to set to null due to the error loop above, got to re-get the parent component
                }

            }
            if (TriggerMode == 0) //i.e. Basic 3D collider method
            {
                //Time to check if the collider is a camera or not, if we entered a triggerzon with something else we don't want to cause the exit
                bool FoundCamera = false;
                try //Try any child with a camera contained within the passed in gameobject
                {
                    foreach (var go in Coll.gameObject.GetComponentsInChildren<Camera>())
                    {
                        if (go.tag == "MainCamera") //Looking for a Main camera
                        {
                            FoundCamera = true;
                        }
                    }
                }
                catch
                {
                }


                if (FoundCamera == true)
                {
                    if (ForceExit != true)
                    {
                        MasterController.ExitZone();
                    }
                    else
                    {
                        ForceExit = false;
                    }
                }
            }
            if (TriggerMode == 1) //i.e. Targetted 3D collider method
            {
                if (Coll == TargetCollider)
                {
                    if (ForceExit != true)
                    {
                        MasterController.ExitZone();
                    }
                    else
                    {
                        ForceExit = false;
                    }
                }
            }
        }

    }

    void OnTriggerExit2D(Collider2D Coll) //Calls when a collider box is exited from the box
    {
        if (IVC04)
        {
            if (TriggerMode == 0 || TriggerMode == 1) //Both 0 & 1 are collider based
            {
                if (!IsZoneCollider(Coll.gameObject, Coll == TargetCollider2D)) return;
                this.ZoneConfig.ZoneStatus = 0;
                this.ZoneConfig.Time_Limit_Live =
                    0.0f; //Restarts the time limit
                foreach (ZoneMethod colliderMethod in this.ZoneConfig.SelectedMethods
                ) //Loops through every method in the method register
                {


                    if (colliderMethod.OnExit)
                    {
                        var ScriptToRun =
                            colliderMethod.ParentGameObject.GetComponent(colliderMethod.ParentComponent);
                        foreach (var methodName in ScriptToRun.GetType()
                            .GetMethods()) //Itterates through all the methods that the target component has
                        {
                            if (methodName.Name == colliderMethod.MethodName) //We find a matching method name
                            {
                                object[] ParamaterList =
                                    new object[colliderMethod.MethodSignature
                                        .Count]; //Creates an empty paramater list for the method to use
                                int i = 0;
                                colliderMethod.MethodSignature.Sort(); //Sorts the order of paramaters so they are in the neccecary order
                                foreach (ZoneMethodParamater Paramater in colliderMethod.MethodSignature)
                                {
                                    ParamaterList[i] = new System.Object();
                                    switch (colliderMethod.MethodSignature[i].ParamType.ToLower())
                                    {
                                        case "system.string":
                                            ParamaterList[i] = Paramater.RuntimeValueString.ToString();
                                            break;
                                        case "system.int32":
                                            ParamaterList[i] = Paramater.RuntumeValiuInt;
                                            break;
                                        case "system.single":
                                            ParamaterList[i] = Paramater.RuntumeValiuFloat;
                                            break;
                                        case "unityengine.color":
                                            ParamaterList[i] = Paramater.RuntumeValueColor;
                                            break;
                                        case "unityengine.texture":
                                            ParamaterList[i] = Paramater.RuntumeValueTexture;
                                            break;
                                        case "unityengine.texture2d":
                                            ParamaterList[i] = Paramater.RuntumeValueTexture2D;
                                            break;
                                        case "unityengine.audioclip":
                                            ParamaterList[i] = Paramater.RuntumeValueAudioClip;
                                            break;
                                    }

                                    i = i + 1;

                                }

                                try //Run through a try as the developer may have setup the method call badly, while this isn't a interrupt the user can see in the console a log about which method it was having trouble with
                                {
                                    methodName.Invoke(ScriptToRun, ParamaterList);
                                }
                                catch (Exception ex)
                                {
                                    StringBuilder errorMessage = new StringBuilder(); //Build a error message ready for logging
                                    errorMessage.Append("Failed to Invoke the Method " + methodName.Name +
                                                        " Because the following Exception occcured");
                                    errorMessage.Append("\r\n");
                                    errorMessage.Append(ex.GetType().ToString());
                                    errorMessage.Append("\r\n");
                                    errorMessage.Append(ex.Message.ToString());
                                    Debug.Log(errorMessage.ToString());
                                }

                                ParamaterList = null; //Need to reset it for the next in the itteration list

                            }
                        }

                        ScriptToRun = null; //Need to set to null due to the error loop above, got to re-get the parent component
                    }

                }

                if (TriggerMode == 0) //i.e. Basic collider method
                {
                    //Time to check if the collider is a camera or not, if we entered a triggerzon with something else we don't want to cause the exit
                    bool FoundCamera = false;
                    try //Try any child with a camera contained within the passed in gameobject
                    {
                        foreach (var go in Coll.gameObject.GetComponentsInChildren<Camera>())
                        {
                            if (go.tag == "MainCamera") //Looking for a Main camera
                            {
                                FoundCamera = true;
                            }
                        }
                    }
                    catch
                    {
                    }


                    if (FoundCamera == true)
                    {
                        if (ForceExit != true)
                        {
                            MasterController.ExitZone();
                        }
                        else
                        {
                            ForceExit = false;
                        }
                    }
                }

                if (TriggerMode == 1) //i.e. Targetted collider method
                {
                    if (Coll == TargetCollider2D)
                    {
                        if (ForceExit != true)
                        {
                            MasterController.ExitZone();
                        }
                        else
                        {
                            ForceExit = false;
                        }
                    }
                }
            }
        }

    }

}
