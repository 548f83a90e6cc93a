using Artemis;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

using Ninject;

using Fenratro.Events;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Controller;
using Fenratro.UI.Animation;

namespace Fenratro.UI
{
    enum AchievementState
    {
        None,
        Tab,
        AchievementList,
        CollectionList
    }
}
