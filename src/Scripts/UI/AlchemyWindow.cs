using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.IO;
using Fenratro.UI.Animation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Fenratro.UI
{
    enum AlchemyState
    {
        None,
        Tab,
        AlchemyList,
        MaterialList
    }
}
