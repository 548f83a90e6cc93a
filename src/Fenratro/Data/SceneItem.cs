/*
 * Describes a scene area as a position, an extent and an enabled flag in columns 10, 20 and 30.
 * Each setter skips unchanged values and otherwise raises OnPropertyChanged. Position and extent
 * start at zero, and Enabled starts false.
 */
using FileHelpers;
using Fenratro.Data.Converter;
using UnityEngine;

namespace Fenratro.Data
{
    public class SceneItem : Item
    {
        /// <summary>
        /// Starts at zero so a record missing this value still has a defined position.
        /// </summary>
        private Vector3 _pos = Vector3.zero;

        [FieldOrder(10)]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Position
        {
            get => _pos;
            set
            {
                // Unity's Vector3 == is approximate, so near-identical positions count as
                // unchanged and raise no notification.
                if (_pos == value)
                    return;
                _pos = value;
                OnPropertyChanged(nameof(Position));
            }
        }

        private Vector3 _extend = Vector3.zero;

        [FieldOrder(20)]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Extend
        {
            get => _extend;
            set
            {
                // The same approximate comparison applies to Extend.
                if (_extend == value)
                    return;
                _extend = value;
                OnPropertyChanged(nameof(Extend));
            }
        }

        private bool _enabled;

        [FieldOrder(30)]
        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                OnPropertyChanged(nameof(Enabled));
            }
        }
    }
}
