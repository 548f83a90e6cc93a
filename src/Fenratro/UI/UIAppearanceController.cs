/*
 * Runs a character appearance editor. Init reads the saved appearance, wear, morph and part-color
 * tables and the bundle sheet's asset list, then builds widgets through the public view delegates,
 * so those delegates must be assigned first. Each widget has a descriptor in a_Datas or w_Datas.
 * The descriptor's Value setter calls a change handler, which reshapes the model through
 * AvatarComponent and records the choice in a_Item, w_Item or m_Item. Loading a base model
 * rebuilds the avatar, the morph controls and every option list, because the lists are filtered by
 * the model's name prefix. Save methods merge the edited item by Id and rewrite the whole table
 * with FileHelpers.
 */
using Fenratro.Data;
using Fenratro.Features.Wearing;
using Fenratro.Resource;
using Fenratro.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using MessagePack;
using MessagePack.Resolvers;
using FileHelpers;
using UnityEngine.Events;
using System.Linq;

namespace Fenratro.UI
{
    /// <summary>
    /// The view never calls handlers directly. It receives UnityAction callbacks through the
    /// Set...Action delegates, and each callback writes a descriptor's Value, which then runs the
    /// handler. Every delegate below is invoked without a null check except SetColorField, so all
    /// of them must be set before Init runs.
    /// </summary>
    public class UIAppearanceController
    {
        #region View

        /// <summary>設AppearanceId</summary>
        public Action<string> SetIdValue;
        /// <summary>SetDesc</summary>

        public Action<string> SetDescValue;
        /// <summary>SetColorField</summary>
        public Action<int, string> SetColorField;
        /// <summary>內容 按鈕</summary>
        public Action<List<string>, UnityAction<string>> SetLoadView;
        /// <summary>建立Appearance</summary>

        public Action<string> CreateAppearanceView;
        /// <summary>UI標題文字</summary>
        public Action<int, string> SetAppearanceTitleText;
        /// <summary>Dropdown/DropdownButton 設定選項</summary>
        public Action<int, List<string>> SetWgOptions;
        /// <summary>Dropdown/DropdownButton設定該顯示的選項值</summary>
        public Action<int, int> SetWgOptionsValue;
        /// <summary>滑動條 設定初始值</summary>
        public Action<int, float> SetWgSliderValue;
        /// <summary>UI連動行為 Dropdownddn</summary>
        public Action<int, UnityAction<int>> SetWgOptionAction;
        /// <summary>UI連動行為 DropdownBbtn</summary>
        public Action<int, UnityAction<int>, UnityAction, UnityAction> SetOptionsMultipleAction;
        /// <summary>UI連動行為 滑動條</summary>
        public Action<int, UnityAction<float>, float, float> SetWgSliderAction;
        /// <summary>Dropdown - Button顯示選取值</summary>
        public Action<int, int> SetWgOptionsHave;
        /// <summary>Dropdown - Button隱藏選取值</summary>
        public Action<int, int> SetWgOptionsNull;
        /// <summary>
        /// Returns whether the hair color picker opened; HairColorAction pushes the current hair
        /// color to the view only when this is true. The Action handed over is ChangeHairColor, so
        /// any color sent back through it updates the avatar, a_Item.HairColor and text field 3.
        /// </summary>
        public Func<Action<Color>, bool> HairColorOnClick;
        /// <summary>UI服裝顏色</summary>
        public Func<Action<Color>, bool> PartColorOnClick;
        /// <summary>
        /// Receives the color currently on a material. HairColorAction sends the hair color, and
        /// SetPartColor sends the color of the active Part and InputName.
        /// </summary>
        public Action<Color> SetColorValue;
        /// <summary>
        /// Binds button widget i (its a_Datas index) to that entry's ButtonData.OnClick;
        /// InitAppearance uses it for the two WgColorEdit entries.
        /// </summary>
        public Action<int, UnityAction> SetWgButtonAction;
        /// <summary>
        /// Receives the current _opacity float of partMaterial from SetPartColor.
        /// </summary>
        public Action<float> SetOpacityValue;

        /// <summary>
        /// Creates the beard toggle widget. LoadCharacterModel passes the number of children in the
        /// beard prefab, so there is one toggle per beard child.
        /// </summary>
        public Action<string, int> CreateWgBeard;
        /// <summary>
        /// Labels beard toggle i with the name of beard child i.
        /// </summary>
        public Action<int, string> SetWgBeardText;
        /// <summary>
        /// Registers ChangeBeard for toggle i; the callback gets the toggle index and its on/off
        /// state.
        /// </summary>
        public Action<int, UnityAction<int, bool>> SetWgBeardAction;
        /// <summary>
        /// Sets toggle i without going through ChangeBeard's bookkeeping. LoadCharacterModel starts
        /// every toggle off, and SetWear turns on the ones listed in w_Item.Beard.
        /// </summary>
        public Action<int, bool> SetWgBreadValue;

        /// <summary>建立服裝</summary>
        public Action<string> CreateWearView;
        /// <summary>服裝UI標題文字</summary>
        public Action<int, string> SetWearTitleText;
        /// <summary>服裝Dropdownbtn設定可選擇服裝</summary>
        public Action<int, List<string>> SetWgWearOptions;
        /// <summary>服裝Dropdownbtn選中值</summary>
        public Action<int, int> SetWgWearOptionsValue;
        /// <summary>服裝le</summary>
        public Action<int, UnityAction<int>> SetWgWearOptionAction;
        /// <summary>KeyDrop</summary>
        public Action<string, int> CreateMorphGroup;
        /// <summary>KeyGroup</summary>
        public Action<string, int, int> CreateMorphControl;
        /// <summary>KeyValueGroup</summary>
        public Action<int, UnityAction> SetMorphGroupAction;
        /// <summary>KeyValue改變時</summary>
        public Action<int, int, UnityAction<float>> SetMorphControlAction;
        /// <summary>KeyDropGroup</summary>
        public Action<int, string> SetGroupTitle;
        /// <summary>KeyControl顯示文字</summary>
        public Action<int, int, string, string> SetContorolTitle;
        /// <summary>KeyControl是否顯示</summary>
        public Action<int, int, bool> SetControlShow;
        /// <summary>KeyControl設定初始值</summary>
        public Action<int, int, float> SetMorphControlValue;
        /// <summary>KeyControl重設</summary>
        public Action ResetControls;
        #endregion
        #region Field

        /// <summary>
        /// Filled by LoadBundleSheet. Only its assetBuildInfos keys are used, and Init copies them
        /// into buildInfos.
        /// </summary>
        private AssetBundleSheet bundleSheet;
        /// <summary>
        /// Scene instance of the current model. Each model change replaces it rather than reusing
        /// it.
        /// </summary>
        private GameObject model;
        /// <summary>
        /// Animator on the character model. Its controller is swapped for animatorOverride so
        /// ChangeAnimation can replace clips.
        /// </summary>
        private Animator animator;
        /// <summary>
        /// Created on each character model load. ChangeAnimation writes into it, so animation
        /// changes need a character model to have been loaded.
        /// </summary>
        private AnimatorOverrideController animatorOverride;
        /// <summary>
        /// Wraps the current character model. It is indexed by RendererType for renderers and by
        /// AttachPointType for attach transforms. Only LoadCharacterModel creates it, so the part,
        /// color, slider and morph handlers need a character model loaded first.
        /// </summary>
        private AvatarComponent avatar;

        #endregion
        #region Appearance

        /// <summary>
        /// Descriptors for the appearance widgets. Each entry's position equals its UiIndex and its
        /// widget index, and handlers such as ChangePart, ChangeScarTexture, Add and Remove use
        /// that index to reach back into this list.
        /// </summary>
        private List<CurrentData> a_Datas = new List<CurrentData>();
        /// <summary>
        /// Appearance being edited. The Item and SetCurrent lambdas in a_Datas and c_datas read
        /// this field each time they run, so replacing it on load or reset retargets them without
        /// rebuilding anything.
        /// </summary>
        private AppearanceItem a_Item;
        /// <summary>
        /// Material of the renderer named by Part. It is set only in the Part setter, and the part
        /// color and opacity methods read and write it.
        /// </summary>
        private Material partMaterial;
        /// <summary>
        /// Asset paths taken from the bundle sheet. Every path-based GetOptions call scans this
        /// list.
        /// </summary>
        private List<string> buildInfos = new List<string>();
        /// <summary>
        /// All saved appearances. AppearanceSave merges into this list and writes it out in full.
        /// </summary>
        private List<AppearanceItem> a_Items = new List<AppearanceItem>();
        /// <summary>服裝顯示名稱</summary>
        private List<string> a_Wear = new List<string>() { string.Empty };
        /// <summary>變形顯示名稱</summary>
        private List<string> a_Morph = new List<string>() { string.Empty };
        /// <summary>
        /// Chosen random color ids. Like a_Wear and a_Morph it starts as a single empty entry, and
        /// AppearanceSave joins it with commas into a_Item.ColorsId.
        /// </summary>
        private List<string> a_Color = new List<string>() { string.Empty };

        #endregion
        #region Wear

        /// <summary>
        /// One descriptor per attach point. Their Options stay empty until ChangeA_Wear fills them
        /// for the current model.
        /// </summary>
        private List<OptionsData> w_Datas = new List<OptionsData>();

        /// <summary>
        /// Wear set being edited. The Item and SetCurrent lambdas in w_Datas read this field at
        /// call time.
        /// </summary>
        private WearItem w_Item;
        /// <summary>
        /// Saved wear sets. After Init every entry has a non-null Beard list.
        /// </summary>
        private List<WearItem> w_Items = new List<WearItem>();

        #endregion
        #region Morph

        /// <summary>
        /// Morph preset being edited. Only its Id, Desc and MorphCodeDes are used here.
        /// </summary>
        private MorphItem m_Item;
        /// <summary>
        /// Saved morph presets. MorphSave merges into this list and rewrites it.
        /// </summary>
        private List<MorphItem> m_Items = new List<MorphItem>();
        /// <summary>
        /// Widget groups parsed from the formatter. Group i, control j maps one-to-one to morph
        /// widget (i, j).
        /// </summary>
        private List<ControlGroup> group;
        /// <summary>
        /// Every blend-shape control keyed by shape name, plus each Bind parent that gained a
        /// child. Pair parents are never added, and MorphSave serializes exactly this dictionary.
        /// </summary>
        private Dictionary<string, MorphControl> controls;
        /// <summary>
        /// AppearanceLoadData sets this and AppearanceSetData clears it at its end. While it is
        /// set, LoadCharacterModel keeps the loaded scar, lips and makeup values instead of reading
        /// them from the new model's body material.
        /// </summary>
        private bool lockSetting = false;
        #endregion
        #region Color

        /// <summary>
        /// Maps a formatter row id (first column) to its parent id (third column). ChangePart and
        /// ChangeWear use it to find the control that should drive a newly attached mesh's blend
        /// shape.
        /// </summary>
        private Dictionary<string, string> morphData = new Dictionary<string, string>();
        /// <summary>
        /// Saved part color tables. Only their Ids are used, as the options of the 隨機變色ID dropdown.
        /// </summary>
        private List<PartColorItem> c_Items = new List<PartColorItem>();
        /// <summary>
        /// Nine entries built in Init: three per part in body, feet, foot order. The third of each
        /// trio is the only one with opacity accessors, and SetAppearance and ChangePartOpacity
        /// find it by position.
        /// </summary>
        private List<ColorData> c_datas;

        /// <summary>
        /// Returned by the animation dropdown's Item to select the current clip. SetAppearance
        /// rewrites it for models whose name does not start with "ka".
        /// </summary>
        private string animDefault = "ml_standA00";
        private string _part;
        /// <summary>名稱</summary>
        public string Part
        {
            get { return _part; }
            set
            {
                _part = value;
                // Enum.Parse is case-sensitive and throws for any name that is not a RendererType
                // member, so Part only accepts exact member names such as the "body", "feet" and
                // "foot" strings in c_datas.
                RendererType part = (RendererType)Enum.Parse(typeof(RendererType), _part);
                // Every later color and opacity call goes to this renderer's material, so Part
                // must be set before InputName-based reads and writes.
                partMaterial = avatar[part].material;
            }
        }
        //顏色名稱
        public string InputName { set; get; }

        /// <summary>
        /// Transform.Rotate works in local space by default, so each call adds y degrees about the
        /// model's own up axis and repeated calls accumulate.
        /// </summary>
        public void ModelRotation(float y)
        {
            model.transform.Rotate(new Vector3(0, y, 0)); ;
        }

        #endregion

        /// <summary>
        /// Order matters. The tables and buildInfos must exist before InitAppearance builds option
        /// lists from them. Widget 0's value is set last, and that is the step that loads the first
        /// model.
        /// </summary>
        public void Init()
        {

            // Starts from a clone so edits never touch AppearanceItem.Default, which
            // AppearanceReset clones again.
            a_Item = AppearanceItem.Default.Clone();
            // A missing table yields an empty list, so Load and Search then show nothing.
            a_Items = (Game.Data.Get<AppearanceItem>() == null) ? new List<AppearanceItem>() : Game.Data.Get<AppearanceItem>().Values.ToList();

            w_Item = new WearItem().Clone();
            // Same null-table fallback as for appearances.
            w_Items = (Game.Data.Get<WearItem>() == null) ? new List<WearItem>() : Game.Data.Get<WearItem>().Values.ToList();

            for (int i = 0; i < w_Items.Count; i++)
            {
                // Saved wear sets may have a null Beard. An empty list lets SetWear iterate it and
                // ChangeBeard add to it without checks.
                if (w_Items[i].Beard == null)
                {
                    w_Items[i].Beard = new List<string>();
                }
            }

            m_Item = new MorphItem().Clone();
            m_Items = (Game.Data.Get<MorphItem>() == null) ? new List<MorphItem>() : Game.Data.Get<MorphItem>().Values.ToList();

            // Part color tables are used only for their Ids.
            c_Items = (Game.Data.Get<PartColorItem>() == null) ? new List<PartColorItem>() : Game.Data.Get<PartColorItem>().Values.ToList();
            // The path is relative to the parent of the data folder. If the file is absent,
            // bundleSheet is never assigned and the next line reads from it unset.
            LoadBundleSheet(Application.dataPath + "/../AssetBundles/AssetBundle.sheet", () => { Logger.Log("Load Sheet Complete !!"); });
            // A one-time snapshot of the sheet's keys; later GetOptions calls match against these
            // strings.
            buildInfos = bundleSheet.assetBuildInfos.Keys.ToList();
            // Each entry ties one shader color input of one part to the matching a_Item field.
            // Within a part the order is _color1, _color2, _color3, and only the _color3 entry
            // carries Opacity and SetOpacity.
            c_datas = new List<ColorData>()
            {
                new ColorData()
                {
                    Part =  "body",
                    InputName =  "_color1",
                    Item =()=> a_Item.BodyColor.Color1,
                    SetCurrent = (color)=> a_Item.BodyColor.Color1 = color
                },
                new ColorData()
                {
                    Part =  "body",
                    InputName = "_color2",
                    Item = ()=> a_Item.BodyColor.Color2,
                    SetCurrent = (color)=> a_Item.BodyColor.Color2 = color},
                new ColorData()
                {
                    Part =  "body",
                    InputName = "_color3",
                    Item =()=> a_Item.BodyColor.Color3 ,
                    SetCurrent =(color)=> a_Item.BodyColor.Color3 = color,
                    Opacity=()=> a_Item.BodyColor.Opacity,
                    SetOpacity =(opacity)=> a_Item.BodyColor.Opacity = opacity
                },
                 new ColorData()
                {
                    Part =  "feet",
                    InputName = "_color1" ,
                    Item = ()=> a_Item.FeetColor.Color1,
                    SetCurrent = (color)=> a_Item.FeetColor.Color1 = color
                },
                new ColorData()
                {
                    Part =  "feet",
                    InputName =  "_color2",
                    Item =()=> a_Item.FeetColor.Color2 ,
                    SetCurrent = (color)=> a_Item.FeetColor.Color2 = color
                },
                new ColorData()
                {
                    Part =  "feet",
                    InputName = "_color3",
                    Item = ()=> a_Item.FeetColor.Color3,
                    SetCurrent =(color)=> a_Item.FeetColor.Color3 = color,
                    Opacity = ()=> a_Item.FeetColor.Opacity,
                    SetOpacity =(opacity)=> a_Item.FeetColor.Opacity = opacity
                },
                 new ColorData()
                {
                    Part =  "foot",
                    InputName =  "_color1",
                    Item =()=> a_Item.FootColor.Color1 ,
                    SetCurrent = (color)=> a_Item.FootColor.Color1 = color
                },
                new ColorData()
                {
                    Part =  "foot",
                    InputName = "_color2",
                    Item = ()=> a_Item.FootColor.Color2,
                    SetCurrent = (color)=> a_Item.FootColor.Color2 = color
                },
                new ColorData()
                {
                    Part =  "foot",
                    InputName = "_color3",
                    Item = ()=> a_Item.FootColor.Color3,
                    SetCurrent = (color)=> a_Item.FootColor.Color3 = color,
                    Opacity =()=> a_Item.FootColor.Opacity,
                    SetOpacity =(opacity)=>a_Item.FootColor.Opacity = opacity
                },
            };
            InitAppearance();
            InitWear();
            // Selects option 0 of widget 0, the first fixed base model. If the view raises the
            // option action registered in InitAppearance, this runs LoadModel, which then fills
            // every other option list.
            SetWgOptionsValue(0, 0);
        }

        /// <summary>
        /// Builds the appearance descriptors and creates their widgets in list order. Only the
        /// model list gets options here, because the other lists depend on the loaded model's name
        /// prefix; SetAppearance fills them after each load.
        /// </summary>
        private void InitAppearance()
        {
            // These fixed names come first, so option 0 of the model dropdown is the first of
            // them.
            List<string> baseModels = new List<string>() { "ma00000", "wa00000", "ka00000" };
            // Any asset path containing "ateam" or "animal" adds its file name without extension
            // as a model option. LoadModel later routes such names by their "al" or "at" prefix.
            var addAteams = buildInfos.FindAll((s) => s.IndexOf("ateam") != -1);
            var addAnimals = buildInfos.FindAll((s) => s.IndexOf("animal") != -1);

            addAteams.ForEach((s) =>
            {
                baseModels.Add(Path.GetFileNameWithoutExtension(s));
            });
            addAnimals.ForEach((s) =>
            {
                baseModels.Add(Path.GetFileNameWithoutExtension(s));
            });
            // UIType selects the widget kind. WgDropDownButton entries keep a list of chosen
            // values in StringList whose element 0 is the current one, which is why their Item and
            // SetCurrent use index 0.
            a_Datas = new List<CurrentData>
            {
                new OptionsData
                {
                    // OptionsData.Value calls OnValueChange before SetCurrent, so LoadModel runs
                    // and finishes before a_Item.ModelName records the new name.
                    UIType = "WgDropDown",
                    Name = "模型名稱" ,
                    Item = ()=> a_Item.ModelName,
                    OnValueChange =LoadModel,
                    Options = baseModels,
                    SetCurrent = (modelName)=> a_Item.ModelName =modelName
                },
                new OptionsData
                {
                    UIType = "WgDropDown",
                    Name = "動畫名稱",
                    Item = ()=> animDefault,
                    OnValueChange=ChangeAnimation
                },
                new OptionsData
                {
                    UIType = "WgDropDown",
                    Name = "頭部",
                    Item = ()=> a_Item.Head,
                    OnValueChange = ChangePart,
                    SetCurrent=(partName)=> a_Item.Head = partName,
                    Part = RendererType.head0
                },
                new OptionsData
                {
                    UIType = "WgDropDownButton",
                    Name = "頭髮",
                    Item = ()=> a_Item.Hair[0],
                    OnValueChange = ChangePart ,
                    SetCurrent =(partName)=> a_Item.Hair[0] = partName,
                    Part = RendererType.hair,
                    StringList = a_Item.Hair,
                    GetStringList=()=>a_Item.Hair
                },
                new OptionsData
                {
                    UIType = "WgDropDownButton",
                    Name = "衣服" ,
                    Item = ()=> a_Item.Body[0],
                    OnValueChange = ChangePart ,
                    SetCurrent = (partName)=> a_Item.Body[0] = partName,
                    Part = RendererType.body0,
                    StringList = a_Item.Body,
                    GetStringList=()=>a_Item.Body
                },
                new OptionsData
                {
                    UIType = "WgDropDownButton",
                    Name = "褲子" ,
                    Item =()=> a_Item.Feet[0],
                    OnValueChange = ChangePart ,
                    SetCurrent = (partName)=> a_Item.Feet[0] = partName,
                    Part = RendererType.feet0,
                    StringList =a_Item.Feet,
                    GetStringList=()=>a_Item.Feet,
                },
                new OptionsData
                {
                    UIType = "WgDropDownButton",
                    Name = "鞋子" ,
                    Item = ()=> a_Item.Foot[0] ,
                    OnValueChange = ChangePart,
                    SetCurrent = (partName)=> a_Item.Foot[0] = partName,
                    Part =RendererType.foot0,
                    StringList = a_Item.Foot,
                    GetStringList=()=>a_Item.Foot,
                },
                 new ButtonData
                {
                    UIType = "WgColorEdit",
                    Name =  "服裝顏色",
                    OnClick = PartColorAction ,
                },
                new ButtonData
                {
                    UIType = "WgColorEdit",
                    Name =  "頭髮顏色",
                    OnClick = HairColorAction,
                },
                new OptionsData
                {
                    UIType = "WgDropDownButton",
                    Name =  "配件" ,
                    Item =  ()=> a_Wear[0],
                    OnValueChange = ChangeA_Wear,
                    Options = GetOptions(w_Items),
                    StringList = a_Wear,
                    SetCurrent =(wearId)=> a_Wear[0] = wearId,
                    GetStringList=()=>a_Wear
                },
                new OptionsData
                {
                    UIType = "WgDropDownButton",
                    Name =  "變形" ,
                    Item = ()=> a_Morph[0],
                    OnValueChange = ChangeA_Morph ,
                    Options = GetOptions(m_Items),
                    StringList = a_Morph,
                    SetCurrent =(morphId)=> a_Morph[0] = morphId,
                    GetStringList=()=>a_Morph
                },
                new SliderData
                {
                    UIType = "WgSlider",
                    Name =  "皺紋" ,
                    Item =  ()=> a_Item.Wrinkle,
                    OnValueChange = ChangeWrink,
                },
                new SliderData
                {
                    UIType = "WgSlider",
                    Name = "肥胖紋" ,
                    Item = ()=> a_Item.Obesity,
                    OnValueChange = ChangeObesity,
                },
                new SliderData
                {
                    UIType = "WgSlider",
                    Name = "膚色" ,
                    Item = ()=>  a_Item.SkinColor,
                    OnValueChange = ChangeSkinColor,
                },
                new OptionsData
                {
                    UIType = "WgDropDown",
                    Name = "嘴唇" ,
                    Item = ()=> a_Item.Lips,
                    OnValueChange =ChangeScarTexture ,
                    SetCurrent =(texName)=> a_Item.Lips = texName ,
                    RawName = "_scar3",
                    Options = GetOptions("Assets/Character/ma_Materials/Textures/lips" , ".png") ,
                },
                new OptionsData
                {
                    UIType = "WgDropDown",
                    Name =  "化妝" ,
                    Item = ()=> a_Item.MakeUp,
                    OnValueChange = ChangeScarTexture ,
                    SetCurrent =(texName)=> a_Item.MakeUp = texName ,
                    RawName = "_scar4",
                    Options = GetOptions("Assets/Character/ma_Materials/Textures/make" , ".png"),
                },
                new OptionsData
                {
                    UIType = "WgDropDown",
                    Name = "眉毛" ,
                    Item = ()=>  a_Item.Scar1.TextureName,
                    OnValueChange = ChangeScarTexture,
                    SetCurrent =(texName)=>a_Item.Scar1.TextureName = texName,
                    RawName = "_scar0",
                    Options =GetOptions("Assets/Character/ma_Materials/Textures/eyebrow" , ".png"),
                },
                                new SliderData
                {
                    UIType = "WgSlider",
                    Name =  "OffsetX" ,
                    Item = ()=> a_Item.Scar1.Offset.x + 0.5f,
                    RawName = "_scar0",
                    Differ = -0.5f,
                    OnValueChange = (index, value) =>
                                    {
                                       // Maps the 0..1 slider to an offset of -0.5..0.5. A slider
                                       // value of 0.75 stores 0.25, and Item adds 0.5 back to
                                       // position the slider.
                                       a_Item.Scar1.Offset.x =  value - 0.5f ;
                                       // Both axes are sent together, so the current Y is
                                       // re-applied with the new X. index is this slider's
                                       // UiIndex, whose RawName "_scar0" names the texture
                                       // property.
                                       ChangeScarOffset(index, a_Item.Scar1.Offset.x, a_Item.Scar1.Offset.y );
                                    },
                },
                                new SliderData
                {
                    UIType = "WgSlider",
                    Name =  "OffsetY" ,
                    Item = ()=> a_Item.Scar1.Offset.y + 0.5f,
                    RawName =  "_scar0",
                    Differ = -0.5f,
                    OnValueChange = (index, value) =>
                                    {
                                        // Same mapping for Y: a slider value of 0.2 stores -0.3.
                                        a_Item.Scar1.Offset.y = value - 0.5f ;
                                        ChangeScarOffset(index, a_Item.Scar1.Offset.x, a_Item.Scar1.Offset.y ) ;
                                    },
                },
                                new SliderData
                {
                    UIType = "WgSlider",
                    Name =  "Rotation" ,
                    Item = ()=> (a_Item.Scar1.Rotation + 360) / 720,
                    RawName = "_scarRotation0",
                    Differ = -360f,
                    Ratio = 720f ,
                    OnValueChange = (index, value) =>
                                    {
                                        // Maps 0..1 to -360..360 degrees. A slider value of 0.25
                                        // gives 0.25*720-360 = -180, and Item turns it back into
                                        // (-180+360)/720 = 0.25.
                                        a_Item.Scar1.Rotation = (value * 720f) - 360;
                                        // Rotation is a separate shader float, "_scarRotation0",
                                        // so this entry's RawName differs from the texture name
                                        // used by its neighbours.
                                        ChangeScarRotation(index, a_Item.Scar1.Rotation) ;
                                    },
                },
                                new SliderData
                {
                    UIType = "WgSlider",
                    Name =  "ScaleX" ,
                    Item = ()=> (a_Item.Scar1.Scale.x - 0.01f) / 99.99f  ,
                    RawName = "_scar0",
                    Differ = 0.01f ,
                    Ratio = 99.99f , 
                    OnValueChange = (index, value) =>
                                    {
                                        // Maps 0..1 to a scale of 0.01..100. A slider value of 0.5
                                        // gives 0.5*99.99+0.01 = 50.005, and Item inverts it with
                                        // (scale-0.01)/99.99. The 0.01 floor keeps the scale above
                                        // zero.
                                        a_Item.Scar1.Scale.x = (value * 99.99f) + 0.01f ;
                                        // Both axes are written together, as with the offset.
                                        ChangeScarScale(index,a_Item.Scar1.Scale.x, a_Item.Scar1.Scale.y) ;
                                    } ,
                },
                                new SliderData
                {
                    UIType = "WgSlider",
                    Name =  "ScaleY" ,
                    Item =() =>(a_Item.Scar1.Scale.y - 0.01f)/99.99f ,
                    RawName = "_scar0",
                    Differ =  0.01f ,
                    Ratio = 99.99f ,
                    OnValueChange = (index, value) =>
                                    {
                                        a_Item.Scar1.Scale.y = (value * 99.99f) + 0.01f ;
                                        ChangeScarScale(index,a_Item.Scar1.Scale.x, a_Item.Scar1.Scale.y) ;
                                    }
                },
                new OptionsData
                {
                    UIType = "WgDropDown",
                    Name = "疤痕1" ,
                    Item = ()=> a_Item.Scar2.TextureName,
                    OnValueChange = ChangeScarTexture ,
                    SetCurrent =(texName)=> a_Item.Scar2.TextureName = texName ,
                    RawName = "_scar1",
                    Options = GetOptions("Assets/Character/ma_Materials/Textures/scar" , ".png") ,
                },
                                new SliderData
                {
                    UIType = "WgSlider",
                    Name =  "OffsetX" ,
                    Item = ()=> a_Item.Scar2.Offset.x + 0.5f,
                    RawName = "_scar1",
                    Differ = -0.5f ,
                    OnValueChange = (index, value) =>
                                    {
                                        a_Item.Scar2.Offset.x =  value - 0.5f ;
                                        // The Scar2 sliders repeat Scar1's mappings but target the
                                        // "_scar1" texture and the "_scarRotation1" float.
                                        ChangeScarOffset(index, a_Item.Scar2.Offset.x, a_Item.Scar2.Offset.y ) ;
                                    },
                },
                                new SliderData
                {
                    UIType = "WgSlider",
                    Name = "OffsetY" ,
                    Item = ()=> a_Item.Scar2.Offset.y + 0.5f,
                    RawName =  "_scar1",
                    Differ = -0.5f ,
                    OnValueChange = (index, value) =>
                                    {
                                        a_Item.Scar2.Offset.y = value - 0.5f ;
                                        ChangeScarOffset(index, a_Item.Scar2.Offset.x, a_Item.Scar2.Offset.y ) ;
                                    },
                },
                                new SliderData
                {
                    UIType = "WgSlider",
                    Name =  "Rotation" ,
                    Item = ()=> (a_Item.Scar2.Rotation + 360) / 720,
                    RawName = "_scarRotation1" ,
                    Differ = -360f ,
                    Ratio = 720f ,
                    OnValueChange = (index, value) =>
                                    {
                                        a_Item.Scar2.Rotation = (value * 720f) - 360;
                                        ChangeScarRotation(index, a_Item.Scar2.Rotation) ;
                                    },
                },
                                new SliderData
                {
                    UIType = "WgSlider",
                    Name = "ScaleX" ,
                    Item = ()=> (a_Item.Scar2.Scale.x - 0.01f) / 99.99f  ,
                    RawName = "_scar1",
                    Differ = 0.01f ,
                    Ratio = 99.99f ,
                    OnValueChange = (index, value) =>
                                    {
                                        a_Item.Scar2.Scale.x =  (value * 99.99f) + 0.01f;
                                        ChangeScarScale(index,a_Item.Scar2.Scale.x, a_Item.Scar2.Scale.y) ;
                                    },
                },
                                new SliderData
                {
                    UIType = "WgSlider",
                    Name =  "ScaleY" ,
                    Item =() =>(a_Item.Scar2.Scale.y - 0.01f ) / 99.99f ,
                    RawName = "_scar1",
                    Differ = 0.01f ,
                    Ratio =  99.99f ,
                    OnValueChange = (index, value) =>
                                    {
                                        a_Item.Scar2.Scale.y = (value * 99.99f) + 0.01f ;
                                        ChangeScarScale(index,a_Item.Scar2.Scale.x, a_Item.Scar2.Scale.y) ;
                                    },
                },
                new OptionsData
                {
                    UIType = "WgDropDown",
                    Name =  "疤痕2",
                    Item = ()=> a_Item.Scar3.TextureName,
                    OnValueChange = ChangeScarTexture ,
                    SetCurrent =(texName)=> a_Item.Scar3.TextureName = texName ,
                    RawName = "_scar2",
                    Options =GetOptions("Assets/Character/ma_Materials/Textures/scar" , ".png"),
                },
                                new SliderData
                {
                    UIType = "WgSlider",
                    Name =  "OffsetX" ,
                    Item =()=> a_Item.Scar3.Offset.x + 0.5f,
                    RawName =  "_scar2",
                    Differ = -0.5f ,
                    OnValueChange = (index, value) =>
                                    {
                                        a_Item.Scar3.Offset.x =  value - 0.5f ;
                                        // The Scar3 sliders repeat the same mappings for "_scar2"
                                        // and "_scarRotation2".
                                        ChangeScarOffset(index, a_Item.Scar3.Offset.x, a_Item.Scar3.Offset.y ) ;
                                    },
                },
                                new SliderData
                {
                    UIType = "WgSlider",
                    Name =  "OffsetY" ,
                    Item = ()=> a_Item.Scar3.Offset.y + 0.5f,
                    RawName =  "_scar2",
                    Differ = -0.5f ,
                    OnValueChange = (index, value) =>
                                    {
                                        a_Item.Scar3.Offset.y = value - 0.5f ;
                                        ChangeScarOffset(index, a_Item.Scar3.Offset.x, a_Item.Scar3.Offset.y ) ;
                                    },
                },
                                new SliderData
                {
                    UIType = "WgSlider",
                    Name = "Rotation" ,
                    Item = ()=> (a_Item.Scar3.Rotation + 360) / 720 ,
                    RawName = "_scarRotation2",
                    Differ = -360f ,
                    Ratio = 720f,
                    OnValueChange = (index, value) =>
                                    {
                                        a_Item.Scar3.Rotation = (value * 720f) - 360;
                                        ChangeScarRotation(index, a_Item.Scar3.Rotation) ;
                                    },
                },
                                new SliderData
                {
                    UIType = "WgSlider",
                    Name = "ScaleX" ,
                    Item = ()=> (a_Item.Scar3.Scale.x - 0.01f) / 99.99f  ,
                    RawName = "_scar2",
                    Differ = 0.01f ,
                    Ratio = 99.99f ,
                    OnValueChange = (index, value) =>
                                    {
                                        a_Item.Scar3.Scale.x = (value * 99.99f) + 0.01f ;
                                        ChangeScarScale(index,a_Item.Scar3.Scale.x, a_Item.Scar3.Scale.y) ;
                                    },
                },
                                new SliderData
                {
                    UIType = "WgSlider",
                    Name =  "ScaleY" ,
                    Item =() =>   (a_Item.Scar3.Scale.y - 0.01f ) / 99.99f ,
                    RawName =  "_scar2",
                    Differ = 0.01f ,
                    Ratio = 99.99f,
                    OnValueChange = (index, value) =>
                                    {
                                        a_Item.Scar3.Scale.y = (value * 99.99f) + 0.01f ;
                                        ChangeScarScale(index,a_Item.Scar3.Scale.x, a_Item.Scar3.Scale.y) ;
                                    },
                },
                 new OptionsData
                {
                    UIType = "WgDropDownButton",
                    Name = "隨機變色ID" ,
                    Item = ()=> a_Color[0],
                    OnValueChange = (index,colorsId)=> a_Color[0] = colorsId,
                    Options = GetOptions(c_Items),
                    StringList = a_Color,
                    SetCurrent = (colorId)=> a_Color[0] = colorId,
                    GetStringList = ()=> a_Color
                },
            };

            // Widget i is created for a_Datas[i]. UiIndex stores that position for handlers that
            // index back into a_Datas.
            for (int i = 0; i < a_Datas.Count; i++)
            {
                a_Datas[i].UiIndex = i;
                CreateAppearanceView(a_Datas[i].UIType);
                SetAppearanceTitleText(i, a_Datas[i].Name);

                if (a_Datas[i] is OptionsData)
                {
                    OptionsData data = a_Datas[i] as OptionsData;
                    if (data.UIType == "WgDropDownButton")
                    {
                        // These lambdas read data.Value and data.StringList only when clicked. Add
                        // and Remove therefore act on the option highlighted at that moment and on
                        // whatever list StringList points to then; AppearanceSetData repoints it
                        // after a load.
                        data.Add = () => Add(data.UiIndex, data.Value, data.StringList);
                        data.Remove = () => Remove(data.UiIndex, data.Value, data.StringList);

                        // Highlighting an option sets Value, which immediately runs OnValueChange
                        // and SetCurrent. The add and remove buttons only edit the chosen-value
                        // list.
                        SetOptionsMultipleAction(data.UiIndex, (value) => { data.Value = value; }, data.Add, data.Remove);
                    }
                    else
                    {
                        // For plain dropdowns, picking an option sets Value, which runs the
                        // handler and then stores the name.
                        SetWgOptionAction(data.UiIndex, (value) => { data.Value = value; });
                    }
                    // Only the model dropdown is filled now. The other lists need model.name,
                    // which exists only after the first load.
                    if (i == 0)
                    {
                        SetWgOptions(data.UiIndex, data.Options);
                    }
                }

                else if (a_Datas[i] is SliderData)
                {
                    SliderData data = a_Datas[i] as SliderData;
                    // Ratio and Differ travel to the view with the callback. The OnValueChange
                    // lambdas apply the same 0..1 mapping themselves.
                    SetWgSliderAction(data.UiIndex, (value) => { data.Value = value; }, data.Ratio, data.Differ);
                }
                else if (a_Datas[i] is ButtonData)
                {
                    ButtonData button = a_Datas[i] as ButtonData;
                    // The two color edit buttons call PartColorAction or HairColorAction directly;
                    // no descriptor value is involved.
                    SetWgButtonAction(button.UiIndex, button.OnClick);
                }
            }
        }

        /// <summary>
        /// Builds one dropdown per attach point. RawName is a name prefix used to filter accessory
        /// assets. IsShare entries keep it as given, while the others have its third character
        /// replaced by the model's first letter in ChangeA_Wear.
        /// </summary>
        private void InitWear()
        {
            // Both hand slots share RawName "wp". For those two points ChangeA_Wear and ChangeWear
            // use the All_Weapon folder instead of All_Accessories.
            w_Datas = new List<OptionsData>
            {
                new OptionsData
                {
                    Name = "頭部",
                    Item = () => w_Item.Head_F,
                    Point = AttachPointType.ha_Head_F,
                    RawName ="acm1",
                    SetCurrent = (wearName)=> w_Item.Head_F = wearName
                },
                new OptionsData
                {
                    Name = "右耳",
                    Item = () => w_Item.Head_R ,
                    Point = AttachPointType.ha_Head_R,
                    RawName ="ac1r",
                    SetCurrent = (wearName)=> w_Item.Head_R = wearName ,
                    IsShare = true
                },
                new OptionsData
                {
                    Name = "左耳",
                    Item = () => w_Item.Head_L,
                    Point = AttachPointType.ha_Head_L,
                    RawName ="ac1l",
                    SetCurrent = (wearName)=> w_Item.Head_L = wearName ,
                    IsShare = true
                },
                                new OptionsData
                {
                    Name = "胸口",
                    Item = () => w_Item.Spine1_F,
                    Point = AttachPointType.ha_Spine1_F,
                    RawName ="acm2",
                    SetCurrent = (wearName)=> w_Item.Spine1_F = wearName
                },
                                                                 new OptionsData
                {
                    Name = "背部_右",
                    Item = () => w_Item.Spine1_BR,
                    Point = AttachPointType.ha_Spine1_BR,
                    RawName ="ac3a",
                    SetCurrent = (wearName)=> w_Item.Spine1_BR = wearName ,
                    IsShare = true
                },
                                                                                                 new OptionsData
                {
                    Name = "背部_中",
                    Item = () => w_Item.Spine1_B,
                    Point = AttachPointType.ha_Spine1_B,
                    RawName ="ac3b",
                    SetCurrent = (wearName)=> w_Item.Spine1_B = wearName ,
                    IsShare = true
                },
                                                                                                 new OptionsData
                {
                    Name = "背部_左",
                    Item = () => w_Item.Spine1_BL,
                    Point = AttachPointType.ha_Spine1_BL,
                    RawName ="ac3c",
                    SetCurrent = (wearName)=> w_Item.Spine1_BL = wearName ,
                    IsShare = true
                },
                                                                                                                                 new OptionsData
                {
                    Name = "右上臂",
                    Item = () => w_Item.UpperArm_R,
                    Point = AttachPointType.ha_UpperArm_R,
                    RawName ="acm4r",
                    SetCurrent = (wearName)=> w_Item.UpperArm_R = wearName
                },
                                                                 new OptionsData
                {
                    Name = "左上臂",
                    Item = () => w_Item.UpperArm_L,
                    Point = AttachPointType.ha_UpperArm_L,
                    RawName ="acm4l",
                    SetCurrent = (wearName)=> w_Item.UpperArm_L = wearName
                },
                                                                 new OptionsData
                {
                    Name = "右下臂",
                    Item = () => w_Item.Forearm_R,
                    Point = AttachPointType.ha_Forearm_R,
                    RawName ="acm5r",
                    SetCurrent = (wearName)=> w_Item.Forearm_R = wearName
                },
                                                                 new OptionsData
                {
                    Name = "左下臂",
                    Item = () => w_Item.Forearm_L,
                    Point = AttachPointType.ha_Forearm_L,
                    RawName ="acm5l",
                    SetCurrent = (wearName)=> w_Item.Forearm_L = wearName
                },
                                                                                                                                 new OptionsData
                {
                    Name = "腰_前右",
                    Item = () => w_Item.Pelvis_R,
                    Point = AttachPointType.ha_Pelvis_R,
                    RawName ="ac6a",
                    SetCurrent = (wearName)=> w_Item.Pelvis_R = wearName ,
                    IsShare = true
                },
                                                                                                 new OptionsData
                {
                    Name = "腰_前中",
                    Item = () => w_Item.Pelvis_F,
                    Point = AttachPointType.ha_Pelvis_F,
                    RawName ="ac6b",
                    SetCurrent = (wearName)=> w_Item.Pelvis_F = wearName ,
                    IsShare = true
                },
                                                                                                 new OptionsData
                {
                    Name = "腰_前左",
                    Item = () => w_Item.Pelvis_L,
                    Point = AttachPointType.ha_Pelvis_L,
                    RawName ="ac6c",
                    SetCurrent = (wearName)=> w_Item.Pelvis_L = wearName ,
                    IsShare = true
                },
                                                 new OptionsData
                {
                    Name = "腰_後右",
                    Item = () => w_Item.Pelvis_BR,
                    Point = AttachPointType.ha_Pelvis_BR,
                    RawName ="ac6d",
                    SetCurrent = (wearName)=> w_Item.Pelvis_BR = wearName ,
                    IsShare = true
                },
                                                 new OptionsData
                {
                    Name = "腰_後中",
                    Item = () => w_Item.Pelvis_B,
                    Point = AttachPointType.ha_Pelvis_B,
                    RawName ="ac6e",
                    SetCurrent = (wearName)=> w_Item.Pelvis_B = wearName  ,
                    IsShare = true
                },
                                                 new OptionsData
                {
                    Name = "腰_後左",
                    Item = () => w_Item.Pelvis_BL,
                    Point = AttachPointType.ha_Pelvis_BL,
                    RawName ="ac6f",
                    SetCurrent = (wearName)=> w_Item.Pelvis_BL = wearName ,
                    IsShare = true
                },
                                                                                                                 new OptionsData
                {
                    Name = "肩_右",
                    Item = () => w_Item.Clavicle_R,
                    Point = AttachPointType.ha_Clavicle_R,
                    RawName ="acm7r",
                    SetCurrent = (wearName)=> w_Item.Clavicle_R = wearName
                },
                                                 new OptionsData
                {
                    Name = "肩_左",
                    Item = () => w_Item.Clavicle_L,
                    Point = AttachPointType.ha_Clavicle_L,
                    RawName ="acm7l",
                    SetCurrent = (wearName)=> w_Item.Clavicle_L = wearName
                },
                                                                                                                                 new OptionsData
                {
                    Name = "左手",
                    Item = () => w_Item.Hand_L,
                    Point = AttachPointType.ha_Hand_L,
                    RawName ="wp",
                    SetCurrent = (wearName)=> w_Item.Hand_L = wearName ,
                    IsShare = true
                },
                                                 new OptionsData
                {
                    Name = "右手",
                    Item = () => w_Item.Hand_R,
                    Point = AttachPointType.ha_Hand_R,
                    RawName ="wp",
                    SetCurrent = (wearName)=> w_Item.Hand_R = wearName ,
                    IsShare = true
                },
            };

            // Wear widgets are numbered separately from appearance widgets. UiIndex is the
            // position in w_Datas, and ChangeWear uses it to find the slot's attach point.
            for (int i = 0; i < w_Datas.Count; i++)
            {
                OptionsData data = w_Datas[i];
                data.UiIndex = i;
                // Every slot shares the same widget type and the handler ChangeWear, so both are
                // assigned here rather than in each initializer.
                data.UIType = "WgDropDown";
                CreateWearView(data.UIType);
                SetWearTitleText(i, data.Name);
                data.OnValueChange = ChangeWear;
                SetWgWearOptionAction(data.UiIndex, (value) => { data.Value = value; });
            }
        }

        /// <summary>
        /// Converts backslashes to slashes, cuts each full path so it starts at the first "Asset"
        /// occurrence, and appends the result to buildInfos. Example: C:\p\Assets\a.png becomes
        /// Assets/a.png.
        /// </summary>
        private void Infos(FileInfo[] files)
        {
            for (int i = 0; i < files.Length; i++)
            {
                string filePath = files[i].FullName.Replace("\\", "/");

                int index = filePath.IndexOf("Asset");
                filePath = filePath.Substring(index);
                buildInfos.Add(filePath);
            }
        }
        /// <summary>
        /// Pushes the highlighted option to the front of the chosen-value list, making it the value
        /// Item reads at index 0, and marks it as chosen in the widget. Duplicates are not checked;
        /// AppearanceSave later drops a leading entry that appears again further down.
        /// </summary>
        private void Add(int uiIndex, int value, List<string> datas)
        {
            string name = (a_Datas[uiIndex] as OptionsData).Options[value];

            SetWgOptionsHave(uiIndex, value);
            // Inserting at 0 rather than appending is what makes the new choice current.
            datas.Insert(0, name);
        }

        /// <summary>
        /// Removes the highlighted option from the chosen-value list if it is present. A
        /// one-element list is never emptied; its only entry becomes an empty string, so index 0
        /// stays valid for Item and SetCurrent.
        /// </summary>
        private void Remove(int uiIndex, int value, List<string> datas)
        {
            string name = (a_Datas[uiIndex] as OptionsData).Options[value];
            bool logic = false;

            // The scan only records whether the name is present; the removal happens afterwards.
            for (int i = 0; i < datas.Count; i++)
            {
                if (datas[i].Equals(name))
                {
                    logic = true;
                }
            }
            if (logic)
            {
                if (datas.Count == 1)
                {
                    datas[0] = string.Empty;
                }
                else
                {
                    // List.Remove deletes only the first equal entry.
                    datas.Remove(name);
                }

                SetWgOptionsNull(uiIndex, value);
            }
        }

        /// <summary>
        /// Names starting with "al" go to LoadAnimalModel. Every other name, including the fixed
        /// base models and "at" models, goes through LoadCharacterModel.
        /// </summary>
        private void LoadModel(int index, string modelName)
        {
            if (modelName.StartsWith("al"))
            {
                LoadAnimalModel(modelName);
            }
            else
            {
                LoadCharacterModel(index, modelName);
            }
        }

        /// <summary>
        /// Replaces the model with an instance of Character/Animal/{name}/Prefab/{name}.prefab. If
        /// that prefab is missing, the current model stays. No AvatarComponent, animator override
        /// or option list is created here.
        /// </summary>
        private void LoadAnimalModel(string modelName)
        {
            string path = string.Format("Character/Animal/{0}/Prefab/{1}.prefab", modelName, modelName);
            GameObject source = Game.Resource.Load<GameObject>(path);

            if (source == null)
            {
                return;
            }

            if (model != null)
            {
                model.Destroy();
                model = null;
            }

            model = source.Instantiate();
            model.name = source.name;
        }

        /// <summary>
        /// Rebuilds everything that depends on the model, in order: instance, avatar, animator
        /// override, part names, beard toggles, morph widgets, scar defaults, and finally all
        /// widget values through SetAppearance. Models whose name starts with "at" stop once the
        /// animator is set up.
        /// </summary>
        private void LoadCharacterModel(int index, string modelName)
        {
            string path = string.Empty;

            if (modelName.StartsWith("at"))
            {
                path = string.Format("Character/Ateam/{0}/Prefab/{1}.prefab", modelName, modelName);
            }
            else
            {
                path = string.Format("Character/{0}/Prefab/{1}.prefab", modelName, modelName);
            }
            GameObject source = Game.Resource.Load<GameObject>(path);

            // If the prefab is missing, the field is cleared and the method returns immediately.
            if (!source)
            {
                model = null;
                return;
            }

            if (model != null)
            {
                UnityEngine.Object.Destroy(model);
            }
            // The name is reset because Unity appends "(Clone)" to instantiated objects, and
            // GetOptions, SetAppearance and ChangeA_Wear read prefixes from model.name.
            model = UnityEngine.Object.Instantiate(source);
            model.name = source.name;

            // A fresh avatar is made for every load, so renderer and attach-point lookups always
            // target this instance.
            avatar = new AvatarComponent(model);

            animator = model.GetComponent<Animator>();
            // The controller is assigned first so GetEffectiveController returns it. The override
            // controller then wraps it, so clip replacements change only the override and not the
            // controller asset.
            RuntimeAnimatorController controller = Game.Resource.Load<RuntimeAnimatorController>
                ("Resources/Characters/Animator/NPC Animator Controller.controller");
            animator.runtimeAnimatorController = controller;

            animatorOverride = new AnimatorOverrideController();
            animatorOverride.runtimeAnimatorController = animator.GetEffectiveController();
            animator.runtimeAnimatorController = animatorOverride;

            // "at" models keep their own parts. They skip part renaming, beard, morph, scar setup
            // and SetAppearance.
            if (modelName.StartsWith("at"))
            {
                return;
            }

            // Part entries whose value still contains "00000", as all three fixed model names do,
            // are switched to the new model's name. With Head "ma00000" and a load of "wa00000",
            // Head becomes "wa00000". Other chosen parts are left unchanged.
            for (int i = 0; i < a_Datas.Count; i++)
            {
                if (a_Datas[i] is OptionsData)
                {
                    OptionsData data = a_Datas[i] as OptionsData;

                    if (data.Part != RendererType.none
                        && data.Item().Contains("00000"))
                    {
                        data.SetCurrent(model.name);
                    }
                }
            }
            // Only models whose name starts with "ma" get beards. Each child of the beard prefab
            // becomes one toggle, and all toggles start off.
            if (model.name.StartsWith("ma"))
            {
                var beardObject = Game.Resource.Load<GameObject>("Character/ma00000/Prefab/ma00000_beard.prefab");
                if (beardObject == null)
                {
                    return;
                }
                var beardClone = UnityEngine.Object.Instantiate(beardObject);

                var beardCount = beardClone.transform.childCount;

                CreateWgBeard("WgToggleBeard", beardCount);
                for (int i = 0; i < beardCount; i++)
                {
                    int beardIndex = i;
                    Transform beardObj = beardClone.transform.GetChild(beardIndex);

                    SetWgBeardText(beardIndex, beardObj.name);
                    SetWgBeardAction(beardIndex, ChangeBeard);
                    SetWgBreadValue(beardIndex, false);
                }
                // The beard clone is attached to the head-front point with a zeroed local position
                // and rotation.
                beardClone.transform.SetParent(avatar[AttachPointType.ha_Head_F]);
                beardClone.transform.localPosition = Vector3.zero;
                beardClone.transform.localRotation = Quaternion.identity;
                beardClone.name = beardObject.name;
            }

            // InitMorph runs after the beard is attached and before SetAppearance. It rebuilds
            // groups and controls from the model's current skinned meshes.
            InitMorph();
            // Hides every child of the head-front point's first child. ChangeBeard and SetWear
            // treat that same first child as the beard holder.
            if (avatar[AttachPointType.ha_Head_F].transform.childCount > 0)
            {
                Transform beadClone = avatar[AttachPointType.ha_Head_F].transform.GetChild(0);
                int count = beadClone.childCount;

                for (int i = 0; i < count; i++)
                {
                    beadClone.GetChild(i).gameObject.SetActive(false);
                }
            }

            // Skipped while a saved appearance is being applied, so its scar, lips and makeup
            // values survive the reload. Otherwise the values come from the new model's body
            // material, and a missing texture is recorded as an empty name.
            if (!lockSetting)
            {
                Material bodyMtl = avatar[RendererType.body0].material;
                string texName = string.Empty;

                var texture = bodyMtl.GetTexture("_scar0");
                texName = texture == null ? string.Empty : texture.name;
                a_Item.Scar1.TextureName = texName;
                a_Item.Scar1.Offset = bodyMtl.GetTextureOffset("_scar0");
                a_Item.Scar1.Rotation = bodyMtl.GetFloat("_scarRotation0");
                a_Item.Scar1.Scale = bodyMtl.GetTextureScale("_scar0");
                texture = bodyMtl.GetTexture("_scar1");
                texName = texture == null ? string.Empty : texture.name;
                a_Item.Scar2.TextureName = texName;
                a_Item.Scar2.Offset = bodyMtl.GetTextureOffset("_scar1");
                a_Item.Scar2.Rotation = bodyMtl.GetFloat("_scarRotation1");
                a_Item.Scar2.Scale = bodyMtl.GetTextureScale("_scar1");
                texture = bodyMtl.GetTexture("_scar2");
                texName = texture == null ? string.Empty : texture.name;
                a_Item.Scar3.TextureName = texName;
                a_Item.Scar3.Offset = bodyMtl.GetTextureOffset("_scar2");
                a_Item.Scar3.Rotation = bodyMtl.GetFloat("_scarRotation2");
                a_Item.Scar3.Scale = bodyMtl.GetTextureScale("_scar2");

                texture = bodyMtl.GetTexture("_scar3");
                texName = texture == null ? string.Empty : texture.name;
                a_Item.Lips = texName;

                texture = bodyMtl.GetTexture("_scar4");
                texName = texture == null ? string.Empty : texture.name;
                a_Item.MakeUp = texName;
            }
            // Pushes a_Item into every widget and reapplies the hair and part colors.
            SetAppearance();
        }

        /// <summary>
        /// Refills the option lists for the loaded model and selects each widget's current value.
        /// Index 0, the model list, is skipped because its options are fixed and its selection is
        /// what triggered this reload.
        /// </summary>
        private void SetAppearance()
        {
            for (int i = 1; i < a_Datas.Count; i++)
            {
                if (a_Datas[i] is OptionsData)
                {
                    OptionsData data = a_Datas[i] as OptionsData;

                    if (data.Part == RendererType.none)
                    {
                        // The animation dropdown is the only non-part OptionsData whose name
                        // starts with 動畫. Its options depend on the model's prefix.
                        if (data.Name.StartsWith("動畫"))
                        {
                            // "ka" models list every .anim under the folder without a prefix
                            // filter, and animDefault is left unchanged.
                            if (model.name.StartsWith("ka"))
                            {
                                data.Options = GetOptions("Assets/Character/All_action/Animation", ".anim");
                            }
                            else
                            {
                                string sourceName = string.Empty;
                                // Any model not starting with "ka" or "ma" is treated as "w". For
                                // an "ma" model the list is every .anim whose file name starts
                                // with "m", animDefault becomes "ml_standA00", and clips starting
                                // with "skill" are appended after them.
                                sourceName = model.name.StartsWith("ma") ? "m" : "w";
                                data.Options = GetOptions("Assets/Character/All_action/Animation", ".anim", sourceName);
                                animDefault = string.Format("{0}l_standA00", sourceName);
                                List<string> otps = GetOptions("Assets/Character/All_action/Animation", ".anim", "skill");

                                for (int j = 0; j < otps.Count; j++)
                                {
                                    data.Options.Add(otps[j]);
                                }
                            }
                        }
                        else if (i != 0 && data.Options.Count > 0 && data.Options[0] != string.Empty)
                        {
                            data.Options.Insert(0, string.Empty);
                        }
                    }
                    else
                    {
                        // Part lists come from prefab assets under Assets/Character, filtered by
                        // the model's two-letter prefix and by containing a child named after the
                        // part. Every type except head0 drops its "0", so body0 requires a child
                        // named body.
                        string partName = data.Part.ToString();

                        if (data.Part != RendererType.head0)
                        {
                            partName = data.Part.ToString().Replace("0", string.Empty);
                        }
                        data.Options = GetOptions("Assets/Character", ".prefab", partName, true);
                    }
                    // Options are sent before marking and selecting so the indexes match the
                    // widget's entries.
                    SetWgOptions(i, data.Options);

                    if (data.GetStringList != null)
                    {
                        // Multi-value lists mark each option that matches one of the chosen
                        // values.
                        List<string> items = data.GetStringList();
                        SetOptionsHave(items, data);
                    }

                    // Selects the first option equal to the current value. If none matches, the
                    // widget keeps what it showed.
                    for (int j = 0; j < data.Options.Count; j++)
                    {
                        string item = data.Item();

                        if (data.Options[j].Equals(item))
                        {
                            SetWgOptionsValue(data.UiIndex, j);
                            break;
                        }
                    }
                }

                else if (a_Datas[i] is SliderData)
                {
                    SliderData data = a_Datas[i] as SliderData;
                    // Sliders receive the 0..1 value from Item, already mapped for the scar
                    // offset, rotation and scale entries.
                    float item = data.Item();
                    SetWgSliderValue(data.UiIndex, item);
                }
            }

            ChangeHairColor(a_Item.HairColor);

            // Reapplies every stored part color by pointing Part and InputName at each entry in
            // turn. ChangePartColor writes the same color back into a_Item. At i = 2, 5 and 8, the
            // third entry of each part, opacity is restored as well.
            for (int i = 0; i < c_datas.Count; i++)
            {
                this.Part = c_datas[i].Part;
                this.InputName = c_datas[i].InputName;
                Color color = c_datas[i].Item();

                ChangePartColor(color);

                if ((i + 1) % 3 == 0)
                {
                    float opacity = c_datas[i].Opacity();
                    ChangePartOpacity(opacity);
                }
            }
        }

        /// <summary>
        /// Marks an option as chosen when any non-empty chosen value is a substring of it, and
        /// unmarks it otherwise. With one value or none, every option is unmarked. Example: chosen
        /// ["ab_1", "cd"] marks the options "ab_1" and "cd_2".
        /// </summary>
        private void SetOptionsHave(List<string> datas, OptionsData data)
        {
            if (datas == null)
            {
                return;
            }

            for (int i = 0; i < data.Options.Count; i++)
            {
                bool logic = false;
                if (datas.Count <= 1)
                {
                    SetWgOptionsNull(data.UiIndex, i);
                }
                else
                {
                    for (int j = 0; j < datas.Count; j++)
                    {
                        // Empty entries, such as the placeholder left by Remove, never mark
                        // anything.
                        if (datas[j] == string.Empty)
                        {
                            logic = false;
                        }
                        else if (data.Options[i].Contains(datas[j]))
                        {
                            logic = true;
                        }
                        if (logic)
                        {
                            SetWgOptionsHave(data.UiIndex, i);
                            break;
                        }
                        else
                        {
                            // This can run several times for one option before a later entry
                            // matches. When a match is found, the last call made for that option
                            // is SetWgOptionsHave.
                            SetWgOptionsNull(data.UiIndex, i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the clip and assigns it in place of the first clip listed by the override
        /// controller. Rebind then resets the animator so the new clip takes effect. A clip that
        /// fails to load is assigned as null.
        /// </summary>
        private void ChangeAnimation(int index, string clipName)
        {
            var path = $"Character/All_action/Animation/{clipName}.anim";
            var clip = Game.Resource.Load<AnimationClip>(path);
            animatorOverride[animatorOverride.clips[0].originalClip.name] = clip;
            animator.Rebind();
        }

        /// <summary>
        /// Swaps the prefab for one renderer type and reapplies what that renderer loses. For the
        /// head that is hair color; for clothing it is skin color, scars, lips, makeup and obesity,
        /// followed by current morph values on the matching blend shapes. An empty name is ignored,
        /// so the previous mesh stays.
        /// </summary>
        private void ChangePart(int index, string modelName)
        {
            if (modelName == string.Empty)
            {
                return;
            }
            if (a_Datas[index] is OptionsData)
            {
                RendererType type = (a_Datas[index] as OptionsData).Part;

                if (type == RendererType.none)
                {
                    Logger.LogError("is not Part index:" + index);
                    return;
                }
                // Part prefabs sit at Character/{name}/Prefab/{name}.prefab, the same layout
                // GetOptions loaded when it checked the candidate.
                var path = string.Format("Character/{0}/Prefab/{1}.prefab", modelName, modelName);
                avatar.ChangePart(type, path);

                // The head needs only hair color reapplied, and it returns before the skin, scar
                // and morph steps.
                if (type == RendererType.head0)
                {
                    //保留頭骰
                    avatar.ChangeHairColor(a_Item.HairColor);
                    return;
                }
                else
                {
                    avatar.ChangeSkinColor(type, a_Item.SkinColor);
                }
                string hashStringType = type.ToString();
                float value = 0;
                avatar.ChangeScar(type, a_Item.ScaeParams, value, a_Item.Lips, a_Item.MakeUp);
                avatar.ChangeObesity(type, a_Item.Obesity);

                if (type == RendererType.head0)
                {
                    return;
                }
                // Strips "0" to reach the parent renderer, so body0 becomes body. Each blend shape
                // whose name is in morphData gets the weight of the control named by its parent
                // id, so a new shirt takes on the current body morph.
                string value2 = hashStringType.Replace("0", string.Empty);
                RendererType type2 = (RendererType)Enum.Parse(typeof(RendererType), value2);
                SkinnedMeshRenderer[] skins = avatar[type2].GetComponentsInChildren<SkinnedMeshRenderer>();
                if (skins == null || skins.Length == 0)
                {
                    return;
                }

                for (int i = 0; i < skins.Length; i++)
                {
                    if (skins[i].sharedMesh == null)
                        continue;
                    for (int j = 0; j < skins[i].sharedMesh.blendShapeCount; j++)
                    {
                        string morph = skins[i].sharedMesh.GetBlendShapeName(j);

                        if (morphData.ContainsKey(morph))
                        {
                            string key = morphData[morph];

                            if (controls.ContainsKey(key))
                            {
                                avatar[type2].SetBlendShapeWeight(j, controls[key].Value);
                            }
                        }
                    }
                }
                return;
            }

            else
            {
                Logger.Log("Index in datas:" + index + "not Part");
            }
        }

        private void ChangeWrink(int index, float value)
        {
            ChangeSlider(value, avatar.ChangeWrinkle, () => a_Item.Wrinkle = value);
        }

        private void ChangeObesity(int index, float value)
        {
            ChangeSlider(value, avatar.ChangeObesity, () => a_Item.Obesity = value);
        }

        /// <summary>
        /// Skin color is also echoed to text field 4. Fields 0 to 2 hold part colors and field 3
        /// holds hair color.
        /// </summary>
        private void ChangeSkinColor(int index, float value)
        {
            ChangeSlider(value, avatar.ChangeSkinColor, () =>
            {
                a_Item.SkinColor = value;
                SetColorField?.Invoke(4, a_Item.SkinColor.ToString());
            });
        }

        /// <summary>
        /// Applies the value to every RendererType whose enum name contains "0", the per-part
        /// renderers such as head0 and body0, then stores it in a_Item once.
        /// </summary>
        private void ChangeSlider(float value, Action<RendererType, float> change, Action setData)
        {
            foreach (var type in Enum.GetValues(typeof(RendererType)))
            {
                if (type.ToString().Contains("0"))
                {
                    change((RendererType)type, value);
                }
            }
            setData();
        }

        /// <summary>
        /// Sets the texture under this widget's RawName on every per-part material. The folder is
        /// the part of the name before its first "_": a name x_1 loads
        /// Character/ma_Materials/Textures/x/x_1.png. An empty name, a missing asset or a load
        /// exception all set null and clear the slot.
        /// </summary>
        private void ChangeScarTexture(int index, string textureName)
        {
            foreach (var type in Enum.GetValues(typeof(RendererType)))
            {
                if (type.ToString().Contains("0"))
                {
                    Material material = avatar[(RendererType)type].material;
                    Texture2D texture = null;
                    string rawName = a_Datas[index].RawName;

                    if (!string.IsNullOrEmpty(textureName))
                    {
                        string matFile = string.Empty;
                        int indexInt = textureName.IndexOf("_");
                        matFile = textureName.Substring(0, indexInt);
                        string path = string.Format("Character/ma_Materials/Textures/{0}/{1}.png", matFile, textureName);
                        try
                        {
                            texture = Game.Resource.Load<Texture2D>(path);

                            if (texture == null)
                            {
                                Logger.Log("Can't find ScarTexture:" + textureName);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex);
                        }
                    }
                    material.SetTexture(rawName, texture);
                }
            }
        }

        /// <summary>
        /// Writes the offset pair for this widget's RawName on every per-part material. The Vector4
        /// converts implicitly to a Vector2, keeping x and y.
        /// </summary>
        private void ChangeScarOffset(int index, float x, float y)
        {
            foreach (var type in Enum.GetValues(typeof(RendererType)))
            {
                if (type.ToString().Contains("0"))
                {
                    avatar[(RendererType)type].material
                        .SetTextureOffset(a_Datas[index].RawName, new Vector4(x, y));
                }
            }
        }

        /// <summary>
        /// Same fan-out as the offset, applied to texture scale.
        /// </summary>
        private void ChangeScarScale(int index, float x, float y)
        {
            foreach (var type in Enum.GetValues(typeof(RendererType)))
            {
                if (type.ToString().Contains("0"))
                {
                    avatar[(RendererType)type].material
                        .SetTextureScale(a_Datas[index].RawName, new Vector4(x, y));
                }
            }
        }

        /// <summary>
        /// Rotation is a plain shader float, so it uses SetFloat with the "_scarRotationN" name.
        /// </summary>
        private void ChangeScarRotation(int index, float value)
        {
            foreach (var type in Enum.GetValues(typeof(RendererType)))
            {
                if (type.ToString().Contains("0"))
                {
                    avatar[(RendererType)type].material
                        .SetFloat(a_Datas[index].RawName, value);
                }
            }
        }

        /// <summary>
        /// Reads the whole sheet file and picks the format by its first byte. '{' means JSON text
        /// decoded as UTF-8; anything else is read with the LZ4 MessagePack serializer and the
        /// contractless resolver, which also fills private members. onComplete runs only after a
        /// read; a missing file returns without calling it.
        /// </summary>
        private void LoadBundleSheet(string manifestPath, Action onComplete)
        {
            if (!File.Exists(manifestPath))
            {
                return;
            }
            var manifestBuf = File.ReadAllBytes(manifestPath);
            //Convert sheet binary data to sheet.

            if (manifestBuf[0] == '{')
            {
                bundleSheet = JsonConvert.DeserializeObject<AssetBundleSheet>(Encoding.UTF8.GetString(manifestBuf));
            }
            else
            {
                bundleSheet = LZ4MessagePackSerializer.Deserialize<AssetBundleSheet>(manifestBuf, ContractlessStandardResolverAllowPrivate.Instance);
            }

            onComplete?.Invoke();
        }

        /// <summary>
        /// Returns the file names, without folder or extension, of buildInfos entries under a
        /// prefix with a given extension, keeping only names that start with sourceName. Prefix and
        /// extension are lowercased, so only lowercase entries match. A name that extends an
        /// already kept name by "_" is skipped: with "ab" kept, "ab_2" is dropped.
        /// </summary>
        private List<string> GetOptions(string startWith, string endWith, string sourceName = "", bool isPart = false)
        {
            List<string> options = new List<string>();

            startWith = startWith.ToLower().Trim();
            endWith = endWith.ToLower().Trim();

            foreach (string info in buildInfos)
            {
                if (info.StartsWith(startWith) && info.EndsWith(endWith))
                {
                    bool equals = false;

                    // Example: "x/y/ab_1.prefab" puts indexFirst just after the last '/' and
                    // indexLast at the '.', giving "ab_1".
                    int indexFirst = info.LastIndexOf("/") + 1;
                    int indexLast = info.LastIndexOf(".");
                    string item = info.Substring(indexFirst, indexLast - indexFirst);
                    string source = sourceName;

                    // For part lists the prefix filter becomes the model's first two letters,
                    // replacing sourceName. sourceName then names the child the prefab must
                    // contain.
                    if (isPart)
                    {
                        source = model.name.Substring(0, 2);
                    }
                    if (item.StartsWith(source))
                    {
                        for (int i = 0; i < options.Count; i++)
                        {
                            if (item.StartsWith(options[i]))
                            {
                                int indexLength = options[i].Length;

                                if (item.Substring(indexLength, 1).Equals("_"))
                                {
                                    equals = true;
                                }
                            }
                        }
                        if (!equals)
                        {
                            if (isPart)
                            {
                                Logger.Log("sourceName:" + sourceName);
                                // Beard prefabs are left out of part lists. Every other candidate
                                // is loaded to check for the child, so building a part list loads
                                // each matching prefab once.
                                if (!item.Contains("beard"))
                                {
                                    var clothes = Game.Resource.Load<GameObject>(string.Format("Character/{0}/Prefab/{1}.prefab", item, item));
                                    if (clothes && clothes.transform.Find(sourceName) != null)
                                    {
                                        options.Add(item);
                                    }
                                }

                            }
                            else
                            {
                                options.Add(item);
                            }
                        }
                    }
                }
            }
            return options;
        }

        /// <summary>
        /// Lists the Id of each item in list order. Each element is cast to Item, so T is expected
        /// to be an Item type.
        /// </summary>
        private List<string> GetOptions<T>(List<T> items)
        {
            List<string> Options = new List<string>();

            for (int i = 0; i < items.Count; i++)
            {
                Item item = items[i] as Item;

                Options.Add(item.Id);
            }
            return Options;
        }

        /// <summary>
        /// Opens the hair picker with ChangeHairColor as its callback. When it opens, the view is
        /// seeded with the hair material's current _Color.
        /// </summary>
        public void HairColorAction()
        {
            bool bOpen = HairColorOnClick(ChangeHairColor);

            if (!bOpen)
            {
                return;
            }
            Color color = HairColor();

            SetColorValue(color);
        }

        /// <summary>
        /// Opens the part picker with ChangePartColor as its callback; the return value is ignored.
        /// Colors coming back are written to whatever Part and InputName point at when they arrive.
        /// </summary>
        public void PartColorAction()
        {
            PartColorOnClick(ChangePartColor);
        }

        /// <summary>
        /// Seeds the picker with the current Part and InputName color and the part's opacity. When
        /// no Part has been chosen, the fallbacks are white and 0.
        /// </summary>
        public void SetPartColor()
        {
            Color color = PartColor();
            SetColorValue(color);

            float opacity = PartOpacity();
            SetOpacityValue(opacity);
        }

        /// <summary>更改Part顏色</summary>
        private void ChangePartColor(Color color)
        {
            // Without a Part nothing is changed or stored.
            if (partMaterial != null)
            {
                partMaterial.SetColor(InputName, color);

                // Entries match by substring on both Part and InputName, so "_color1" picks only
                // that input of the current part. SetCurrent then stores the color in the matching
                // a_Item field.
                for (int i = 0; i < c_datas.Count; i++)
                {
                    if (c_datas[i].Part.Contains(Part)
                        && c_datas[i].InputName.Contains(InputName))
                    {
                        c_datas[i].SetCurrent(color);
                    }
                }
                ShowPartColorField();
            }
        }

        /// <summary>顯示衣服顏色</summary>
        private void ShowPartColorField()
        {
            // Serializes the body, feet and foot color records to JSON for text fields 0, 1 and 2,
            // reflecting the stored values after every change.
            string[] colors = new string[]
            {
                  JsonConvert.SerializeObject(a_Item.BodyColor),
                  JsonConvert.SerializeObject(a_Item.FeetColor),
                  JsonConvert.SerializeObject(a_Item.FootColor),
            };

            for (int i = 0; i < colors.Length; i++)
            {
                SetColorField?.Invoke(i, colors[i]);
            }
        }

        /// <summary>
        /// Reads the input named by InputName from the current part material, or returns white when
        /// no Part is set.
        /// </summary>
        private Color PartColor()
        {
            if (partMaterial != null)
            {
                return partMaterial.GetColor(InputName);
            }
            return UnityEngine.Color.white;
        }

        /// <summary>改變透明度</summary>
        public void ChangePartOpacity(float value)
        {
            // Writes _opacity on the current part material, then stores it through the third entry
            // of that part's trio (i = 2, 5 or 8), the only entries with SetOpacity.
            if (partMaterial != null)
            {
                partMaterial.SetFloat("_opacity", value);

                for (int i = 2; i < c_datas.Count; i += 3)
                {
                    if (c_datas[i].Part.Contains(Part))
                    {
                        c_datas[i].SetOpacity(value);
                    }
                }

                ShowPartColorField();
            }
        }

        /// <summary>
        /// Returns 0 when no Part has been chosen.
        /// </summary>
        private float PartOpacity()
        {
            if (partMaterial != null)
            {
                return partMaterial.GetFloat("_opacity");
            }
            return 0f;
        }
        /// <summary>
        /// Applies the color to the avatar, stores it in a_Item, and shows the converter's text
        /// form in field 3.
        /// </summary>
        public void ChangeHairColor(Color color)
        {
            avatar.ChangeHairColor(color);
            a_Item.HairColor = color;

            string value = new ColorConverter().FieldToString(a_Item.HairColor);

            SetColorField?.Invoke(3, value);
        }

        /// <summary>
        /// Reads the hair renderer material's _Color. ChangeBeard uses it to tint a beard piece
        /// that is being shown.
        /// </summary>
        private Color HairColor()
        {
            return avatar[RendererType.hair].material.GetColor("_Color");
        }



        #region Appearance
        /// <summary>改變AppearanceId</summary>
        public void ChangeAppearanceId(string id)
        {
            a_Item.Id = id;
        }
        /// <summary>改變AppearanceDesc</summary>
        public void ChangeAppearanceDesc(string desc)
        {
            a_Item.Desc = desc;
        }
        /// <summary>回傳Id，Desc</summary>
        public string[] A_ItmeIdDesc()
        {
            return new string[] { a_Item.Id, a_Item.Desc };
        }

        #endregion

        #region Wear
        /// <summary>改變 WearID</summary>
        public void ChangeWearId(string id)
        {
            w_Item.Id = id;
        }

        /// <summary>改變 WearDesc</summary>
        public void ChangeWearDesc(string desc)
        {
            w_Item.Desc = desc;
        }

        /// <summary>回傳Id，Desc</summary>
        public string[] W_ItmeIdDesc()
        {
            return new string[] { w_Item.Id, w_Item.Desc };
        }

        #endregion

        #region Morph
        /// <summary>改變 MorphID</summary>
        public void ChangeMorphId(string id)
        {
            m_Item.Id = id;
        }

        /// <summary>改變 MorphDesc</summary>
        public void ChangeMorphDesc(string desc)
        {
            m_Item.Desc = desc;
        }

        /// <summary>回傳Id，Desc</summary>
        public string[] M_ItmeIdDesc()
        {
            return new string[] { m_Item.Id, m_Item.Desc };
        }
        #endregion

        /// <summary>
        /// Picking a wear set first rebuilds every slot's option list for the current model, then
        /// loads the set (or an empty one) and selects its values. For a non-shared slot, RawName
        /// "acm1" with model "wa00000" has its third character "m" replaced by "w", giving "acw1",
        /// and only prefabs whose names start with "acw1" are listed.
        /// </summary>
        private void ChangeA_Wear(int index, string wearId)
        {
            for (int i = 0; i < w_Datas.Count; i++)
            {
                string bundlePath = (w_Datas[i].Point == AttachPointType.ha_Hand_L
                    || w_Datas[i].Point == AttachPointType.ha_Hand_R) ? "All_Weapon" : "All_Accessories";

                string path = string.Format("Assets/Character/{0}/Prefab/", bundlePath);

                // Replace swaps every occurrence of that character, and RawName keeps the change.
                // The next call therefore reads the swapped character, so loading an "ma" model
                // turns "acw1" back into "acm1".
                if (!w_Datas[i].IsShare)
                {
                    string displace = model.name.Substring(0, 1);
                    string raw = w_Datas[i].RawName.Substring(2, 1);
                    w_Datas[i].RawName = w_Datas[i].RawName.Replace(raw, displace);
                }
                w_Datas[i].Options = GetOptions(path, ".prefab", w_Datas[i].RawName);
                // A leading empty option lets a slot be cleared.
                w_Datas[i].Options.Insert(0, string.Empty);
                SetWgWearOptions(w_Datas[i].UiIndex, w_Datas[i].Options);
            }

            // The chosen-value list's element 0 is the current selection, so it is written
            // directly here.
            a_Wear[0] = wearId;

            // An empty id resets to a blank WearItem, and SetWear then selects the empty option in
            // every slot.
            if (a_Wear[0] == string.Empty)
            {
                w_Item = new WearItem().Clone();
                SetWear();
                return;
            }

            // When several saved sets share the id, the last one wins; with no match w_Item is
            // left as it was.
            for (int i = 0; i < w_Items.Count; i++)
            {
                if (w_Items[i].Id.Equals(wearId))
                {
                    w_Item = w_Items[i].Clone();
                }
            }

            SetWear();
        }

        /// <summary>
        /// An empty id resets the sliders to the formatter defaults. Otherwise the matching preset
        /// is applied through SetMorph, with the last one winning on duplicates and the previous
        /// preset kept when nothing matches.
        /// </summary>
        private void ChangeA_Morph(int index, string morphId)
        {
            a_Morph[0] = morphId;

            if (a_Morph[0] == string.Empty)
            {
                m_Item = new MorphItem().Clone();
                MorphDefault();
                return;
            }

            for (int i = 0; i < m_Items.Count; i++)
            {
                if (m_Items[i].Id.Equals(morphId))
                {
                    m_Item = m_Items[i].Clone();
                }
            }

            SetMorph();
        }

        /// <summary>
        /// Normalizes the multi-value lists, joins the wear, morph and color ids into comma
        /// strings, then merges a clone into a_Items by Id, sorts by Id and rewrites
        /// AppearanceItem.txt. The joins run before the Id check, so they change a_Item even when
        /// nothing is saved.
        /// </summary>
        public void AppearanceSave()
        {
            for (int i = 0; i < a_Datas.Count; i++)
            {
                if (a_Datas[i] is OptionsData)
                {
                    OptionsData data = a_Datas[i] as OptionsData;

                    if (data.GetStringList != null)
                    {
                        List<string> value = data.GetStringList();

                        // Drops the leading entry whenever it appears again later. ["b","a","b"]
                        // loses its first "b" at j = 2 and becomes ["a","b"]. These are the same
                        // list objects the widgets' descriptors point to.
                        for (int j = 1; j < value.Count; j++)
                        {
                            if (value[0].Equals(value[j]))
                            {
                                value.RemoveAt(0);
                            }
                        }
                    }
                }
            }

            a_Item.WearingId = string.Empty;

            // a_Wear ["x","y"] becomes "x,y"; a single empty entry becomes "".
            for (int i = 0; i < a_Wear.Count; i++)
            {
                if (i != 0)
                {
                    a_Item.WearingId += ",";
                }
                a_Item.WearingId += a_Wear[i];
            }

            a_Item.MorphId = string.Empty;

            for (int i = 0; i < a_Morph.Count; i++)
            {
                if (i != 0)
                {
                    a_Item.MorphId += ",";
                }
                a_Item.MorphId += a_Morph[i];
            }

            a_Item.ColorsId = string.Empty;

            for (int i = 0; i < a_Color.Count; i++)
            {
                if (i != 0)
                {
                    a_Item.ColorsId += ",";
                }
                a_Item.ColorsId += a_Color[i];
            }

            if (!CheckId(a_Item))
            {
                return;
            }
            // Saving a clone keeps later edits of a_Item out of the stored list.
            AppearanceItem save = a_Item.Clone();
            // CheckSame replaces an entry with the same Id in place, so only a new Id is appended.
            AppearanceItem same = CheckSame(save, a_Items);

            if (same == null)
            {
                a_Items.Add(save);
            }

            a_Items.Sort((x, y) => x.Id.CompareTo(y.Id));
            FileHelperEngine<AppearanceItem> engine = new FileHelperEngine<AppearanceItem>(Encoding.UTF8);

            // The file sits under Mod/Config/TextFiles next to the data folder's parent.
            // StreamWriter overwrites it with every record each time.
            using (StreamWriter write = new StreamWriter(
                Path.GetDirectoryName(Application.dataPath) + "/Mod/Config/TextFiles/AppearanceItem.txt"))
            {
                engine.WriteStream(write, a_Items);
            }
        }

        /// <summary>
        /// Uses the same merge-by-Id and sort as AppearanceSave, but writes record by record with
        /// the async engine, so a record that fails is logged and skipped. Afterwards the 配件
        /// dropdown's options are rebuilt from w_Items with a leading empty entry, and the saved Id
        /// is selected again.
        /// </summary>
        public void WearSave()
        {
            if (!CheckId(w_Item))
            {
                return;
            }

            WearItem save = w_Item.Clone();
            WearItem same = CheckSame(save, w_Items);

            if (same == null)
            {
                w_Items.Add(save);
            }

            w_Items.Sort((x, y) => x.Id.CompareTo(y.Id));

            var resultFile = Path.GetDirectoryName(Application.dataPath) + "/Mod/Config/TextFiles/WearItem.txt";
            FileHelperAsyncEngine<WearItem> engine = new FileHelperAsyncEngine<WearItem>(Encoding.UTF8);

            using (engine.BeginWriteFile(resultFile))
            {
                foreach (WearItem item in w_Items)
                {
                    try
                    {
                        engine.WriteNext(item);
                    }
                    catch (Exception)
                    {
                        Logger.LogError("ERROR");
                    }
                }
            }

            // The dropdown is found by its display Name, so this step depends on that label
            // staying "配件".
            var currentId = w_Item.Id;
            for (int i = 0; i < a_Datas.Count; i++)
            {
                if (a_Datas[i].Name.Equals("配件"))
                {
                    var optionsData = a_Datas[i] as OptionsData;
                    optionsData.Options = GetOptions(w_Items);
                    optionsData.Options.Insert(0, string.Empty);
                    SetWgOptions(optionsData.UiIndex, optionsData.Options);

                    for (int j = 0; j < optionsData.Options.Count; j++)
                    {
                        if (optionsData.Options[j].Equals(currentId))
                        {
                            SetWgOptionsValue(optionsData.UiIndex, j);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires a non-empty Id. The cast means T must be an Item, which holds for all three
        /// item types saved here.
        /// </summary>
        private bool CheckId<T>(T current)
        {
            Item item = current as Item;

            if (item.Id == string.Empty
                || item.Id == null)
            {
                Logger.LogError("請輸入ID");
                return false;
            }
            return true;
        }

        /// <summary>
        /// On an Id match it overwrites that slot with current and returns it, so a non-null result
        /// means the entry was replaced. default, which is null for these classes, tells the caller
        /// to append.
        /// </summary>
        private T CheckSame<T>(T current, List<T> items)
        {
            Item item = current as Item;

            for (int i = 0; i < items.Count; i++)
            {
                if ((items[i] as Item).Id.Equals(item.Id))
                {
                    items[i] = current;
                    return items[i];
                }
            }
            return default;
        }

        public void AppearanceLoad()
        {
            Load(a_Items, AppearanceLoadData);
        }

        public void AppearanceSearch(string id)
        {
            LoadBySearch(a_Items, id, AppearanceLoadData);
        }

        public void WearLoad()
        {
            Load(w_Items, WearLoadData);
        }

        public void WearSearch(string id)
        {
            LoadBySearch(w_Items, id, WearLoadData);
        }

        /// <summary>
        /// Keeps items whose Id contains the search text (case-sensitive), formats each as
        /// "Id/Desc", and hands the list to SetLoadView with the load callback. An empty search
        /// string matches every item.
        /// </summary>
        private void LoadBySearch<T>(List<T> items, string id, UnityAction<string> loadData) where T : Item
        {
            List<T> targetItems = new List<T>();

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Id.Contains(id))
                {
                    targetItems.Add(items[i]);
                }
            }
            List<string> texts = new List<string>();

            for (int i = 0; i < targetItems.Count; i++)
            {
                // Only these three item types produce a line; any other Item subclass would be
                // skipped.
                if (targetItems[i] is AppearanceItem)
                {
                    AppearanceItem item = targetItems[i] as AppearanceItem;
                    texts.Add(item.Id + "/" + item.Desc);
                }
                else if (targetItems[i] is WearItem)
                {
                    WearItem item = targetItems[i] as WearItem;
                    texts.Add(item.Id + "/" + item.Desc);
                }
                else if (targetItems[i] is MorphItem)
                {
                    MorphItem item = targetItems[i] as MorphItem;
                    texts.Add(item.Id + "/" + item.Desc);
                }
            }

            SetLoadView(texts, loadData);
        }

        /// <summary>
        /// Same listing as LoadBySearch, without the Id filter.
        /// </summary>
        private void Load<T>(List<T> items, UnityAction<string> loadData)
        {
            List<string> texts = new List<string>();

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] is AppearanceItem)
                {
                    AppearanceItem item = items[i] as AppearanceItem;
                    texts.Add(item.Id + "/" + item.Desc);
                }
                else if (items[i] is WearItem)
                {
                    WearItem item = items[i] as WearItem;
                    texts.Add(item.Id + "/" + item.Desc);
                }
                else if (items[i] is MorphItem)
                {
                    MorphItem item = items[i] as MorphItem;
                    texts.Add(item.Id + "/" + item.Desc);
                }
            }
            SetLoadView(texts, loadData);
        }

        /// <summary>
        /// The last item with an equal Id wins. With no match, default(T) is passed to setItem.
        /// </summary>
        private void LoadData<T>(string id, List<T> items, Action<T> setItem)
        {
            T item = default;

            for (int i = 0; i < items.Count; i++)
            {
                if ((items[i] as Item).Id == id)
                {
                    item = items[i];
                }
            }
            setItem(item);
        }

        /// <summary>
        /// The loaded item is cloned so edits stay out of the saved list until the next save.
        /// </summary>
        private void AppearanceLoadData(string id)
        {
            LoadData(id, a_Items, (item) =>
            {
                a_Item = item.Clone();
            });
            // Raised before AppearanceSetData so the model reload it triggers keeps the loaded
            // scar, lips and makeup instead of reading them from the material.
            lockSetting = true;
            AppearanceSetData();
        }

        /// <summary>
        /// lockSetting is not raised here, so the reload takes scar and makeup values from the new
        /// model's material.
        /// </summary>
        public void AppearanceReset()
        {
            a_Item = AppearanceItem.Default.Clone();
            AppearanceSetData();
        }

        /// <summary>
        /// Copies a_Item's comma-joined ids back into a_Wear, a_Morph and a_Color and repoints each
        /// StringList. It then selects the saved model in widget 0 so the model reloads and
        /// SetAppearance pushes everything else, and clears lockSetting at the end.
        /// </summary>
        private void AppearanceSetData()
        {
            SetIdValue(a_Item.Id);
            SetDescValue(a_Item.Desc);

            // The old list is cleared, then replaced by a new list when ids exist. That is why
            // StringList must be repointed below.
            a_Wear.Clear();
            if (!string.IsNullOrEmpty(a_Item.WearingId))
            {
                List<string> items = new List<string>();
                // "a, b" splits and trims to ["a","b"].
                string[] result = a_Item.WearingId.Split(',');
                items.AddRange(result);
                items = items.ConvertAll((x) => x.Trim());
                a_Wear = new List<string>(items);
            }
            else
            {
                a_Wear.Add(string.Empty);
            }

            a_Morph.Clear();
            if (!string.IsNullOrEmpty(a_Item.MorphId))
            {
                List<string> items = new List<string>();
                string[] result = a_Item.MorphId.Split(',');
                items.AddRange(result);

                items = items.ConvertAll((x) => x.Trim());
                a_Morph = new List<string>(items);
            }
            else
            {
                a_Morph.Add(string.Empty);
            }

            a_Color.Clear();
            if (!string.IsNullOrEmpty(a_Item.ColorsId))
            {
                a_Color = new List<string>(a_Item.ColorsId.Split(',').Select((x) => x.Trim()));
            }
            else
            {
                a_Color.Add(string.Empty);
            }

            for (int i = 0; i < a_Datas.Count; i++)
            {
                if (a_Datas[i] is OptionsData)
                {
                    OptionsData data = a_Datas[i] as OptionsData;

                    if (data.GetStringList != null)
                    {
                        // StringList was captured when the descriptor was built. After a_Item or
                        // these lists are replaced it must be repointed, or Add and Remove would
                        // edit a list nothing reads.
                        data.StringList = data.GetStringList();
                    }
                }
            }

            OptionsData optionsData = a_Datas[0] as OptionsData;


            // If the saved model name is not among the options, widget 0 is not changed and no
            // reload happens.
            for (int i = 0; i < optionsData.Options.Count; i++)
            {
                string item = optionsData.Item();

                if (optionsData.Options[i].Equals(item))
                {
                    SetWgOptionsValue(0, i);
                }
            }
            lockSetting = false;
        }

        /// <summary>
        /// A new blank set is applied through the same path as a loaded one.
        /// </summary>
        public void WearReset()
        {
            w_Item = new WearItem().Clone();
            WearSetData();
        }

        private void WearLoadData(string id)
        {
            LoadData(id, w_Items, (item) =>
            {
                w_Item = item.Clone();
            });
            WearSetData();
        }

        /// <summary>
        /// Shows the set's Id and Desc, then selects its values in the widgets.
        /// </summary>
        private void WearSetData()
        {
            SetIdValue(w_Item.Id);
            SetDescValue(w_Item.Desc);

            SetWear();
        }

        /// <summary>
        /// Selects, for each slot, the option equal to its stored name, treating null as empty,
        /// then turns on the saved beard toggles. ChangeA_Wear must have built the option lists
        /// first, or no slot finds its value.
        /// </summary>
        private void SetWear()
        {
            for (int i = 0; i < w_Datas.Count; i++)
            {
                for (int j = 0; j < w_Datas[i].Options.Count; j++)
                {
                    string item = w_Datas[i].Item();
                    if (item == null)
                    {
                        item = string.Empty;
                    }
                    if (w_Datas[i].Options[j].Equals(item))
                    {
                        SetWgWearOptionsValue(w_Datas[i].UiIndex, j);
                    }
                }
            }
            // For each saved beard name, toggle j turns on when that name contains the name of
            // beard child j. The loop stops if the head point has no children. Toggles are only
            // turned on here, never off.
            for (int i = 0; i < w_Item.Beard.Count && avatar[AttachPointType.ha_Head_F].childCount > 0; i++)
            {
                Transform beard = avatar[AttachPointType.ha_Head_F].GetChild(0).transform;
                var beardCount = beard.childCount;
                for (int j = 0; j < beardCount; j++)
                {
                    string beardName = beard.GetChild(j).name;
                    if (w_Item.Beard[i].Contains(beardName))
                    {
                        SetWgBreadValue(j, true);
                    }
                }
            }
        }

        /// <summary>
        /// Attaches the chosen accessory or weapon to the slot's point, or clears the point for an
        /// empty name. It then re-links blend shapes on the attached meshes to their Bind morph
        /// control. The two hand points load from All_Weapon and every other point from
        /// All_Accessories.
        /// </summary>
        private void ChangeWear(int index, string modelName)
        {
            AttachPointType point = w_Datas[index].Point;
            string path = string.Empty;

            if (modelName != string.Empty)
            {
                // Clears the point first so the new prefab replaces the old one instead of being
                // added beside it.
                avatar.ChangePart(point, string.Empty);
                string bundlePath = (point == AttachPointType.ha_Hand_L
                                 || point == AttachPointType.ha_Hand_R) ? "All_Weapon" : "All_Accessories";

                path = string.Format("Character/{0}/Prefab/{1}.prefab", bundlePath, modelName);
            }
            avatar.ChangePart(point, path);
            SkinnedMeshRenderer[] skins = avatar[point].GetComponentsInChildren<SkinnedMeshRenderer>();

            if (skins == null || skins.Length == 0)
            {
                return;
            }

            for (int i = 0; i < skins.Length; i++)
            {
                if (skins[i].sharedMesh.blendShapeCount > 0)
                {
                    for (int j = 0; j < skins[i].sharedMesh.blendShapeCount; j++)
                    {
                        string shapeName = skins[i].sharedMesh.GetBlendShapeName(j);
                        // Shapes that are not in morphData are ignored. The parent id must name a
                        // BindMorphControl, because the cast result is used without a check.
                        if (!morphData.TryGetValue(shapeName, out string key))
                            continue;
                        if (controls.ContainsKey(key))
                        {
                            var bindControl = controls[key] as BindMorphControl;
                            // Removes the first child control registered for this point, whose
                            // RawName holds the point's name, so the previous attachment is no
                            // longer driven. Breaking right after Remove ends the enumeration of
                            // the changed list.
                            foreach (var control in bindControl.Controls)
                            {
                                if (control.RawName.Contains(point.ToString()))
                                {
                                    bindControl.Controls.Remove(control);
                                    break;
                                }
                            }

                            // For an empty name the method returns after the first unlink.
                            if (modelName == "")
                                return;
                            skins[i].SetBlendShapeWeight(j, bindControl.Value);
                            // The new mesh is registered under the point's name with blend shape
                            // index 0, and it starts at the bind's current value.
                            bindControl.Controls.Add(new SingleMorphControl(skins[i], point.ToString(), "", 0));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggle index i is child i of the head-front point's first child. Turning it on passes
        /// the piece to avatar._ChangeBeard, tints it with the current hair color and records its
        /// name once in w_Item.Beard. Turning it off hides the piece and removes the name.
        /// </summary>
        private void ChangeBeard(int index, bool bOpen)
        {
            if (avatar[AttachPointType.ha_Head_F].childCount <= 0)
            {
                return;
            }
            var obj = avatar[AttachPointType.ha_Head_F].GetChild(0).gameObject;
            var beardObj = obj.transform.GetChild(index);
            var target = w_Item.Beard.Find((x) => x == beardObj.name);

            if (bOpen)
            {
                avatar._ChangeBeard(obj, beardObj.name);
                Color color = HairColor();
                beardObj.GetComponent<SkinnedMeshRenderer>().material.SetColor("_Color", color);

                if (target != null)
                {
                    return;
                }
                w_Item.Beard.Add(beardObj.name);
            }
            else
            {
                beardObj.gameObject.SetActive(false);

                if (target == null)
                {
                    return;
                }
                w_Item.Beard.Remove(beardObj.name);
            }
        }

        #region Morph
        /// <summary>
        /// Builds morph controls in two passes. First, each blend shape on the model's skinned
        /// meshes gets a SingleMorphControl keyed by shape name. The formatter rows then open
        /// groups, create Pair (type 1) and Bind (type 2) parents, or rename shape controls. A
        /// final loop links each row to its parent and drops the child from its group, so only the
        /// parent gets a widget.
        /// </summary>
        private void MorphFormatterConverter()
        {
            byte[] buffer = Game.Resource.LoadBytes("Config/MorphFormatter.txt");
            string text = Encoding.UTF8.GetString(buffer);
            group = new List<ControlGroup>();
            controls = new Dictionary<string, MorphControl>();
            SkinnedMeshRenderer[] skins = model.GetComponentsInChildren<SkinnedMeshRenderer>();
            Dictionary<string, MorphControl> dict = new Dictionary<string, MorphControl>();

            for (int j = 0; j < skins.Length; j++)
            {
                if (skins[j].sharedMesh == null)
                    continue;
                for (int k = 0; k < skins[j].sharedMesh.blendShapeCount; k++)
                {
                    string key = skins[j].sharedMesh.GetBlendShapeName(k);
                    SingleMorphControl control = new SingleMorphControl(skins[j], key, "Test", k);
                    // A shape name present on two meshes makes both Add calls throw, so shape
                    // names must be unique across the model.
                    dict.Add(key, control);
                    controls.Add(key, control);
                }
            }

            using (StringReader sr = new StringReader(text))
            {
                string line = string.Empty;
                List<MorphData> formatters = new List<MorphData>();

                morphData.Clear();

                while ((line = sr.ReadLine()) != null)
                {
                    // A row starting with 類型 opens a new group named by its third
                    // whitespace-separated token. Every later control row goes into the most
                    // recent group, so the file must open a group before its first control row.
                    if (line.StartsWith("類型"))
                    {
                        group.Add(new ControlGroup { Name = line.Split()[2] });
                        continue;
                    }
                    else if (line.StartsWith("morpher"))
                    {
                        // Rows starting with "morpher" are skipped.
                        continue;
                    }
                    // Tab-separated columns are id, name, parent id, type and an optional initial
                    // value; a missing or unparsable type counts as 0.
                    string[] result = line.Split('\t');
                    string id = result[0];//ID
                    string name = result[1];//名稱
                    string PID = result[2];//PID
                    int type = 0;//類型
                    int.TryParse(result[3], out type);
                    float init = 0;//初始值

                    if (result.Length > 4)
                    {
                        float.TryParse(result[4], out init);
                        // Stored as the distance from 0.5, so a file value of 0.8 gives 0.3 and so
                        // does 0.2. Without the column the value stays 0.
                        init = Mathf.Abs(init - 0.5f);
                    }
                    formatters.Add(new MorphData
                    {
                        Id = id,
                        Name = name,
                        ParentId = PID,
                        Type = type,
                        InitValue = init
                    });

                    // Every row with an id maps it to its parent id, even when the parent column
                    // is empty.
                    if (!string.IsNullOrEmpty(result[0]))
                    {
                        morphData.Add(result[0], result[2]);
                    }
                    MorphControl control = null;

                    switch (type)
                    {
                        case 1:
                            control = new PairMoprhControl { RawName = id, Name = name, InitValue = init }; ;
                            try
                            {
                                // A duplicate pair id is only logged, and the new control is still
                                // added to the group.
                                dict.Add(id, control);
                            }
                            catch (Exception)
                            {
                                Logger.Log(id);
                            }
                            break;
                        case 2:
                            control = new BindMorphControl { RawName = id, Name = name, InitValue = init };
                            // A duplicate bind id throws here, unlike the pair case.
                            dict.Add(id, control);
                            break;
                        default:
                            // Type 0, or any other number, only renames an existing blend-shape
                            // control and sets its initial value. An id with no matching shape
                            // produces no control.
                            if (dict.ContainsKey(id))
                            {
                                dict[id].Name = name;
                                dict[id].InitValue = init;
                                control = dict[id];
                            }
                            break;
                    }

                    if (control != null)
                    {
                        group[group.Count - 1].Controls.Add(control);
                    }
                }

                foreach (MorphData item in formatters)
                {
                    // Linking needs both ids known and a non-empty parent id.
                    if (dict.ContainsKey(item.Id) && dict.ContainsKey(item.ParentId) && !string.IsNullOrEmpty(item.ParentId))
                    {
                        if (dict[item.ParentId] is PairMoprhControl)
                        {
                            PairMoprhControl parent = dict[item.ParentId] as PairMoprhControl;

                            // The first child fills Left and the second fills Right; a third is
                            // logged and ignored.
                            if (parent.Left == null)
                            {
                                parent.Left = dict[item.Id];
                            }
                            else if (parent.Right == null)
                            {
                                parent.Right = dict[item.Id];
                            }
                            else
                            {
                                Logger.LogError("Full !!Parent:" + dict[item.ParentId].RawName + "  //  Item:" + dict[item.Id].RawName);
                            }
                        }
                        else if (dict[item.ParentId] is BindMorphControl)
                        {
                            // A Bind parent is added to controls when its first child links, so
                            // MorphSave stores its value. Pair parents are never added.
                            if (!controls.ContainsKey(item.ParentId))
                            {
                                controls.Add(item.ParentId, dict[item.ParentId]);
                            }
                            (dict[item.ParentId] as BindMorphControl).Controls.Add(dict[item.Id]);
                        }
                        // The child is removed from whichever group listed it, leaving only its
                        // parent visible.
                        ControlGroup cGroup = group.Find((x) => x.Controls.IndexOf(dict[item.Id]) != -1);

                        if (cGroup != null)
                        {
                            cGroup.Controls.Remove(dict[item.Id]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when a control named "f_02_b" exists. Its value goes to blend shape 0 of the
        /// body and feet renderers and of the first skinned renderer under each attach point. At
        /// the head-front point the second child is used and value switches to control "g", which
        /// then stays in effect for every point enumerated after it.
        /// </summary>
        private void ApplyMorph()
        {
            if (controls.ContainsKey("f_02_b"))
            {
                float value = controls["f_02_b"].Value;

                if (avatar[RendererType.body].sharedMesh != null
                    && avatar[RendererType.body].sharedMesh.blendShapeCount > 0)
                {
                    avatar[RendererType.body].SetBlendShapeWeight(0, value);
                }

                if (avatar[RendererType.feet].sharedMesh != null
                    && avatar[RendererType.feet].sharedMesh.blendShapeCount > 0)
                {
                    avatar[RendererType.feet].SetBlendShapeWeight(0, value);
                }

                foreach (AttachPointType item in Enum.GetValues(typeof(AttachPointType)))
                {
                    Transform transform = avatar[item];

                    if (item == AttachPointType.ha_Head_F)
                    {
                        // A head-front point with one child or none is skipped; otherwise the
                        // control "g" must exist.
                        if (transform.childCount <= 1)
                        {
                            continue;
                        }
                        transform = transform.GetChild(1);
                        value = controls["g"].Value;
                    }

                    if (transform == null)
                    {
                        Logger.Log(string.Format("{0} : Can't find {1}",
                            nameof(AvatarComponent), item));
                        continue;
                    }
                    SkinnedMeshRenderer skinned = transform.GetComponentInChildren< SkinnedMeshRenderer>();

                    if (skinned == null)
                    {
                        continue;
                    }
                    skinned.SetBlendShapeWeight(0, value);
                }
            }
        }
        /// <summary>
        /// Parses the formatter for the current model, then asks the view for one group widget per
        /// group and one control per entry. Pair controls with neither side set are hidden. Entries
        /// whose RawName contains "body_e" are hidden when the model has neither a body01 nor a
        /// body02 control.
        /// </summary>
        private void InitMorph()
        {
            MorphFormatterConverter();

            CreateMorphGroup("WgMorphGroup", group.Count);
            // ResetControls runs after the group widgets exist and before any control widget is
            // created for them.
            ResetControls();
            for (int i = 0; i < group.Count; i++)
            {
                // i and j are copied into locals so each callback keeps its own indexes after the
                // loops move on.
                int index = i;
                CreateMorphControl("WgMorphControl", index, group[index].Controls.Count);
                SetMorphGroupAction(index, () => MorphGroupRandom(index));

                SetGroupTitle(index, group[i].Name);
                for (int j = 0; j < group[i].Controls.Count; j++)
                {
                    int cIndex = j;
                    string right = string.Empty;
                    string name = string.Empty;

                    if (group[i].Controls[j] is PairMoprhControl)
                    {
                        PairMoprhControl pair = group[i].Controls[j] as PairMoprhControl;
                        name = pair.Left == null ? "NULL" : pair.Left.Name;
                        right = pair.Right == null ? "NULL" : pair.Right.Name;
                        if (name == "NULL" && right == "NULL")
                        {
                            SetControlShow(index, cIndex, false);
                            continue;
                        }
                    }
                    else
                    {
                        name = group[i].Controls[j].Name;
                        //每個arr的特例，通常是所有key有哪些只是單獨顯示
                        if (group[i].Controls[j].RawName.Contains("body_e") && !controls.ContainsKey("body02")
                            && !controls.ContainsKey("body01"))
                        {
                            SetControlShow(index, cIndex, false);
                            continue;
                        }
                    }
                    SetControlShow(index, cIndex, true);
                    SetContorolTitle(index, cIndex, name, right);
                    SetMorphControlAction(index, cIndex, (value) =>
                    {
                        // The slider's 0..1 is scaled to 0..100; 0.5 gives 50, the neutral point
                        // of a pair control.
                        group[index].Controls[cIndex].Value = value * 100;
                    });
                }
            }
        }

        /// <summary>
        /// Serializes every entry in controls as "key,value," pairs into MorphCodeDes: live
        /// blend-shape weights for shape controls and stored values for Bind parents. It then
        /// merges, sorts and rewrites MorphItem.txt and refreshes the 變形 dropdown the same way
        /// WearSave refreshes 配件.
        /// </summary>
        public void MorphSave()
        {
            string value = string.Empty;

            foreach (var item in controls)
            {
                Logger.Log("control.Key: " + item.Key + "||||control.Value: " + item.Value +
                    "||||control.Value.Value: " + item.Value.Value);
                // Two controls a = 10 and b = 0 give "a,10,b,0,". The trailing comma is dropped
                // again when SetMorph splits with RemoveEmptyEntries.
                value += item.Key + "," + item.Value.Value + ",";
            }

            m_Item.MorphCodeDes = value;

            if (!CheckId(m_Item))
            {
                return;
            }

            MorphItem result = m_Item.Clone();
            MorphItem same = CheckSame(result, m_Items);

            if (same == null)
            {
                m_Items.Add(result);
            }
            m_Items.Sort((x, y) => x.Id.CompareTo(y.Id));
            FileHelperEngine<MorphItem> engine = new FileHelperEngine<MorphItem>(Encoding.UTF8);
            StreamWriter write = new StreamWriter(
                Path.GetDirectoryName(Application.dataPath) + "/Mod/Config/TextFiles/MorphItem.txt");
            engine.WriteStream(write, m_Items);

            write.Dispose();
            write.Close();

            // The dropdown is found by its display Name "變形", and the saved Id is selected again.
            var currentId = m_Item.Id;
            for (int i = 0; i < a_Datas.Count; i++)
            {
                if (a_Datas[i].Name.Equals("變形"))
                {
                    var optionsData = a_Datas[i] as OptionsData;
                    optionsData.Options = GetOptions(m_Items);
                    optionsData.Options.Insert(0, string.Empty);
                    SetWgOptions(optionsData.UiIndex, optionsData.Options);

                    for (int j = 0; j < optionsData.Options.Count; j++)
                    {
                        if (optionsData.Options[j].Equals(currentId))
                        {
                            SetWgOptionsValue(optionsData.UiIndex, j);
                        }
                    }
                }
            }
        }

        public void MorphLoad()
        {
            Load(m_Items, MorphLoadData);
        }

        public void MorphSearch(string id)
        {
            LoadBySearch(m_Items, id, MorphLoadData);
        }

        private void MorphLoadData(string id)
        {
            LoadData(id, m_Items, (item) =>
            {
                m_Item = item.Clone();
            });
            MorphSetData();
        }

        private void MorphSetData()
        {
            SetIdValue(m_Item.Id);
            SetDescValue(m_Item.Desc);
            SetMorph();
        }

        /// <summary>
        /// Clears the preset fields and sets every slider to its formatter initial value.
        /// </summary>
        public void MorphReset()
        {
            m_Item = new MorphItem().Clone();
            SetIdValue(m_Item.Id);
            SetDescValue(m_Item.Desc);
            MorphDefault();
        }

        /// <summary>
        /// Sends each control's InitValue to its widget. Morph values are not written here
        /// directly; any model change comes from the control action registered in InitMorph.
        /// </summary>
        private void MorphDefault()
        {
            for (int i = 0; i < group.Count; i++)
            {
                int groupIndex = i;
                for (int j = 0; j < group[i].Controls.Count; j++)
                {
                    int index = j;
                    string morphName = group[groupIndex].Controls[index].RawName;
                    float morphValue = group[groupIndex].Controls[index].InitValue;
                    SetMorphControlValue(groupIndex, index, morphValue);
                }
            }
        }

        /// <summary>
        /// Parses MorphCodeDes into a name-to-value map and sets each control widget, falling back
        /// to MorphReset when the data is empty. Pair widgets are rebuilt from their sides: right
        /// 50 gives 50/2+50 = 75, shown as 0.75; right 0 with left 60 gives -(60/2)+50 = 20, shown
        /// as 0.2.
        /// </summary>
        private void SetMorph()
        {
            Dictionary<string, float> morphControls = new Dictionary<string, float>();
            string datas = m_Item.MorphCodeDes;

            if (string.IsNullOrEmpty(datas))
            {
                MorphReset();
                return;
            }

            string[] strList = datas.Split(new char[] { ',' },
                StringSplitOptions.RemoveEmptyEntries);

            // Entries alternate key and value. An odd count or a repeated key throws.
            for (int i = 0; i < strList.Length; i += 2)
            {
                morphControls.Add(strList[i], float.Parse(strList[i + 1],
                    System.Globalization.CultureInfo.InvariantCulture));
            }

            for (int i = 0; i < group.Count; i++)
            {
                for (int j = 0; j < group[i].Controls.Count; j++)
                {
                    if (group[i].Controls[j] is PairMoprhControl)
                    {
                        PairMoprhControl pairControl = group[i].Controls[j] as PairMoprhControl;
                        if (pairControl.Right != null && pairControl.Left != null)
                        {
                            if (!morphControls.ContainsKey(pairControl.Right.RawName))
                            {
                                Debug.LogError("RightKey:" + pairControl.Right.RawName);
                                continue;
                            }
                            float valueFromRight = morphControls[pairControl.Right.RawName];

                            if (!morphControls.ContainsKey(pairControl.Left.RawName))
                            {
                                Debug.LogError("LeftKey:" + pairControl.Left.RawName);
                                continue;
                            }
                            float valueFromLeft = morphControls[pairControl.Left.RawName];
                            float result = 0;

                            if (valueFromRight != 0)
                            {
                                result = (valueFromRight / 2) + 50;
                            }
                            else
                            {
                                result = -(valueFromLeft / 2) + 50;
                            }
                            SetMorphControlValue(i, j, result / 100);
                        }
                    }
                    else
                    {
                        string key = group[i].Controls[j].RawName;

                        if (morphControls.ContainsKey(key))
                        {
                            // Non-pair controls are shown at the stored value divided by 100. A
                            // key absent from the data is logged and its widget left unchanged.
                            SetMorphControlValue(i, j, morphControls[key] / 100);
                        }
                        else
                        {
                            Logger.LogError("確認是否有key:" + key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets each control in one group to a random whole percentage. The int overload of
        /// Random.Range excludes 100, so values run from 0.00 to 0.99. ApplyMorph then runs.
        /// </summary>
        private void MorphGroupRandom(int index)
        {

            for (int i = 0; i < group[index].Controls.Count; i++)
            {
                int value = UnityEngine.Random.Range(0, 100);
                SetMorphControlValue(index, i, value / 100f);
            }
            ApplyMorph();
        }

        #region class

        /// <summary>
        /// Descriptor for a dropdown. Value is the selected index; setting it calls OnValueChange
        /// with the option text and then SetCurrent, so handlers see the new name before a_Item or
        /// w_Item records it. The index must fall within Options.
        /// </summary>
        private class OptionsData : CurrentData
        {
            private int _value;

            /// <summary>配件點位</summary>
            public AttachPointType Point { get; set; }
            /// <summary>是否共用</summary>
            public bool IsShare { get; set; }
            /// <summary>設定當前值</summary>
            public Action<string> SetCurrent { get; set; }
            /// <summary>改變值</summary>
            public Action<int, string> OnValueChange { get; set; }
            /// <summary>
            /// The multi-value list edited by Add and Remove; its element 0 is the current value.
            /// </summary>
            public List<string> StringList { get; set; }
            public List<string> Options { get; set; }
            public UnityAction Add { get; set; }
            public UnityAction Remove { get; set; }
            /// <summary>
            /// none marks entries that are not body parts. ChangePart, SetAppearance and
            /// LoadCharacterModel branch on it.
            /// </summary>
            public RendererType Part { get; set; } = RendererType.none;
            public Func<string> Item { get; set; }
            public Func<List<string>> GetStringList { get; set; }

            public int Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    _value = value;
                    OnValueChange?.Invoke(UiIndex, Options[_value]);
                    SetCurrent?.Invoke(Options[_value]);
                }
            }

            public OptionsData()
            {
                Options = new List<string>();
            }
        }

        /// <summary>
        /// Value is the raw 0..1 slider position, and OnValueChange maps it. Ratio and Differ
        /// default to 1 and 0 and are only passed to the view.
        /// </summary>
        private class SliderData : CurrentData
        {
            private float _value;

            public Action<int, float> OnValueChange { get; set; }
            /// <summary>當前值</summary>
            public Func<float> Item { get; set; }
            public float Ratio { get; set; } = 1;
            public float Differ { get; set; }

            public float Value
            {
                get { return _value; }
                set { _value = value; OnValueChange?.Invoke(UiIndex, _value); }
            }
        }

        private class ButtonData : CurrentData
        {
            public UnityAction OnClick { get; set; }
        }

        /// <summary>
        /// Fields shared by all descriptors. RawName is a shader property name for appearance
        /// entries and an asset name prefix for wear entries.
        /// </summary>
        private class CurrentData
        {
            public int UiIndex { get; set; }
            public string UIType { get; set; }
            public string Name { get; set; }
            public string RawName { get; set; }
        }

        /// <summary>
        /// Links one shader color input of one part to getter and setter lambdas on a_Item.
        /// </summary>
        private class ColorData
        {
            public string Part { get; set; }
            public string InputName { get; set; }
            public Action<Color> SetCurrent { get; set; }
            public Func<Color> Item { get; set; }
            public Action<float> SetOpacity { get; set; }
            public Func<float> Opacity { get; set; }
        }

        private class MorphData
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string ParentId { get; set; }
            /// <summary>類型1.Pair 2.Bind</summary>
            public int Type { get; set; }
            /// <summary>初始值</summary>
            public float InitValue { get; set; }

        }

        /// <summary>
        /// One morph widget group; the order of Controls is the order of its widgets.
        /// </summary>
        public class ControlGroup
        {
            public string Name { get; set; }
            public List<MorphControl> Controls { get; set; }

            public ControlGroup()
            {
                Controls = new List<MorphControl>();
            }
        }

        /// <summary>
        /// Base morph control, with Value on a 0..100 scale. InitValue holds the formatter's
        /// initial value as adjusted during parsing.
        /// </summary>
        public class MorphControl
        {
            public string Name { get; set; }
            public string RawName { get; set; }
            public int Index { get; protected set; }
            public virtual float Value { get; set; }
            public float InitValue { get; set; }
        }

        /// <summary>
        /// Drives one blend shape of one renderer. Value reads the live weight, so saved values
        /// reflect what the mesh shows. Writes are dropped when the renderer or its mesh is gone,
        /// or when Index is beyond the mesh's shape count.
        /// </summary>
        public class SingleMorphControl : MorphControl
        {
            private SkinnedMeshRenderer renderer;

            public override float Value
            {
                get
                {
                    return renderer.GetBlendShapeWeight(Index);
                }
                set
                {
                    if (renderer == null || renderer.sharedMesh == null)
                    {
                        return;
                    }

                    if (renderer.sharedMesh.blendShapeCount > Index)
                    {
                        renderer.SetBlendShapeWeight(Index, value);
                    }
                }
            }

            public SingleMorphControl(SkinnedMeshRenderer renderer, string rawName, string name, int index)
            {
                this.renderer = renderer;
                this.RawName = rawName;
                this.Name = name;
                this.Index = index;
            }
        }

        /// <summary>
        /// Splits one 0..100 value around 50 into two opposite shapes. 75 sets Left to 0 and Right
        /// to (75-50)*2 = 50; 20 sets Left to 60 and Right to 0; 50 sets both to 0. When either
        /// side is unset the write is ignored and the stored value stays.
        /// </summary>
        public class PairMoprhControl : MorphControl
        {
            private float _value;

            public MorphControl Left { get; set; }
            public MorphControl Right { get; set; }

            public override float Value
            {
                get { return _value; }
                set
                {
                    if (Left == null || Right == null)
                        return;
                    if (value > 50f)
                    {
                        Left.Value = 0;
                        Right.Value = Mathf.Abs(value - 50f) * 2;
                    }
                    else
                    {
                        Left.Value = Mathf.Abs(value - 50f) * 2;
                        Right.Value = 0;
                    }
                    _value = value;
                }
            }
        }

        /// <summary>
        /// Forwards the same value to every child control. A child that throws is logged, and the
        /// remaining children are still updated.
        /// </summary>
        public class BindMorphControl : MorphControl
        {
            private float _value;

            public List<MorphControl> Controls { get; set; }
            public BindMorphControl()
            {
                Controls = new List<MorphControl>();
            }

            public override float Value
            {
                get { return _value; }
                set
                {
                    _value = value;

                    for (int i = 0; i < Controls.Count; i++)
                    {
                        try
                        {
                            Controls[i].Value = value;
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex);
                        }
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}
