/*
 * Drives a character-editor screen whose three tab panels are bound, by list position, to the
 * Appearance, Wear and Morph members of a UIAppearanceController. Awake creates the controller and
 * subscribes this view's methods to its events, so the controller builds and fills widgets through
 * callbacks that address them by index. Widgets are instantiated from named prefabs into per-panel
 * lists, and their position in a list is that index. Switching tabs rebinds the shared save, load,
 * reset, id and description controls to the chosen tab's controller actions. Scrolling and
 * dragging over this object zoom or pan the main camera, or rotate the model through the
 * controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Fenratro.UI
{
    public class UIAppearance : MonoBehaviour, IScrollHandler, IDragHandler
    {
        /// <summary>
        /// Widgets created in contentAppearance, in creation order; the controller refers to them
        /// by that index, and each setter casts the entry to the widget type it expects.
        /// </summary>
        private List<WgBase> appearances = new List<WgBase>();
        /// <summary>
        /// Pooled buttons for the load list, reused across SetLoadView calls; surplus ones are
        /// hidden rather than destroyed.
        /// </summary>
        private List<Button> loads = new List<Button>();
        private List<WgOptions> wears = new List<WgOptions>();
        private List<Toggle> beards = new List<Toggle>();
        /// <summary>
        /// One entry per morph group, holding the group header and the sliders parented under it.
        /// </summary>
        private List<MorphUI> morphs = new List<MorphUI>();

        #region 基础属性
        /// <summary>
        /// Searched by GameObject name in _CreateUIWidget; the first prefab whose name matches is
        /// used.
        /// </summary>
        [SerializeField] private List<GameObject> prefabs;

        [SerializeField] private UIColorPicker colorPicker;
        [SerializeField] private Button colorHide;
        [SerializeField] private GameObject optionsGroup;
        /// <summary>
        /// Each button's GameObject name becomes controller.Part when it is selected.
        /// </summary>
        [SerializeField] private List<Button> colorTabs;
        /// <summary>
        /// Each button's name, prefixed with "_", becomes controller.InputName when it is selected.
        /// </summary>
        [SerializeField] private List<Button> colorOptions;
        [SerializeField] private WgSlider opacity;

        [SerializeField] private Button btnSave;
        [SerializeField] private Button btnLoad;
        [SerializeField] private Button btnReset;
        [SerializeField] private Button btnSaveAppaerance;

        /// <summary>
        /// The id and desc fields' parent rows are moved into whichever panel the active tab uses.
        /// </summary>
        [SerializeField] private InputField id;
        [SerializeField] private InputField desc;

        /// <summary>
        /// Order matters: positions 0, 1 and 2 select the appearance, wear and morph bindings in
        /// BtnStateOnClick, and Awake selects position 0, so the list needs at least one entry.
        /// </summary>
        [SerializeField] private List<TabControlEntry> tabControls;

        [SerializeField] private GameObject load;
        [SerializeField] private Button loadHide;

        #endregion

        #region 面板UI

        [SerializeField] private RectTransform contentAppearance;

        [SerializeField] private RectTransform contentLoad;

        [SerializeField] private RectTransform contentWear;

        [SerializeField] private RectTransform contentBeard;

        [SerializeField] private RectTransform contentMorph;
        #endregion

        #region overlay面板
        /// <summary>
        /// Receives the id and description rows for the morph tab, while the groups themselves are
        /// built in contentMorph.
        /// </summary>
        [SerializeField] private RectTransform contentMorphBase;
        #endregion
        [SerializeField] private List<InputField> colorsField;

        /// <summary>
        /// Ending an edit here runs the search action of whichever tab is active.
        /// </summary>
        [SerializeField] private InputField loadField;

        private Camera mainCamera;
        private UIAppearanceController controller;

        /// <summary>
        /// Every controller event is subscribed before controller.Init(), so any callback raised
        /// during initialization reaches this view; the first tab is selected last so the shared
        /// buttons are bound from the start.
        /// </summary>
        private void Awake()
        {
            // Sets a global shader flag for the lifetime of this screen; OnDestroy sets it back to
            // 0.
            Shader.SetGlobalInt("_DisableDithering", 1);

            mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
            // Places the camera 1.7 up and 2 along local z, turned 180 degrees to face back toward
            // the origin and pitched 20 degrees down.
            mainCamera.transform.localPosition = new Vector3(0, 1.7f, 2f);
            mainCamera.transform.localRotation = Quaternion.Euler(20f, 180f, 0);

            controller = new UIAppearanceController();

            controller.SetIdValue += SetIdValue;
            controller.SetDescValue += SetDescValue;
            controller.SetColorField += SetColorField;

            foreach (var item in tabControls)
            {
                // Each lambda captures its own tab, because a C# foreach variable is fresh on
                // every iteration.
                item.Tab.onClick.AddListener(() =>
                {
                    BtnStateOnClick(item);
                });
            }

            controller.SetLoadView += SetLoadView;
            loadHide.onClick.AddListener(() =>
            {
                load.SetActive(false);
            });

            controller.CreateAppearanceView += CreateAppearanceView;
            controller.SetAppearanceTitleText += SetAppearanceTitleText;

            controller.SetWgOptions += SetWgOptions;
            controller.SetWgOptionsValue += SetWgOptionsValue;
            controller.SetWgSliderValue += SetWgSliderValue;
            controller.SetWgOptionAction += SetWgOptionAction;
            controller.SetWgSliderAction += SetWgSliderAction;
            controller.SetOptionsMultipleAction += SetOptionsMultipleAction;
            controller.SetWgOptionsHave += SetWgOptionsHave;
            controller.SetWgOptionsNull += SetWgOptionsNull;

            controller.HairColorOnClick += HairColorOnClick;
            controller.PartColorOnClick += PartColorOnClick;
            controller.SetWgButtonAction += SetWgButtonAction;
            controller.SetColorValue += SetColorValue;
            controller.SetOpacityValue += SetOpacityValue;

            // Selecting a color tab marks it selected, writes its name to controller.Part, then
            // refreshes the part color through SelectColorTab.
            foreach (var item in colorTabs)
            {
                item.onClick.AddListener(() =>
                {
                    SelectColorTab(item, colorTabs, () =>
                    {
                        controller.Part = item.name;
                    });
                });
            }
            foreach (var item in colorOptions)
            {
                item.onClick.AddListener(() =>
                {
                    SelectColorTab(item, colorOptions, () =>
                    {
                        controller.InputName = "_" + item.name;
                    });
                });
            }

            colorHide.onClick.AddListener(() =>
            {
                // Hides the picker's parent, which closes the whole color panel, not only the
                // picker.
                colorPicker.transform.parent.gameObject.SetActive(false);
            });
            // Binds opacity changes with ratio 1 and differ 0, where the morph sliders pass 100 as
            // the ratio.
            opacity.SetAction(controller.ChangePartOpacity, 1f, 0f);

            loadField.onEndEdit.AddListener(OnLoadSearch);

            controller.CreateWgBeard += CreateWgBeard;
            controller.SetWgBeardText += SetWgBeardText;
            controller.SetWgBeardAction += SetWgBeardAction;
            controller.SetWgBreadValue += SetWgBreadValue;

            controller.CreateWearView += CreateWearView;
            controller.SetWearTitleText += SetWearTitleText;
            controller.SetWgWearOptions += SetWgWearOptions;
            controller.SetWgWearOptionsValue += SetWgWearOptionsValue;
            controller.SetWgWearOptionAction += SetWgWearOptionAction;

            controller.CreateMorphGroup += CreateMorphGroup;
            controller.CreateMorphControl += CreateMorphControl;
            controller.SetMorphGroupAction += SetMorphGroupAction;
            controller.SetMorphControlAction += SetMorphControlAction;
            controller.SetGroupTitle += SetGroupTitle;
            controller.SetContorolTitle += SetContorolTitle;
            controller.SetControlShow += SetControlShow;
            controller.SetMorphControlValue += SetMorphControlValue;
            controller.ResetControls += ResetControls;

            controller.Init();
            // Binds the shared controls to the first tab before the user clicks anything.
            BtnStateOnClick(tabControls[0]);
        }
        private void OnDestroy()
        {
            Shader.SetGlobalInt("_DisableDithering", 0);
        }

        #region 控制器接口

        private void SetIdValue(string itemId)
        {
            id.text = itemId;
        }
        private void SetDescValue(string itemDesc)
        {
            desc.text = itemDesc;
        }
        private void SetColorField(int index, string str)
        {
            colorsField[index].text = str;
        }

        /// <summary>
        /// The selected tab's button is made non-interactable and its panel shown, while every
        /// other tab gets the reverse. Every listener on the shared buttons and fields is removed
        /// before rebinding, because SetBtnState adds new ones on each switch; without the removal
        /// a single Save click would run the actions of every tab visited so far. A tab not in the
        /// list gets index -1, which matches no case, so the shared controls are left without
        /// listeners.
        /// </summary>
        private void BtnStateOnClick(TabControlEntry selectTab)
        {
            foreach (var item in tabControls)
            {
                bool state = item == selectTab;
                item.Tab.interactable = !state;
                item.Panel.SetActive(state);
            }

            int index = tabControls.IndexOf(selectTab);
            btnLoad.onClick.RemoveAllListeners();
            btnSave.onClick.RemoveAllListeners();
            btnReset.onClick.RemoveAllListeners();
            desc.onValueChanged.RemoveAllListeners();
            id.onValueChanged.RemoveAllListeners();
            switch (index)
            {
                case 0:
                    SetBtnState(controller.AppearanceSave, contentAppearance,
                        controller.ChangeAppearanceId, controller.ChangeAppearanceDesc,
                        controller.AppearanceLoad, controller.AppearanceReset, controller.A_ItmeIdDesc, controller.AppearanceSearch, false);
                    break;
                case 1:
                    SetBtnState(controller.WearSave, contentWear,
                        controller.ChangeWearId, controller.ChangeWearDesc,
                        controller.WearLoad, controller.WearReset, controller.W_ItmeIdDesc, controller.WearSearch, false);
                    break;
                case 2:
                    SetBtnState(controller.MorphSave, contentMorphBase,
                        controller.ChangeMorphId, controller.ChangeMorphDesc,
                        controller.MorphLoad, controller.MorphReset, controller.M_ItmeIdDesc,controller.MorphSearch, false);
                    break;

            }

        }

        /// <summary>
        /// Wires the shared Save, Load and Reset buttons to the given tab actions, moves the id and
        /// description rows into that tab's panel, and loads them from current(). current() must
        /// return at least two items, with the id at [0] and the description at [1].
        /// </summary>
        private void SetBtnState(UnityAction saveOnClick, RectTransform content,
                UnityAction<string> idOnValueChange, UnityAction<string> descOnValueChange,
                UnityAction loadAction, UnityAction resetAction, Func<string[]> current, UnityAction<string> onLoadSearch, bool bShow = true)
        {
            btnSave.onClick.AddListener(() =>
            {
                saveOnClick();
            });
            btnLoad.onClick.AddListener(() =>
            {
                // Load opens the load panel before asking the tab to fill it.
                load.SetActive(true);
                loadAction();
            });
            btnReset.onClick.AddListener(() =>
            {
                resetAction();
            });
            // Kept so that OnLoadSearch, which is bound once in Awake, always reaches the active
            // tab's search.
            loadSearch = onLoadSearch;

            // The field's parent row is moved, so its label moves along with the input.
            desc.transform.parent.SetParent(content);
            desc.transform.parent.SetSiblingIndex(0);
            desc.onValueChanged.AddListener((value) =>
            {
                descOnValueChange(value);

            });

            // Placed at sibling index 0 after the description row, so the id row ends up first and
            // the description row second.
            id.transform.parent.SetParent(content);
            id.transform.parent.SetSiblingIndex(0);
            id.onValueChanged.AddListener((value) =>
            {
                idOnValueChange(value);
            });

            var item = current();
            SetIdValue(item[0]);
            SetDescValue(item[1]);
        }

        /// <summary>
        /// Null until a tab is bound; OnLoadSearch uses ?. so an early edit does nothing.
        /// </summary>
        private UnityAction<string> loadSearch;
        private void OnLoadSearch(string str)
        {
            loadSearch?.Invoke(str);
        }
        #endregion

        #region 方法

        #region load

        private void SetLaodShow(bool isShow)
        {
            load.SetActive(isShow);
        }

        /// <summary>
        /// Grows the button pool to the number of entries and then shows, labels and binds one
        /// button per entry, hiding the rest. Example: 5 entries with 3 pooled buttons creates 2
        /// more; a later call with 2 entries shows buttons 0 and 1 and hides 2 to 4. If a prefab is
        /// missing, the pool stays smaller and only the existing buttons are filled.
        /// </summary>
        private void SetLoadView(List<string> datas, UnityAction<string> onClick)
        {
            int createCount = datas.Count - loads.Count;
            if (createCount > 0)
            {
                for (int i = 0; i < createCount; i++)
                {
                    CreateUIWidget(contentLoad, loads, "WgButton");
                }
            }
            for (int i = 0; i < loads.Count; i++)
            {
                if (i < datas.Count)
                {
                    loads[i].gameObject.SetActive(true);
                    string title = datas[i];
                    loads[i].GetComponentInChildren<Text>().text = title;
                    // The id sent to onClick is the text before the first "/": "a12/Coat" yields
                    // "a12", while the button shows the full title.
                    int index= title.IndexOf("/");
                    string id = title.Substring(0, index);
                    
                    // Listeners are cleared because pooled buttons are reused, so a click reports
                    // only the latest entry.
                    loads[i].onClick.RemoveAllListeners();
                    loads[i].onClick.AddListener(() =>
                    {
                        onClick(id);
                    });
                }
                else
                {
                    loads[i].gameObject.SetActive(false);
                }
            }
        }

        #endregion
        #region 容貌
        /// <summary>
        /// Appends a widget; the controller's index for it is its position in appearances.
        /// </summary>
        private void CreateAppearanceView(string prefabName)
        {
            CreateUIWidget(contentAppearance, appearances, prefabName);
        }
        private void SetAppearanceTitleText(int index, string title)
        {
            appearances[index].SetTextTitle(title);
        }
        private void SetWgOptions(int index, List<string> options)
        {
            (appearances[index] as WgOptions).SetOptions(options);
        }
        private void SetWgOptionAction(int index, UnityAction<int> onValueChange)
        {
            (appearances[index] as WgOptions).SetAction(onValueChange);
        }
        private void SetWgOptionsValue(int index, int value)
        {
            (appearances[index] as WgOptions).SetDropdownValue(value);
        }
        private void SetOptionsMultipleAction(int index, UnityAction<int> onValueChange, UnityAction addOnClick, UnityAction removeOnClick)
        {
            // Must be a WgOptionsMultiple; it receives both the dropdown callback and the add and
            // remove button actions.
            var wg = appearances[index] as WgOptionsMultiple;
            wg.SetAction(onValueChange);
            wg.SetMultipleAction(addOnClick, removeOnClick);
        }

        private void SetWgOptionsHave(int index, int value)
        {
            (appearances[index] as WgOptions).SetDropDownHave(value);
        }
        private void SetWgOptionsNull(int index, int value)
        {
            (appearances[index] as WgOptions).SetDropDownNull(value);
        }
        private void SetWgSliderAction(int index, UnityAction<float> onValueChange, float ratio, float differ)
        {
            (appearances[index] as WgSlider).SetAction(onValueChange, ratio, differ);
        }
        private void SetWgSliderValue(int index, float value)
        {
            (appearances[index] as WgSlider).SetSliderValue(value);
        }
        private void SetWgButtonAction(int index, UnityAction OnClick)
        {
            // Attaches to the first Button found in the widget's hierarchy, which includes the
            // widget's own object.
            appearances[index].GetComponentInChildren<Button>().onClick.AddListener(() =>
            {
                OnClick();
            });
        }


        /// <summary>
        /// Opens the color panel with its tab and option groups, routes picker changes to
        /// onValueChange, and resets the selection to the first tab and first option. Each
        /// SelectColorTab call ends in controller.SetPartColor, so the controller refreshes after
        /// Part is set and again after InputName is set. Returns the panel's own active flag.
        /// </summary>
        private bool PartColorOnClick(Action<Color> onValueChange)
        {
            var parent = colorPicker.transform.parent;
            parent.gameObject.SetActive(true);

            optionsGroup.SetActive(true);

            if (parent.gameObject.activeSelf)
            {
                colorPicker.SetOnValueChangeCallback(onValueChange);
                
                SelectColorTab(colorTabs[0], colorTabs, () =>
                {
                    controller.Part = colorTabs[0].name;
                });
                SelectColorTab(colorOptions[0], colorOptions, () =>
                {
                    controller.InputName = "_" + colorOptions[0].name;
                });
            }
            return parent.gameObject.activeSelf;
        }

        /// <summary>
        /// Opens the same picker with the tab and option group hidden, so controller.Part and
        /// controller.InputName keep their previous values.
        /// </summary>
        private bool HairColorOnClick(Action<Color> onValueChange)
        {
            var parent = colorPicker.transform.parent;
            parent.gameObject.SetActive(true);
            optionsGroup.SetActive(false);
            colorPicker.SetOnValueChangeCallback(onValueChange);
            return parent.gameObject.activeSelf;
        }

        /// <summary>
        /// Disables the chosen button to show it as selected and re-enables the rest. setData runs
        /// before SetPartColor so that the controller reads the newly selected Part or InputName.
        /// </summary>
        private void SelectColorTab(Button selectTab, List<Button> tabs, Action setData)
        {
            foreach (var item in tabs)
            {
                bool state = item == selectTab;
                item.interactable = !state;
            }
            setData();
            controller.SetPartColor();

        }

        private void SetColorValue(Color color)
        {
            colorPicker.Color = color;
        }
        private void SetOpacityValue(float value)
        {
            opacity.SetSliderValue(value);
        }
        #endregion

        #region 胡须

        /// <summary>
        /// Grows the toggle pool up to dataCount and never shrinks it; for example, 4 items with 6
        /// existing toggles creates none.
        /// </summary>
        private void CreateWgBeard(string prefabName, int dataCount)
        {
            int createCount = dataCount - beards.Count;
            if (createCount > 0)
            {
                for (var i = 0; i < createCount; i++)
                {
                    CreateUIWidget(contentBeard, beards, prefabName);
                }
            }
        }
        private void SetWgBeardText(int index, string name)
        {
            beards[index].GetComponentInChildren<Text>().text = name;
        }
        private void SetWgBeardAction(int index, UnityAction<int, bool> onValueChange)
        {
            // Passes the captured index and reads isOn when the event fires, so the callback
            // learns which toggle changed and its current state.
            beards[index].onValueChanged.AddListener((value) =>
            {
                onValueChange(index, beards[index].isOn);
            });
        }
        private void SetWgBreadValue(int index, bool bOpen)
        {
            // Assigning isOn through the property raises onValueChanged when the state changes, so
            // the listener bound in SetWgBeardAction runs.
            beards[index].isOn = bOpen;
        }

        #endregion

        #region 衣着
        /// <summary>
        /// Wear widgets are stored as WgOptions directly, so the wear setters need no casts.
        /// </summary>
        private void CreateWearView(string prefabName)
        {
            CreateUIWidget(contentWear, wears, prefabName);
        }
        private void SetWearTitleText(int index, string title)
        {
            wears[index].SetTextTitle(title);
        }
        private void SetWgWearOptions(int index, List<string> options)
        {
            wears[index].SetOptions(options);
        }
        private void SetWgWearOptionAction(int index, UnityAction<int> onValueChange)
        {
            wears[index].SetAction(onValueChange);
        }
        private void SetWgWearOptionsValue(int index, int value)
        {
            wears[index].SetDropdownValue(value);
        }
        #endregion

        #region 数值

        /// <summary>
        /// Grows the group list up to groupCount. Groups are not named by index, unlike widgets
        /// made through CreateUIWidget, and each new MorphUI starts with an empty slider list.
        /// </summary>
        private void CreateMorphGroup(string prefabName, int groupCount)
        {
            int createCount = groupCount - morphs.Count;
            if (createCount > 0)
            {
                for (int i = 0; i < createCount; i++)
                {
                    var ui = _CreateUIWidget(contentMorph, prefabName);
                    var group = ui.GetComponent<WgGroup>();
                    morphs.Add(new MorphUI
                    {
                        Group = group
                    });
                }
            }
        }
        private void SetGroupTitle(int index, string title)
        {
            morphs[index].Group.SetTextTitle(title);
        }
        private void SetMorphGroupAction(int index, UnityAction onClick)
        {
            // The random button gets onClick, while the hide toggle drives SetAllControlShow for
            // this group.
            morphs[index].Group.SetAction(onClick, (isShow) =>
            {
                SetAllControlShow(index, isShow);
            });
        }
        private void SetAllControlShow(int groupIndex, bool isShow)
        {
            // Visibility is inverted: turning the hide toggle on hides every slider in the group,
            // and turning it off shows them.
            for (int i = 0; i < morphs[groupIndex].Controls.Count; i++)
            {
                SetControlShow(groupIndex, i, !isShow);
            }
        }
        private void ResetControls()
        {
            // Hides every slider in every group; the group toggles themselves are left unchanged.
            for (int i = 0; i < morphs.Count; i++)
            {
                for (int j = 0; j < morphs[i].Controls.Count; j++)
                {
                    SetControlShow(i, j, false);
                }
            }
        }
        private void SetControlShow(int groupIndex, int controlIndex, bool isShow)
        {
            morphs[groupIndex].Controls[controlIndex].gameObject.SetActive(isShow);
        }
        /// <summary>
        /// Adds sliders under the group's RectTransform until the group holds contorlCount of them.
        /// groupIndex must already exist in morphs.
        /// </summary>
        private void CreateMorphControl(string prefabName, int groupIndex, int contorlCount)
        {
            int createCount = contorlCount - morphs[groupIndex].Controls.Count;
            if (createCount > 0)
            {
                for (int i = 0; i < createCount; i++)
                {
                    var parent = morphs[groupIndex].Group.GetComponent<RectTransform>();
                    var ui = _CreateUIWidget(parent, prefabName);
                    var wg = ui.GetComponent<WgBilateralSlider>();
                    morphs[groupIndex].Controls.Add(wg);
                }
            }
        }
        private void SetContorolTitle(int groupIndex, int controlIndex, string left, string right)
        {
            // The first title is the inherited one and the second belongs to the bilateral slider,
            // matching the left and right arguments.
            morphs[groupIndex].Controls[controlIndex].SetTextTitle(left);
            morphs[groupIndex].Controls[controlIndex].SetTextTitle_2(right);
        }

        
        private void SetMorphControlAction(int groupIndex, int controlIndex, UnityAction<float> onValueChange)
        {
            // Morph sliders are bound with ratio 100 and differ 0.
            morphs[groupIndex].Controls[controlIndex].SetAction(onValueChange, 100f, 0f);
        }
        private void SetMorphControlValue(int groupIndex, int controlIndex, float value)
        {
            morphs[groupIndex].Controls[controlIndex].SetSliderValue(value);
        }
        #endregion

        #region 组件工厂

        /// <summary>
        /// Instantiates the named prefab under parent and appends its component of type T. The
        /// instance is named after its list index, so the third widget is named "2". If the prefab
        /// is missing, nothing is appended.
        /// </summary>
        private void CreateUIWidget<T>(RectTransform parent, List<T> wgList, string prefabName)
        {
            var ui = _CreateUIWidget(parent, prefabName);
            if (ui == null) return;

            ui.transform.name = wgList.Count.ToString();
            T wg = ui.GetComponent<T>();
            wgList.Add(wg);
        }

        /// <summary>
        /// Searches prefabs for an exact, case-sensitive name match, logging and returning null
        /// when none is found. The copy is reparented and then reset to local position zero and
        /// unit scale, so it sits at its parent's origin at scale 1.
        /// </summary>
        private GameObject _CreateUIWidget(RectTransform parent, string prefabName)
        {
            GameObject obj = null;
            for (int i = 0; i < prefabs.Count; i++)
            {
                if (prefabs[i].name.Equals(prefabName))
                {
                    obj = prefabs[i];
                    break;
                }
            }
            if (obj == null)
            {
                Logger.LogError("prefabName:" + prefabName);
                return null;
            }

            var ui = Instantiate(obj);
            ui.transform.parent = parent;
            ui.transform.localPosition = Vector3.zero;
            ui.transform.localScale = Vector3.one;

            return ui;
        }

        #endregion

        #endregion


        public void OnScroll(PointerEventData eventData)
        {
            // Scrolling up lowers the field of view, which zooms in: 60 with a scroll of 1 becomes
            // 59, and the result is clamped to the range 0.5 to 80.
            mainCamera.fieldOfView += -eventData.scrollDelta.y;
            mainCamera.fieldOfView = Mathf.Clamp(mainCamera.fieldOfView, .5f, 80);
        }

        /// <summary>
        /// A middle-button drag pans the camera against the drag at 0.005 per pixel, so 100 pixels
        /// to the right moves it -0.5 on local x. A right-button drag rotates the model by the
        /// negated horizontal delta, and other buttons do nothing.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Middle)
            {
                mainCamera.transform.localPosition += new Vector3(-eventData.delta.x * 0.005f, -eventData.delta.y * 0.005f, 0f);
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                controller.ModelRotation(-eventData.delta.x);
            }
        }

        /// <summary>
        /// Controls is initialized at construction so code can read its Count as soon as a group is
        /// created.
        /// </summary>
        private class MorphUI
        {
            public WgGroup Group { get; set; }
            public List<WgBilateralSlider> Controls { get; set; } = new List<WgBilateralSlider>();
        }
    }
}
