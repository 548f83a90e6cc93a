/*
 * Drives a horizontal compass bar by deciding which target icons should exist and where they sit.
 * Targets are the four cardinal directions, areas not hidden from the compass, the tracked quest
 * or its in-progress side quests, and a tagged map position. Icons are not built here: requests go
 * out through the create, update and destroy delegates, and the handlers behind them own the icon
 * objects. Quest targets are kept current through quest data events between RegisterEvents and
 * UnRegisterEvents. Each EnterEvent call checks what is in range against iconList, raises the
 * matching requests, then places every icon on the bar by its angle from the camera's forward
 * direction.
 */
using System;
using System.Collections.Generic;
using Fenratro;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using Fenratro.UI;
using System.Linq;

public class CompassController
{
    /// <summary>
    /// The enum member names become the icon ids ("E", "W", "S", "N") through ToString in
    /// LoadDirections.
    /// </summary>
    private enum Direction
    {
        E,W,S,N
    }

    /// <summary>
    /// The property exposes the same list that EnterEvent and DisplayIcon search, so assigning a
    /// new list changes which icons they treat as existing.
    /// </summary>
    public List<WgIndicatorIcon> IconList { get => iconList; set => iconList = value; }

    private Transform playerCamera;
    private GameObject iconParent;
    private List<QuestItem> questList = new List<QuestItem>();
    private List<AreaItem> areaList = new List<AreaItem>();
    private float maxAreaDistance;
    private float maxQuestDistance;
    private float lookAngle;
    /// <summary>
    /// An empty QuestItem stands in until LoadTrackQuest finds a tracked quest id, so the field is
    /// not null before then.
    /// </summary>
    private QuestItem trackedQuest = new QuestItem();
    /// <summary>
    /// The value is read once, in the constructor. When it is false, quest loading and every quest
    /// event handler return early, so questList stays empty.
    /// </summary>
    private bool showQuestIcons;

    /// <summary>
    /// EnterEvent overwrites this from play data and counts a position as visible only when both x
    /// and y are below 5000.
    /// </summary>
    private Vector3 taggedPosition = new Vector3(5000, 5000);
    private List<WgIndicatorIcon> iconList = new List<WgIndicatorIcon>();
    private Vector3 preTaggedPosition;

    /// <summary>
    /// These delegates are the only path by which icons are created, moved or removed. A null
    /// delegate silently skips the request because every call uses ?.Invoke.
    /// </summary>
    public Action<TargetType, string, string,Vector3> createIconEvent;
    public Action<string,Vector3> updateIconEvent;
    public Action<string> destroyIconByIdEvent;
    public Action<WgIndicatorIcon> destroyIconEvent;
    public Action<string, bool> SetIconOnlyImage;

    private StringTableController stringTableController;

    public CompassController(Transform camera, GameObject iconParent,StringTableController controller)
    {
        this.playerCamera = camera;
        this.iconParent = iconParent;
        lookAngle = GameConfig.UICompassAngle;
        maxAreaDistance = GameConfig.UICompassAreaMax;
        maxQuestDistance = GameConfig.UICompassQuestMax;
        this.showQuestIcons = Game.Setting.MapQuestIcon;

        stringTableController = controller;

        // Passing true also collects inactive children, so icons already under the parent count as
        // existing before the first EnterEvent.
        iconList = iconParent.GetComponentsInChildren<WgIndicatorIcon>(true).ToList();
        LoadAreaInfo();
        LoadTrackQuest();
        taggedPosition = Game.PlayData.TaggedPosition;
        // Subscriptions start here and stay until UnRegisterEvents runs, which also removes quest
        // icons.
        RegisterEvents();
    }

    public void LoadDirections()
    {
        // Each point lies a million units out along one axis, so the direction from the camera to
        // it stays close to that world axis wherever the player stands.
        var directions = new Dictionary<Direction, Vector3>();
        directions.Add(Direction.E, new Vector3(1000000,0,0));
        directions.Add(Direction.W, new Vector3(-1000000,0,0));
        directions.Add(Direction.S, new Vector3(0,0,-1000000));
        directions.Add(Direction.N, new Vector3(0 ,0, 1000000));

        foreach (var item in directions)
        {
            string id = item.Key.ToString();
            string name=string.Empty;
            switch (item.Key)
            {
                case Direction.E:
                    name = stringTableController.GetValue("UICompassDirection1");//"東";
                    break;
                case Direction.W:
                    name = stringTableController.GetValue("UICompassDirection2");//"西";
                    break;
                case Direction.S:
                    name = stringTableController.GetValue("UICompassDirection3");//"南";
                    break;
                case Direction.N:
                    name = stringTableController.GetValue("UICompassDirection4");//"北";
                    break;
            }
            Vector3 location = item.Value;
            // The id is the enum name and the label comes from the string table key chosen above.
            // Each call to this method requests all four direction icons again.
            createIconEvent?.Invoke(TargetType.Direction, id, name, location);
        }
    }
    private void LoadAreaInfo()
    {
        foreach (var item in Game.Data.Get<AreaItem>())
        {
            // Only areas not flagged IsHideInCompass go into areaList, so hidden areas can never
            // get an icon or be found by GetAreaSize or GetAreaIconSprite.
            if (!item.Value.IsHideInCompass)
            {
                areaList.Add(item.Value);
            }
        }
    }
    private bool IsAreaVisited(string areaId)
    {
        var name = $"Area_{areaId}";
        // An area counts as visited only when its blackboard entry "Area_<id>" equals exactly 1.
        return Game.Blackboard.GetEntry<int>(name) == 1;
    }
    private void LoadTrackQuest()
    {
        if (!showQuestIcons)
        {
            return;
        }
        var id = Game.PlayData.Quest.TrackedQuestID;
        if (!id.IsNullOrEmpty())
        {

            trackedQuest = Game.Data.Get<QuestItem>(id);
            // A quest with side quests contributes only those side quests that are InProgress and
            // have a nonzero Position. Otherwise the quest itself is added, unless its Position is
            // zero.
            if (trackedQuest.SideQuests != null)
            {
                foreach (var item in trackedQuest.SideQuests)
                {
                    if (item.CurrentType != QuestState.InProgress)
                    {
                        continue;
                    }
                    if (item.Position != Vector3.zero)
                    {
                        questList.Add(item);
                    }
                }
            }
            else
            {
                if (trackedQuest.Position == Vector3.zero)
                {
                    return;
                }
                questList.Add(trackedQuest);
            }
        }
    }

    public void RegisterEvents()
    {
        Game.PlayData.Quest.InProgressQuest.ItemAdded += OnQuestAdded;
        Game.PlayData.Quest.InProgressQuest.ItemRemoved += OnQuestRemove;
        Game.PlayData.Quest.PropertyChanged += Quest_PropertyChanged;
    }
    public void UnRegisterEvents()
    {
        // Quest icons are destroyed before unsubscribing, so no quest marker remains once events
        // are detached.
        RemoveAllQuestIcom();
        Game.PlayData.Quest.InProgressQuest.ItemAdded -= OnQuestAdded;
        Game.PlayData.Quest.InProgressQuest.ItemRemoved -= OnQuestRemove;
        Game.PlayData.Quest.PropertyChanged -= Quest_PropertyChanged;
    }

    private void RemoveAllQuestIcom()
    {
        // Only icons whose targetType is Quest are selected. Each one is destroyed through its
        // iconId.
        var icons = iconList.FindAll(x => x.targetType == TargetType.Quest);
        if (icons.Count <= 0)
        {
            return;
        }
        foreach (var item in icons)
        {
            if (item.targetType == TargetType.Quest)
            {
                destroyIconByIdEvent?.Invoke(item.iconId);
            }
        }
    }

    private void Quest_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (!showQuestIcons)
        {
            return;
        }
        // Only a change to TrackedQuestID matters. All quest icons and the quest list are cleared
        // first, then rebuilt from the new tracked quest with the same rules as LoadTrackQuest. An
        // empty id leaves both empty.
        if (sender is QuestData quest && e.PropertyName.Equals("TrackedQuestID"))
        {
            RemoveAllQuestIcom();
            questList.Clear();
            if (quest.TrackedQuestID.IsNullOrEmpty())
            {
                return;
            }
            var trackId = Game.Data.Get<QuestItem>(quest.TrackedQuestID);
            if (trackId.SideQuests == null)
            {
                if (trackId.Position != Vector3.zero)
                {
                    questList.Add(trackId);
                }
                return;
            }
            foreach (var item in trackId.SideQuests)
            {
                if (item.CurrentType != QuestState.InProgress)
                {
                    continue;
                }
                if (item.Position != Vector3.zero)
                {
                    questList.Add(item);
                }
            }
        }
    }

    private void OnQuestAdded(object sender, EventBasedList<string>.ItemChangeEventArgs e)
    {
        if (!showQuestIcons)
        {
            return;
        }
        foreach (var item in e.Items)
        {
            var quest = Game.Data.Get<QuestItem>(item);
            // An added quest is kept only when it is a side quest of the currently tracked quest
            // and has a nonzero Position.
            if(quest.Type == QuestType.Side && quest.Parent.Id == Game.PlayData.Quest.TrackedQuestID && quest.Position != Vector3.zero)
            {
                questList.Add(quest);
            }
        }
    }
    private void OnQuestRemove(object sender, EventBasedList<string>.ItemChangeEventArgs e)
    {
        if (!showQuestIcons)
        {
            return;
        }
        foreach (var item in e.Items)
        {
            var quest = Game.Data.Get<QuestItem>(item);
            if (quest.Type == QuestType.Side && quest.Parent.Id == Game.PlayData.Quest.TrackedQuestID && quest.Position != Vector3.zero)
            {
                // The icon is destroyed by quest Id and the quest is removed from questList, so
                // the next EnterEvent will not create it again.
                destroyIconByIdEvent?.Invoke(quest.Id);
                questList.Remove(quest);
            }
        }
    }

    public void EnterEvent()
    {
        foreach (var area in areaList)
        {
            // An area icon is created when the area moves into the look range and no icon with its
            // id exists. It is destroyed when the area leaves the range and an icon exists.
            // Visited areas get false and unvisited areas get true in SetIconOnlyImage.
            var b = IsAreaInView(area.Position,playerCamera, area.Size, maxAreaDistance);
            var icon = iconList.Find(x => x.iconId == area.Id);
            if(b && icon == null)
            {
                var visited = IsAreaVisited(area.Id);
                createIconEvent?.Invoke(TargetType.Area, area.Id, area.Name, area.Position);
                if (visited)
                {
                    SetIconOnlyImage?.Invoke(area.Id,false);
                }
                else
                {
                    SetIconOnlyImage?.Invoke(area.Id, true);
                }
                    
            }
            if (!b && icon != null)
                destroyIconByIdEvent?.Invoke(area.Id);
        }

        foreach (var quest in questList)
        {
            var b = IsTargetInView(quest.Position,playerCamera, maxQuestDistance);
            // An existing quest icon is matched by iconName against the quest's Name, while
            // creation and destruction use quest.Id.
            var icon = iconList.Find(x => x.iconName == quest.Name);
            if (b && icon == null)
                createIconEvent?.Invoke(TargetType.Quest, quest.Id, quest.Name, quest.Position);
            if (!b && icon != null)
                destroyIconByIdEvent?.Invoke(quest.Id);
        }

        taggedPosition = Game.PlayData.TaggedPosition;
        // The tagged icon is created when the position first becomes visible. After that, the
        // update request is sent only when the position differs from preTaggedPosition, so an
        // unchanged tag raises no update.
        var visible = taggedPosition.x < 5000 && taggedPosition.y < 5000;
        var taggedIcon = IconList.Find(x => x.targetType == TargetType.Tagged);
        if (visible && taggedIcon == null)
        {
            preTaggedPosition = taggedPosition;
            createIconEvent?.Invoke(TargetType.Tagged, "tag", "tagged", taggedPosition);
        }
        if (visible && taggedIcon != null)
        {
            if (taggedPosition != preTaggedPosition)
            {
                taggedIcon.location = taggedPosition;
                preTaggedPosition = taggedPosition;
                updateIconEvent?.Invoke("tag", taggedPosition);
            }
        }
        if (!visible && taggedIcon != null)
        {
            destroyIconByIdEvent?.Invoke("tag");
        }

        // Positioning runs last, after the create and destroy requests for this call.
        DisplayIcon();
    }

    private void DisplayIcon()
    {
        foreach (var icon in iconList)
        {
            var orientationLeft = false;
            var angular = GetTargetAngular(icon.location,playerCamera,out orientationLeft);
            var r1 = AngularToBar(angular, orientationLeft);
            // The bar width is read again for every icon, so a resized bar takes effect on the
            // next call.
            var barWidth = iconParent.GetComponent<RectTransform>().rect.width;
            var r2 = ToBarValue(r1, barWidth);
            if (icon.targetType == TargetType.Direction)
            {
                // Direction icons sit 45 units higher than other icons and report a fixed distance
                // of 1000000. All other icons get their ground distance from the camera.
                icon.transform.localPosition =
                    new Vector3(r2, 45,0);
                icon.Distance = 1000000;
            }
            else
            {
                icon.transform.localPosition =
                    new Vector3(r2, 0, 0);
                icon.Distance = GetTargetDistance(icon.location,playerCamera, 0);
            }
            
        }
    }

    public bool IsAreaInView2(Vector3 target,Transform camera,Vector3 areaSize,float lookDistance)
    {
        //以球型碰撞計算
        float distance = (target - camera.position).magnitude;
        // This test is spherical: the target counts as in view when the camera is outside half the
        // area's diagonal but within that radius plus lookDistance.
        float areaRadius = (areaSize.magnitude) / 2;
        float lookArea = areaRadius + lookDistance;
        return (distance >= areaRadius && distance <= lookArea);
    }

    public bool IsAreaInView(Vector3 target, Transform camera, Vector3 areaSize, float lookDistance)
    {
        //以箱型碰撞計算

        float offestX = Mathf.Abs(target.x - camera.position.x);
        float offestZ = Mathf.Abs(target.z - camera.position.z);
        float AreaRadiusX = areaSize.x * 0.5f;
        float AreaRadiusZ = areaSize.z * 0.5f;
        float lookAreaX = AreaRadiusX + lookDistance;
        float lookAreaZ = AreaRadiusZ + lookDistance;

        // This test is box-shaped on the XZ plane. Example: with size.x = 200, size.z = 200 and
        // lookDistance = 100, the inner half-width is 100 and the outer is 200. An offset of (150,
        // 50) passes on X. An offset of (0, 0) fails both checks, so standing inside the area
        // shows no icon.
        var isXAxisIncious = offestX >= AreaRadiusX && offestX <= lookAreaX && offestZ <= lookAreaZ;
        var isZAxisIncious = offestZ >= AreaRadiusZ && offestZ <= lookAreaZ && offestX <= lookAreaX;

        return isXAxisIncious || isZAxisIncious;

    }    

    public bool IsTargetInView(Vector3 target,Transform camera,float maxDistance)
    {
        Vector2 taget = new Vector2(target.x, target.z);
        Vector2 camP = new Vector2(camera.position.x, camera.position.z);
        // Height is ignored. Only the XZ distance is compared, inclusively, against maxDistance.
        float distance = (taget - camP).magnitude;
        return distance <= maxDistance;
    }

    public int GetTargetDistance(Vector3 target,Transform camera,float areaSize)
    {
        Vector2 taget = new Vector2(target.x, target.z);
        Vector2 camP = new Vector2(camera.position.x, camera.position.z);
        // Convert.ToInt32 rounds half to even, so 2.5 becomes 2. The areaSize is then truncated
        // and subtracted. DisplayIcon passes 0.
        var distance = Convert.ToInt32(Vector2.Distance(taget, camP));
        return distance - (int)areaSize;
    }

    public float GetAreaSize(string areaId)
    {
        var a = areaList.Find(x => x.Id == areaId);
        // Returns the XZ diagonal of the area. A 30 by 40 area gives 50. The areaId must belong to
        // an area in areaList, or a is null.
        Vector2 v = new Vector2(a.Size.x, a.Size.z);
        return v.magnitude;
    }

    private float GetTargetAngular(Vector3 target,Transform camera,out bool leftOrientation)
    {
        //取得targert與camera的向量
        Vector3 tagetAngular = target - camera.position;
        // Both vectors are flattened to the XZ plane, so the angle ranges from 0 to 180 and
        // ignores camera pitch.
        tagetAngular = new Vector3(tagetAngular.x,0,tagetAngular.z).normalized;
        //取得camera forward向量
        Vector3 cameraAngular = new Vector3(camera.forward.x, 0,camera.forward.z);
        //取得夾角
        var x = Vector3.Angle(tagetAngular, cameraAngular);
        bool left = false;
        // The side is worked out only when the angle is at most 60 degrees. Beyond that,
        // leftOrientation stays false and the icon is placed on the right side.
        if (x <= 60)
        {
            //取得角度方向
            var a = Vector3.Cross(cameraAngular, tagetAngular);
            if (a.y < 0)
            {
                left = true;
            }
            if (a.y > 0)
            {
                left = false;
            }
        }
        leftOrientation = left;
        return x;
    }
    private float AngularToBar(float angular,bool left)
    {
        if (!left)
        {
            // The angle maps to a 0–100 bar scale centred on 50 at 0.83 per degree. For example,
            // 30 degrees right gives 74.9 and 30 degrees left gives 25.1. At 60 degrees the result
            // reaches about 0.2 or 99.8.
            return 50 + angular * 0.83f;
        }
        else
        {
            return 50 - angular * 0.83f;
        }
    }
    private float ToBarValue(float value,float barWidth)
    {
        // Converts the 0–100 value to local x. With barWidth 1000, the centre value 50 gives 0 and
        // 74.9 gives 249.
        return (value * (barWidth * 0.01f)) - 500;
    }

    public Sprite GetAreaIconSprite(string areaId,Sprite[] sprites)
    {
        var a = areaList.Find(x => x.Id == areaId);
        var result = new Sprite();
        // The sprites array must hold at least four entries, in the order Town, Village, Bastille,
        // Cave. Any other area type returns the Sprite created above. The areaId must be in
        // areaList.
        switch (a.Type)
        {
            case AreaType.Town:
                result = sprites[0];
                break;
            case AreaType.Village:
                result = sprites[1];
                break;
            case AreaType.Bastille:
                result = sprites[2];
                break;
            case AreaType.Cave:
                result = sprites[3];
                break;
        }

        return result;
    }

    public DateTime GetCurrentTime()
    {
        // The current game time is returned directly from Game.Time.
        return Game.Time.CurrentTime;
    }
}
