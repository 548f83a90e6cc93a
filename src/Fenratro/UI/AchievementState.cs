/*
 * Achievement UI states numbered from zero; the enum has no access modifier, so it is internal to
 * this assembly.
 */
using Artemis;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


using Ninject;

using Fenratro.Events;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Controller;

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
