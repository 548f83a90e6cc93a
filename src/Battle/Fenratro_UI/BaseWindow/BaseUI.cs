using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;
using DG.Tweening;

using Fenratro.Data;
using Fenratro.Events;
using Fenratro.UI.Animation;
using MyBox;

namespace Fenratro.UI
{
    enum ArrowType
    {
        Down,
        Up
    }
}
