/*
 * Describes one character appearance read from a tab-delimited table. A row holds the model and
 * part names, part colors, skin, wrinkle and obesity values, three scars, lips and makeup, plus
 * ids that link to morph, wearing, color and template rows. Private fields carry the column order
 * and converters, while the public properties add display names and raise OnPropertyChanged only
 * when a value actually changes. After parsing, OnAfterItemParse copies most of the look from a
 * linked template, and Clone gives a copy whose part lists, scars and part colors are separate
 * from the source. Scar and PartColor are the small values each kept in one cell.
 */
using System;
using System.Collections.Generic;
using FileHelpers;
using UnityEngine;
using Newtonsoft.Json;

namespace Fenratro.Data
{
    /// <summary>
    /// Columns are split on tabs and ranked by FieldOrder, so Desc (5) comes first and ModuleID
    /// (200) comes last.
    /// </summary>
    [DelimitedRecord("\t")]
    public class AppearanceItem : Item, IAfterItemParse
    {
        [FieldOrder(5)] private string _desc;
        [FieldOrder(10)] private string _modelName;
        [FieldOrder(15), FieldConverter(typeof(StringListConverter))] private List<string> _hair;
        [FieldOrder(80), FieldConverter(typeof(ColorConverter))] private Color _hairColor;
        [FieldOrder(95)] private string _head;
        [FieldOrder(20), FieldConverter(typeof(StringListConverter))] private List<string> _body;
        /// <summary>
        /// Going by the display names, FootColor colors the lower body held in Feet, and FeetColor
        /// colors the shoes held in Foot.
        /// </summary>
        [FieldOrder(65), FieldConverter(typeof(JsonConverter<PartColor>))] private PartColor _bodyColor;
        [FieldOrder(25), FieldConverter(typeof(StringListConverter))] private List<string> _feet;
        [FieldOrder(70), FieldConverter(typeof(JsonConverter<PartColor>))] private PartColor _footColor;
        [FieldOrder(30), FieldConverter(typeof(StringListConverter))] private List<string> _foot;
        [FieldOrder(75), FieldConverter(typeof(JsonConverter<PartColor>))] private PartColor _feetColor;
        [FieldOrder(85)] private float _wrinkle;
        [FieldOrder(90)] private float _obesity;
        /// <summary>
        /// Each scar occupies one cell read through JsonConverter&lt;Scar&gt;. The first scar's
        /// display label is eyebrows.
        /// </summary>
        [FieldOrder(50), FieldConverter(typeof(JsonConverter<Scar>))] private Scar _scar1;
        [FieldOrder(55), FieldConverter(typeof(JsonConverter<Scar>))] private Scar _scar2;
        [FieldOrder(60), FieldConverter(typeof(JsonConverter<Scar>))] private Scar _scar3;
        [FieldOrder(100)] private string _lip;
        [FieldOrder(105)] private string _makeUp;

        [DisplayName("描述"), FieldOrder(5)] public string Desc { get => _desc; set { if (string.Equals(_desc, value, StringComparison.Ordinal)) { return; } _desc = value; OnPropertyChanged("Desc"); } }

        [DisplayName("素體名稱"), FieldOrder(10)] public string ModelName { get => _modelName; set { if (string.Equals(_modelName, value, StringComparison.Ordinal)) { return; } _modelName = value; OnPropertyChanged("ModelName"); } }

        [FieldOrder(15), FieldConverter(typeof(StringListConverter)), DisplayName("頭髮")] public List<string> Hair { get => _hair; set { if (ReferenceEquals(_hair, value)) { return; } _hair = value; OnPropertyChanged("Hair"); } }

        /// <summary>
        /// Color is a struct compared with ==, so a change in any channel raises the event.
        /// </summary>
        [DisplayName("頭髮顏色"), FieldConverter(typeof(ColorConverter)), FieldOrder(80)] public Color HairColor { get => _hairColor; set { if (_hairColor == value) { return; } _hairColor = value; OnPropertyChanged("HairColor"); } }

        [DisplayName("頭部"), FieldOrder(95)] public string Head { get => _head; set { if (string.Equals(_head, value, StringComparison.Ordinal)) { return; } _head = value; OnPropertyChanged("Head"); } }

        [DisplayName("上半身"), FieldOrder(20), FieldConverter(typeof(StringListConverter))] public List<string> Body { get => _body; set { if (ReferenceEquals(_body, value)) { return; } _body = value; OnPropertyChanged("Body"); } }

        [DisplayName("衣服顏色"), FieldOrder(65), FieldConverter(typeof(JsonConverter<PartColor>))] public PartColor BodyColor { get => _bodyColor; set { if (ReferenceEquals(_bodyColor, value)) { return; } _bodyColor = value; OnPropertyChanged("BodyColor"); } }

        [DisplayName("下半身"), FieldOrder(25), FieldConverter(typeof(StringListConverter))] public List<string> Feet { get => _feet; set { if (ReferenceEquals(_feet, value)) { return; } _feet = value; OnPropertyChanged("Feet"); } }

        [DisplayName("褲子顏色"), FieldOrder(70), FieldConverter(typeof(JsonConverter<PartColor>))] public PartColor FootColor { get => _footColor; set { if (ReferenceEquals(_footColor, value)) { return; } _footColor = value; OnPropertyChanged("FootColor"); } }

        [DisplayName("腳"), FieldOrder(30), FieldConverter(typeof(StringListConverter))] public List<string> Foot { get => _foot; set { if (ReferenceEquals(_foot, value)) { return; } _foot = value; OnPropertyChanged("Foot"); } }

        [DisplayName("鞋子顏色"), FieldOrder(75), FieldConverter(typeof(JsonConverter<PartColor>))] public PartColor FeetColor { get => _feetColor; set { if (ReferenceEquals(_feetColor, value)) { return; } _feetColor = value; OnPropertyChanged("FeetColor"); } }

        /// <summary>
        /// SkinColor is a plain field, so assigning it, here or in OnAfterItemParse, raises no
        /// change notice.
        /// </summary>
        [DisplayName("膚色"), FieldOrder(45)] public float SkinColor;

        [DisplayName("皺紋"), FieldOrder(85)] public float Wrinkle { get => _wrinkle; set { if (_wrinkle == value) { return; } _wrinkle = value; OnPropertyChanged("Wrinkle"); } }

        [DisplayName("肥胖紋"), FieldOrder(90)] public float Obesity { get => _obesity; set { if (_obesity == value) { return; } _obesity = value; OnPropertyChanged("Obesity"); } }

        /// <summary>
        /// Also reports ScaeParams, since that list is rebuilt from the three scars. ScaeParams is
        /// raised before Scar1.
        /// </summary>
        [FieldOrder(50), FieldConverter(typeof(JsonConverter<Scar>)), DisplayName("眉毛")] public Scar Scar1 { get => _scar1; set { if (ReferenceEquals(_scar1, value)) { return; } _scar1 = value; OnPropertyChanged("ScaeParams"); OnPropertyChanged("Scar1"); } }

        [FieldOrder(55), FieldConverter(typeof(JsonConverter<Scar>)), DisplayName("疤痕1")] public Scar Scar2 { get => _scar2; set { if (ReferenceEquals(_scar2, value)) { return; } _scar2 = value; OnPropertyChanged("ScaeParams"); OnPropertyChanged("Scar2"); } }

        [DisplayName("疤痕2"), FieldOrder(60), FieldConverter(typeof(JsonConverter<Scar>))] public Scar Scar3 { get => _scar3; set { if (ReferenceEquals(_scar3, value)) { return; } _scar3 = value; OnPropertyChanged("ScaeParams"); OnPropertyChanged("Scar3"); } }

        /// <summary>
        /// The LinkTo argument matches the name of the hidden member paired with this id.
        /// FieldHidden keeps that member out of the columns.
        /// </summary>
        [DisplayName("臉部變形編號"), FieldOrder(35), LinkTo("Morph")] public string MorphId;
        [FieldHidden] public List<MorphItem> Morph;

        [DisplayName("配件編號"), FieldOrder(40), LinkTo("Wearing")] public string WearingId;
        [FieldHidden] public List<WearItem> Wearing;

        [DisplayName("隨機變色編號"), FieldOrder(120), LinkTo("Colors")] public string ColorsId;
        [FieldHidden] public List<PartColorItem> Colors;

        /// <summary>
        /// ModuleID, the last column, pairs with Module, the template that OnAfterItemParse copies
        /// from.
        /// </summary>
        [DisplayName("模板編號"), FieldOrder(200), LinkTo("Module")] public string ModuleID;
        [FieldHidden] public AppearanceItem Module;

        [DisplayName("嘴唇"), FieldOrder(100)]
        public string Lips { get => _lip; set { if (string.Equals(_lip, value, StringComparison.Ordinal)) { return; } _lip = value; OnPropertyChanged("Lips"); } }

        [DisplayName("化妝"), FieldOrder(105)]
        public string MakeUp { get => _makeUp; set { if (string.Equals(_makeUp, value, StringComparison.Ordinal)) { return; } _makeUp = value; OnPropertyChanged("MakeUp"); } }

        /// <summary>
        /// Each read builds a new three-element list in Scar1, Scar2, Scar3 order and caches it in
        /// _scaeParams. Successive reads therefore return different list instances. Edits to a
        /// returned list do not reach the scar properties, but edits to the Scar objects inside it
        /// do.
        /// </summary>
        [FieldHidden] public List<Scar> ScaeParams
        {
            get
            {
                _scaeParams = new List<Scar>() { Scar1, Scar2, Scar3 };
                return _scaeParams;
            }
        }

        /// <summary>
        /// MemberwiseClone copies every field shallowly. The lines below then replace the four part
        /// lists, three scars and three part colors with copies, so editing them leaves the source
        /// alone. Morph, Wearing, Colors and Module stay shared with the source. Every list, scar
        /// and part color used here must be non-null, as Default's are.
        /// </summary>
        public AppearanceItem Clone()
        {
            var newAppearance = (AppearanceItem)MemberwiseClone();
            newAppearance.Hair = new List<string>(Hair);
            newAppearance.Body = new List<string>(Body);
            newAppearance.Feet = new List<string>(Feet);
            newAppearance.Foot = new List<string>(Foot);

            newAppearance.Scar1 = Scar1.Clone();
            newAppearance.Scar2 = Scar2.Clone();
            newAppearance.Scar3 = Scar3.Clone();

            newAppearance.BodyColor = BodyColor.Clone();
            newAppearance.FootColor = FootColor.Clone();
            newAppearance.FeetColor = FeetColor.Clone();

            return newAppearance;
        }

        /// <summary>
        /// Returns one shared static instance, so any change made through it is seen by every later
        /// caller. Callers that edit should work on Clone().
        /// </summary>
        [FieldHidden] public static AppearanceItem Default => _default;

        public override string ToString()
        {
            // Hair, Body, Feet, Morph and Wearing must be non-null. Example: for Default with Id
            // 7, this gives "7, , ma00000, 1, 1, 1, 0, 0", with the empty second part coming from
            // the null Desc.
            return $"{Id}, {Desc}, {ModelName}, {Hair.Count}, {Body.Count}, {Feet.Count}, {Morph.Count}, {Wearing.Count}";
        }

        [FieldHidden]
        private List<Scar> _scaeParams;

        /// <summary>
        /// Every list, scar and part color is non-null here, so Clone and ToString work on this
        /// instance. Desc, Lips, MakeUp and the ids stay null, and Obesity stays 0.
        /// </summary>
        [FieldHidden]
        private static AppearanceItem _default = new AppearanceItem
        {
            ModelName = "ma00000",
            Hair = new List<string>() { "ma00000" },
            Body = new List<string>() { "ma00000" },
            Feet = new List<string>() { "ma00000" },
            Foot = new List<string>() { "ma00000" },
            Head = "ma00000",
            Morph = new List<MorphItem>(),
            Wearing = new List<WearItem>(),
            SkinColor = 1f,
            Scar1 = new Scar(),
            Scar2 = new Scar(),
            Scar3 = new Scar(),
            BodyColor = new PartColor(),
            FootColor = new PartColor(),
            FeetColor = new PartColor(),
            HairColor = Color.white,
            Wrinkle = 0f,
            Colors = new List<PartColorItem>(),
        };

        /// <summary>
        /// Does nothing unless Module holds a template. Otherwise it overwrites this row's model,
        /// head, hair, skin, wrinkle, obesity, scars, lips, makeup, morph and random-color data
        /// with the template's. It keeps this row's Desc, Body, Feet, Foot, their colors, its
        /// wearing data and Module. The references are shared, not copied, so Hair, the scars,
        /// Morph and Colors become the template's own objects, and editing them through either item
        /// changes both.
        /// </summary>
        public void OnAfterItemParse(Resource.IResourceProvider res, IDataProvider data)
        {
            if (Module == null)
            {
                return;
            }
            // 繼承模板
            ModelName = Module.ModelName;
            Head = Module.Head;

            Hair = Module.Hair;
            HairColor = Module.HairColor;

            // SkinColor, MorphId, Morph, ColorsId and Colors are plain fields, so these copies
            // raise no change notice. The property copies notify only when the value differs.
            SkinColor = Module.SkinColor;
            Wrinkle = Module.Wrinkle;
            Obesity = Module.Obesity;

            Scar1 = Module.Scar1;
            Scar2 = Module.Scar2;
            Scar3 = Module.Scar3;

            Lips = Module.Lips;
            MakeUp = Module.MakeUp;

            MorphId = Module.MorphId;
            Morph = Module.Morph;

            ColorsId = Module.ColorsId;
            Colors = Module.Colors;
        }
    }

    /// <summary>
    /// Holds one scar slot's Offset, Scale, Rotation and TextureName. When serialized with
    /// Newtonsoft.Json, Offset and Scale pass through ShortVector2Converter.
    /// </summary>
    public class Scar
    {
        [JsonConverter(typeof(Converter.ShortVector2Converter))]
        public Vector2 Offset;
        [JsonConverter(typeof(Converter.ShortVector2Converter))]
        public Vector2 Scale;

        public float Rotation { get; set; }

        /// <summary>
        /// Every member here is either a struct (Vector2, float) or an immutable string, so the
        /// copy shares nothing editable with the source.
        /// </summary>
        public Scar Clone()
        {
            var newScar = (Scar)MemberwiseClone();
            newScar.Offset = Offset;
            newScar.Scale = Scale;

            return newScar;
        }

        /// <summary>
        /// Defaults to an empty string, not null.
        /// </summary>
        public string TextureName { get; set; } = string.Empty;
    }

    /// <summary>
    /// Holds Opacity and three colors for one part. Each color defaults to white and Opacity to 0,
    /// which is what the new PartColor() instances in Default start with.
    /// </summary>
    public class PartColor
    {
        public float Opacity { get; set; }

        /// <summary>
        /// Color is a struct and Opacity a float, so the copy's values are independent of the
        /// source's.
        /// </summary>
        public PartColor Clone()
        {
            var newPartColor = (PartColor)MemberwiseClone();
            newPartColor.Color1 = Color1;
            newPartColor.Color2 = Color2;
            newPartColor.Color3 = Color3;

            return newPartColor;
        }

        /// <summary>
        /// ShortColorConverter controls how each color is written and read by Newtonsoft.Json.
        /// </summary>
        [JsonConverter(typeof(Converter.ShortColorConverter))]
        public Color Color1 { get; set; } = Color.white;

        [JsonConverter(typeof(Converter.ShortColorConverter))]
        public Color Color2 { get; set; } = Color.white;

        [JsonConverter(typeof(Converter.ShortColorConverter))]
        public Color Color3 { get; set; } = Color.white;
    }
}
