/*
 * Holds one area record used to locate the player: name, position, rotation, size, background
 * music list, teleporter link, big-map and compass visibility flags, and an area type. Each
 * settable property stores its value and raises OnPropertyChanged only when the new value differs,
 * so assigning the same value again stays silent. The FieldOrder values arrange the columns as
 * name, position, rotation, size, music, teleporter ID, the two hide flags, then type.
 */
using System;
using System.Collections.Generic;
using FileHelpers;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Fenratro.Data
{
    /// <summary>
    /// 區域物件 : 定位玩家位置
    /// </summary>
    public class AreaItem : Item, IAreaInfo, IMapInfoBase
    {
        private string name;
        private Vector3 position;
        private Vector3 rotation;
        private Vector3 size;
        private List<string> music;
        
        /// <summary>
        /// TeleporterId is a plain field, so changing it or Teleporter raises no change
        /// notification; LinkTo names Teleporter as its paired field, and Teleporter itself is
        /// hidden from the columns.
        /// </summary>
        [FieldOrder(30)]
        [DisplayName("傳送點 ID")]
        [LinkTo(nameof(Teleporter))]
        public string TeleporterId;
        [FieldHidden]
        public TeleporterItem Teleporter;

        /// <summary>
        /// 名稱
        /// </summary>
        [FieldOrder(5)]
        [DisplayName("名稱")]
        public string Name
        {
            get => name;
            set
            {
                // Ordinal comparison makes any case or character difference count as a change,
                // while null replacing null does not.
                if (string.Equals(name, value, StringComparison.Ordinal))
                    return;
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// 位置
        /// </summary>
        [FieldOrder(10)]
        [DisplayName("位置")]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Position
        {
            get => position;
            set
            {
                // Unity's Vector3 equality is approximate, so a change smaller than its tolerance
                // is neither stored nor notified; Rotation and Size behave the same way.
                if (position == value)
                    return;
                position = value;
                OnPropertyChanged(nameof(Position));
            }
        }

        /// <summary>
        /// 旋轉
        /// </summary>
        [FieldOrder(15)]
        [DisplayName("旋轉")]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Rotation
        {
            get => rotation;
            set
            {
                if (rotation == value)
                    return;
                rotation = value;
                OnPropertyChanged(nameof(Rotation));
            }
        }

        /// <summary>
        /// 尺寸
        /// </summary>
        [FieldOrder(20)]
        [DisplayName("範圍")]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Size
        {
            get => size;
            set
            {
                if (size == value)
                    return;
                size = value;
                OnPropertyChanged(nameof(Size));
            }
        }

        [FieldOrder(25)]
        [DisplayName("背景音樂")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Music
        {
            get => music;
            set
            {
                // Lists are compared by reference: assigning a different list with identical
                // contents still notifies, while editing the current list in place never does.
                if (music == value)
                    return;
                music = value;
                OnPropertyChanged(nameof(Music));
            }
        }

        private bool isHideInBigMap;
        /// <summary>
        /// 於大地圖隱藏
        /// </summary>
        [FieldOrder(35)]
        [DisplayName("於大地圖隱藏")]
        public bool IsHideInBigMap
        {
            get => isHideInBigMap;
            set
            {
                if (isHideInBigMap == value)
                    return;
                isHideInBigMap = value;
                OnPropertyChanged(nameof(IsHideInBigMap));
            }
        }

        private bool isHideInCompass;
        /// <summary>
        /// 於方位條隱藏
        /// </summary>
        [FieldOrder(40)]
        [DisplayName("於方位條隱藏")]
        public bool IsHideInCompass
        {
            get => isHideInCompass;
            set
            {
                if (isHideInCompass == value)
                    return;
                isHideInCompass = value;
                OnPropertyChanged(nameof(IsHideInCompass));
            }
        }

        AreaType type;

        /// <summary>
        /// 區域類型
        /// </summary>
        [FieldOrder(50)]
        [DisplayName("區域類型")]
        public AreaType Type
        {
            get => type;
            set
            {
                if (type == value)
                    return;
                type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        /// <summary>
        /// Joins Id and Name with a space, e.g. Id "A01" and Name "Town" give "A01 Town"; a null
        /// Name leaves a trailing space.
        /// </summary>
        public override string ToString() => $"{Id} {Name}";
    }
}
