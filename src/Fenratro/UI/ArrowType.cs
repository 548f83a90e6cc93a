/*
 * An internal arrow direction enum, with Down as the zero default.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using DG.Tweening;

using Fenratro.Data;
using Fenratro.Events;

namespace Fenratro.UI
{
    enum ArrowType
    {
        Down,
        Up
    }
}
