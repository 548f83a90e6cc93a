/*
 * Alchemy UI states numbered from zero; with no access modifier the enum is internal.
 */
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Flow;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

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
