/*
 * Holds a wearable item record read from tab-delimited rows by FileHelpers: each string property
 * names what is attached at one body attach point, and FieldOrder fixes its column. Setters skip
 * equal values and otherwise raise OnPropertyChanged with the property name. WearParams builds a
 * map from AttachPointType to value once, on first read, by reflecting over the item's string
 * properties and parsing "ha_" plus each name. Clone copies the record and gives the copy its own
 * Beard list.
 */
using System.Collections.Generic;
using UnityEngine;
using FileHelpers;
using Fenratro.Features.Wearing;

using Object = UnityEngine.Object;
using System;

namespace Fenratro.Data
{
    [DelimitedRecord("\t")]
    public class WearItem : Item
    {
        #region 屬性
        /// <summary>
        /// Equal strings, including both null, leave the field alone and raise no change notice;
        /// the same pattern holds for every string slot below.
        /// </summary>
        [DisplayName("描述")]
        [FieldOrder(5)]
        public string Desc { get { return desc; }
            set
            {
                if (string.Equals(desc, value))
                {
                    return;
                }
                desc = value;
                OnPropertyChanged("Desc");
            }
        }
        private string desc;

        /// <summary>
        /// Read into a list through StringListConverter. Unlike the string setters this compares by
        /// reference, so assigning a different list with the same contents still raises a change
        /// notice.
        /// </summary>
        [FieldConverter(typeof(StringListConverter))]
        [DisplayName("鬍子")]
        [FieldOrder(8)]
        public List<string> Beard { get { return beard; }
            set
            {
                if (beard == value)
                {
                    return;
                }
                beard = value;
                OnPropertyChanged("Beard");
            }
        }
        /// <summary>
        /// Starts as an empty list.
        /// </summary>
        private List<string> beard = new List<string>();

        /// <summary>
        /// FieldOrder steps by 5 and sets the column order. The property name is also matched
        /// against AttachPointType by WearParams, so renaming a slot changes which key it maps to.
        /// </summary>
        [FieldOrder(10)]
        [DisplayName("頭部")]
        public string Head_F { get { return head_F; }
            set
            {
                if (string.Equals(head_F, value))
                {
                    return;
                }
                head_F = value;
                OnPropertyChanged("Head_F");
            }
        }
        private string head_F;

        [FieldOrder(15)]
        [DisplayName("左耳")]
        public string Head_L { get { return head_L; }
            set
            {
                if (string.Equals(head_L, value))
                {
                    return;
                }
                head_L = value;
                OnPropertyChanged("Head_L");
            }
        }
        private string head_L;

        [DisplayName("右耳")]
        [FieldOrder(20)]
        public string Head_R { get { return head_R; }
            set
            {
                if (string.Equals(head_R, value))
                {
                    return;
                }
                head_R = value;
                OnPropertyChanged("Head_R");
            }
        }
        private string head_R;
        /// <summary>
        /// Hand, forearm and upper arm slots come in left and right pairs, each a separate attach
        /// point key in WearParams.
        /// </summary>
        [FieldOrder(25)]
        [DisplayName("左手")]
        public string Hand_L { get { return hand_L; }
            set
            {
                if (string.Equals(hand_L, value))
                {
                    return;
                }
                hand_L = value;
                OnPropertyChanged("Hand_L");
            }
        }
        private string hand_L;

        [FieldOrder(30)]
        [DisplayName("右手")]
        public string Hand_R { get { return hand_R; }
            set
            {
                if (string.Equals(hand_R, value))
                {
                    return;
                }
                hand_R = value;
                OnPropertyChanged("Hand_R");
            }
        }
        private string hand_R;

        [FieldOrder(35)]
        [DisplayName("左手手肘")]
        public string Forearm_L { get { return forearm_L; }
            set
            {
                if (string.Equals(forearm_L, value))
                {
                    return;
                }
                forearm_L = value;
                OnPropertyChanged("Forearm_L");
            }
        }
        private string forearm_L;

        [DisplayName("右手手肘")]
        [FieldOrder(40)]
        public string Forearm_R { get { return forearm_R; }
            set
            {
                if (string.Equals(forearm_R, value))
                {
                    return;
                }
                forearm_R = value;
                OnPropertyChanged("Forearm_R");
            }
        }
        private string forearm_R;

        [FieldOrder(45)]
        [DisplayName("左肩")]
        public string UpperArm_L { get { return upperArm_L; }
            set
            {
                if (string.Equals(upperArm_L, value))
                {
                    return;
                }
                upperArm_L = value;
                OnPropertyChanged("UpperArm_L");
            }
        }
        private string upperArm_L;

        [FieldOrder(50)]
        [DisplayName("右肩")]
        public string UpperArm_R { get { return upperArm_R; }
            set
            {
                if (string.Equals(upperArm_R, value))
                {
                    return;
                }
                upperArm_R = value;
                OnPropertyChanged("UpperArm_R");
            }
        }
        private string upperArm_R;

        /// <summary>
        /// The spine slots cover front, back, and back-left and back-right.
        /// </summary>
        [FieldOrder(55)]
        [DisplayName("胸前")]
        public string Spine1_F { get { return spine1_F; }
            set
            {
                if (string.Equals(spine1_F, value))
                {
                    return;
                }
                spine1_F = value;
                OnPropertyChanged("Spine1_F");
            }
        }
        private string spine1_F;

        [DisplayName("背後")]
        [FieldOrder(60)]
        public string Spine1_B { get { return spine1_B; }
            set
            {
                if (string.Equals(spine1_B, value))
                {
                    return;
                }
                spine1_B = value;
                OnPropertyChanged("Spine1_B");
            }
        }
        private string spine1_B;

        [DisplayName("背後左邊")]
        [FieldOrder(65)]
        public string Spine1_BL { get { return spine1_BL; }
            set
            {
                if (string.Equals(spine1_BL, value))
                {
                    return;
                }
                spine1_BL = value;
                OnPropertyChanged("Spine1_BL");
            }
        }
        private string spine1_BL;

        [DisplayName("背後右邊")]
        [FieldOrder(70)]
        public string Spine1_BR { get { return spine1_BR; }
            set
            {
                if (string.Equals(spine1_BR, value))
                {
                    return;
                }
                spine1_BR = value;
                OnPropertyChanged("Spine1_BR");
            }
        }
        private string spine1_BR;

        /// <summary>
        /// The pelvis slots cover front, left, right, back, and back-left and back-right.
        /// </summary>
        [DisplayName("腰部前面")]
        [FieldOrder(75)]
        public string Pelvis_F { get { return pelvis_F; }
            set
            {
                if (string.Equals(pelvis_F, value))
                {
                    return;
                }
                pelvis_F = value;
                OnPropertyChanged("Pelvis_F");
            }
        }
        private string pelvis_F;

        [FieldOrder(80)]
        [DisplayName("腰部左邊")]
        public string Pelvis_L { get { return pelvis_L; }
            set
            {
                if (string.Equals(pelvis_L, value))
                {
                    return;
                }
                pelvis_L = value;
                OnPropertyChanged("Pelvis_L");
            }
        }
        private string pelvis_L;

        [DisplayName("腰部右邊")]
        [FieldOrder(85)]
        public string Pelvis_R { get { return pelvis_R; }
            set
            {
                if (string.Equals(pelvis_R, value))
                {
                    return;
                }
                pelvis_R = value;
                OnPropertyChanged("Pelvis_R");
            }
        }
        private string pelvis_R;

        [DisplayName("腰部後面")]
        [FieldOrder(90)]
        public string Pelvis_B { get { return pelvis_B; }
            set
            {
                if (string.Equals(pelvis_B, value))
                {
                    return;
                }
                pelvis_B = value;
                OnPropertyChanged("Pelvis_B");
            }
        }
        private string pelvis_B;

        [DisplayName("腰部後面左邊")]
        [FieldOrder(95)]
        public string Pelvis_BL { get { return pelvis_BL; }
            set
            {
                if (string.Equals(pelvis_BL, value))
                {
                    return;
                }
                pelvis_BL = value;
                OnPropertyChanged("Pelvis_BL");
            }
        }
        private string pelvis_BL;

        [FieldOrder(100)]
        [DisplayName("腰部後面右邊")]
        public string Pelvis_BR { get { return pelvis_BR; }
            set
            {
                if (string.Equals(pelvis_BR, value))
                {
                    return;
                }
                pelvis_BR = value;
                OnPropertyChanged("Pelvis_BR");
            }
        }
        private string pelvis_BR;

        /// <summary>
        /// The clavicle slots are part of the columns and of WearParams, though ToString leaves
        /// them out.
        /// </summary>
        [DisplayName("肩膀左邊")]
        [FieldOrder(105)]
        public string Clavicle_L { get { return clavicle_L; }
            set
            {
                if (string.Equals(clavicle_L, value))
                {
                    return;
                }
                clavicle_L = value;
                OnPropertyChanged("Clavicle_L");
            }
        }
        private string clavicle_L;

        [FieldOrder(110)]
        [DisplayName("肩膀右邊")]
        public string Clavicle_R { get { return clavicle_R; }
            set
            {
                if (string.Equals(clavicle_R, value))
                {
                    return;
                }
                clavicle_R = value;
                OnPropertyChanged("Clavicle_R");
            }
        }
        private string clavicle_R;
        #endregion

        #region 額外屬性參數

        /// <summary>
        /// Null until WearParams is first read. Once built it is returned as is, so later slot
        /// changes do not show in it.
        /// </summary>
        [FieldHidden]
        Dictionary<AttachPointType, string> _wearParams;
        /// <summary>
        /// FieldHidden keeps this map out of the file columns.
        /// </summary>
        [FieldHidden]
        public Dictionary<AttachPointType, string> WearParams
        {
            get
            {
                if (_wearParams == null)
                {
                    _wearParams = new Dictionary<AttachPointType, string>();
                    Type t = this.GetType();
                    // GetProperties returns the public properties, including ones inherited from
                    // Item such as Id; only string-typed ones are used.
                    System.Reflection.PropertyInfo[] propertieArr = t.GetProperties();
                    foreach (var item in propertieArr)
                    {
                        // Desc and Id are skipped by name; Beard is already skipped as a list. Any
                        // other string property whose "ha_" name is not an AttachPointType member
                        // is logged and left out.
                        if (item.PropertyType != typeof(string) || item.Name == "Desc" ||
                            item.Name == "Id" || item.Name == "Beard") continue;
                        try
                        {
                            // Example: Hand_L becomes the key ha_Hand_L. Enum.Parse is
                            // case-sensitive here, so the property name must match the enum member
                            // exactly.
                            var key = (AttachPointType)Enum.Parse(typeof(AttachPointType), string.Concat("ha_", item.Name));
                            // A slot whose value is null throws on ToString and lands in the same
                            // catch, so unset slots never appear in the map.
                            string value = item.GetValue(this, null).ToString();
                            _wearParams.Add(key, value);
                        }
                        catch
                        {
                            Logger.Log("沒有這個AttachPointType:ha_" + item.Name);
                        }
                    }
                }

                return _wearParams;
            }
        }
        #endregion

        /// <summary>
        /// MemberwiseClone copies all fields. Beard gets a fresh list, which raises a Beard change
        /// notice on the copy. A WearParams dictionary that was already built stays shared between
        /// both objects.
        /// </summary>
        public WearItem Clone()
        {
            WearItem newObj = (WearItem)MemberwiseClone();
            newObj.Beard = new List<string>(Beard);
            return newObj;
        }
        /// <summary>
        /// Lists Id, Desc and the slots from Head_F to Pelvis_BR in column order; Beard and the
        /// clavicle slots are not included.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15}, {16}, {17}, {18}, {19}, {20}",
                Id, Desc, Head_F, Head_L, Head_R, Hand_L, Hand_R, Forearm_L, Forearm_R, UpperArm_L, UpperArm_R, Spine1_F, Spine1_B, Spine1_BL, Spine1_BR, Pelvis_F, Pelvis_L, Pelvis_R, Pelvis_B, Pelvis_BL, Pelvis_BR);
        }
    }
}
