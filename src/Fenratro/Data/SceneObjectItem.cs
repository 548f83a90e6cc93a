/*
 * Describes a placed scene object with a description, an object name, a position, Euler angles and
 * a condition graph, in column order 5 to 75. Each setter returns early on an unchanged value and
 * otherwise stores it and raises OnPropertyChanged. ToString joins Id and the description for
 * display.
 */
using System;
using FileHelpers;
using Fenratro.Data.Converter;
using Fenratro.Flow;
using Fenratro.Resource;
using Fenratro.Utility;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data
{
    [Hidden]
    public class SceneObjectItem : Item
    {
        private string _name;

        [DisplayName("描述")]
        [FieldOrder(5)]
        public string Name
        {
            get => _name;
            set
            {
                // Case-insensitive comparison: a case-only change to Name is ignored.
                if (string.Equals(_name, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }


        /// <summary>
        /// Starts as an empty string, so ObjectName is not null before a value is set.
        /// </summary>
        private string _objectName = "";

        [FieldOrder(15)]
        [DisplayName("物件")]
        public string ObjectName
        {
            get => _objectName;
            set
            {
                if (string.Equals(_objectName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _objectName = value;
                OnPropertyChanged(nameof(ObjectName));
            }
        }

        private Vector3 _position = Vector3.zero;

        [FieldOrder(20)]
        [DisplayName("位置")]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Position
        {
            get => _position;
            set
            {
                // Unity's Vector3 equality is approximate, so tiny moves raise no notification.
                if (_position == value)
                    return;
                _position = value;
                OnPropertyChanged(nameof(Position));
            }
        }

        /// <summary>
        /// Rotation stored as Euler angles, read through Vector3Converter.
        /// </summary>
        private Vector3 _eulerAngles = Vector3.zero;

        [FieldOrder(40)]
        [FieldConverter(typeof(Vector3Converter))]
        [DisplayName("角度")]
        public Vector3 EulerAngles
        {
            get => _eulerAngles;
            set
            {
                if (_eulerAngles == value)
                    return;
                _eulerAngles = value;
                OnPropertyChanged(nameof(EulerAngles));
            }
        }


        private BaseFlowGraph _condition;

        [FieldOrder(75)]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        [DisplayName("條件")]
        public BaseFlowGraph Condition
        {
            get => _condition;
            set
            {
                // Reference comparison: editing the same graph instance raises no notification.
                if (_condition == value)
                    return;
                _condition = value;
                OnPropertyChanged(nameof(Condition));
            }
        }

        /// <summary>
        /// Joins Id and Name with two spaces, for example "12  Door".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}  {1}", Id, Name);
        }
    }
}
