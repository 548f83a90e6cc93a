/*
 * Runs a compass overlay. Show creates a CompassController and hands it callbacks that create,
 * move, relabel and destroy WgIndicatorIcon children under iconsParent. It also starts a clock
 * label that refreshes on each Game.Time.OnMinute. The form keeps iconList as its record of live
 * icons and passes it back to the controller after every add or remove. Each frame, Update calls
 * the controller's EnterEvent and restacks marker icons by distance. Hide must pair with Show,
 * because it drops the minute subscription and the controller's event registrations.
 */
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;
using Fenratro.Utility;
using System.Collections.Generic;

namespace Fenratro.UI
{
    public class UICompass : UIForm
    {

        [SerializeField, DisplayName("時間文字")]
        Text TimeText;

        [SerializeField]
        private GameObject iconsParent = null;

        [SerializeField]
        WgIndicatorIcon wgIndicatorIcon = null;

        [SerializeField]
        Sprite[] sprites = null;

        Transform playerCamera;

        CompassController compassController;

        StringTableController stringTableController;

        List<WgIndicatorIcon> iconList = new List<WgIndicatorIcon>();

        /// <summary>
        /// Starting local position given to Direction icons in CreateIcon; other icon types stay
        /// where Instantiate placed them under iconsParent.
        /// </summary>
        Vector3 defalutPosition = new Vector3(2000, 2000, 20);

        public override void Show()
        {
            base.Show();       
           
            playerCamera = Game.CameraController.transform;
            Game.Time.OnMinute += LoadCurrentTime;

            stringTableController = new StringTableController();

            compassController = new CompassController(playerCamera, iconsParent, stringTableController);
            // Keep these assignments ahead of LoadDirections and the first time refresh, since any
            // callback the controller raises from then on needs them in place.
            compassController.createIconEvent = CreateIcon;
            compassController.updateIconEvent = UpdateIcon;
            // The two destroy delegates bind to different DestroyIcon overloads, chosen by each
            // delegate's parameter type.
            compassController.destroyIconEvent = DestroyIcon;
            compassController.destroyIconByIdEvent = DestroyIcon;
            compassController.SetIconOnlyImage = SetIconDetails;

            compassController.LoadDirections();
            LoadCurrentTime();
        }

        public override void Hide()
        {
            Game.Time.OnMinute -= LoadCurrentTime;
            compassController.UnRegisterEvents();
            base.Hide();
        }

        void CreateIcon(TargetType type, string id, string iconName, Vector3 position)
        {
            // An id already in iconList is ignored, so repeated create requests for one target
            // leave a single icon.
            if (IconExists(id))
                return;

            WgIndicatorIcon icon = Instantiate(wgIndicatorIcon, iconsParent.transform);
            Sprite currentSprite = new Sprite();

            // Area sprites come from the controller by id. Quest, Store, BlackSmith and Tagged use
            // fixed slots 4 to 7 of sprites, so the array needs at least eight entries. Direction
            // icons get no sprite.
            switch (type)
            {
                case TargetType.Area:
                    currentSprite = compassController.GetAreaIconSprite(id, sprites);
                    break;
                case TargetType.Quest:
                    currentSprite = sprites[4];
                    break;
                case TargetType.Store:
                    currentSprite = sprites[5];
                    break;
                case TargetType.BlackSmith:
                    currentSprite = sprites[6];
                    break;
                case TargetType.Tagged:
                    currentSprite = sprites[7];
                    break;
                case TargetType.Direction:
                    currentSprite = null;
                    break;
            }
            if (type != TargetType.Direction)
            {
                icon.Ini(type, id, iconName, position, currentSprite);
                icon.SetFontSize(16);
                icon.SetImageActive(true);
                icon.SetDistanceActive(true);

                // Names are hidden for Quest and Tagged markers and shown for the other
                // non-direction types.
                bool isNameActive = !((type == TargetType.Quest) || (type == TargetType.Tagged));
                icon.SetNameActive(isNameActive);
            }
            else
            {
                // Direction icons show only their name text, in a larger font, with the image and
                // distance hidden.
                icon.Ini(type, id, iconName, position, currentSprite);
                icon.SetFontSize(19);
                icon.SetImageActive(false);
                icon.SetDistanceActive(false);
                icon.transform.localPosition = defalutPosition;
            }
            icon.SetIconActive(true);
            iconList.Add(icon);
            // The controller is handed iconList after every add and remove so it works from the
            // current set of icons.
            compassController.IconList = iconList;
        }

        void SetIconDetails(string id, bool onlyImage)
        {
            // Searches all children, inactive ones included, and acts on the first icon with a
            // matching id; an unknown id does nothing here.
            var icon = iconsParent.GetComponentsInChildren<WgIndicatorIcon>(true).Where(x => x.iconId == id).FirstOrDefault();
            if (icon == null) return;
            icon.SetNameActive(!onlyImage);
        }

        void UpdateIcon(string id, Vector3 location)
        {
            var icon = iconsParent.GetComponentsInChildren<WgIndicatorIcon>(true).Where(x => x.iconId == id).FirstOrDefault();
            if (icon == null) return;
            // Only stores the new world location on the icon; nothing on screen changes in this
            // method.
            icon.location = location;
        }

        void DestroyIcon(string id)
        {
            var icon = iconsParent.GetComponentsInChildren<WgIndicatorIcon>(true).Where(x => x.iconId == id).FirstOrDefault();
            DestroyIcon(icon);
        }

        void DestroyIcon(WgIndicatorIcon icon)
        {
            // Takes the icon out of iconList and re-hands the list to the controller before
            // destroying its GameObject.
            iconList.Remove(icon);
            compassController.IconList = iconList;
            Destroy(icon.gameObject);
        }

        bool IconExists(string iconId) => iconList.Exists(x => x.iconId == iconId);

        public override void Close()
        {
            base.Close();
        }

        private void Update()
        {
            // Null-conditional because Update can run before Show has built the controller.
            compassController?.EnterEvent();

            // Sorts non-direction icons by descending Distance and moves each to last sibling in
            // turn, so the nearest ends last and draws on top. For example, distances 30, 10, 50
            // end up ordered 50, 30, 10.
            if (iconList.Count > 4)//三個固定方向的圖示
            {
                iconList.Where(x => x.targetType != TargetType.Direction)
                        .OrderByDescending(x => x.Distance)
                        .ForEach(y => y.transform.SetAsLastSibling());
            }
        }

        void LoadCurrentTime()
        {
            DateTime currentTime = compassController.GetCurrentTime();
            // Formats hours and minutes with two digits each, so 9:05 shows as 09:05.
            TimeText.text = currentTime.Hour.ToString("00") + ":" + currentTime.Minute.ToString("00");
        }

        public void SetTimeEnable(bool enable) => TimeText.gameObject.SetActive(enable);
    } 
}
