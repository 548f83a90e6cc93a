/*
 * Describes a placed scene object with a name, a culling level, position, rotation and scale, each
 * read from its own ordered column through a converter. Only Extend raises a change notification;
 * the other members are plain fields.
 */
using UnityEngine;
using FileHelpers;
using Fenratro.Data.Converter;
using Fenratro.Features;

namespace Fenratro.Data
{
    public class SceneDetailThing : Item
    {
        [DisplayName("物件名稱")]
        [FieldOrder(20)]
        public string Name;

        /// <summary>
        /// EnumConverter reads the culling level from the column text.
        /// </summary>
        [DisplayName("讀取範圍")]
        [FieldOrder(30)]
        [FieldConverter(typeof(EnumConverter<CullingLevel>))]
        public CullingLevel LoadType;

        [DisplayName("座標")]
        [FieldOrder(40)]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Position;

        [DisplayName("旋轉")]
        [FieldOrder(50)]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Rotation;

        [DisplayName("大小")]
        [FieldOrder(60)]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Scale;

        private Vector3 _extend;

        [DisplayName("範圍")]
        [FieldOrder(70)]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Extend
        {
            get => _extend;
            set
            {
                // Unity's Vector3 equality is approximate, so a very small change to Extend is
                // ignored and raises no notification.
                if (_extend == value)
                    return;
                _extend = value;
                OnPropertyChanged(nameof(Extend));
            }
        }
    }
}
