using Artemis;
using Bnoerj.AI.Steering;
using Fenratro.Data.Graph;
using MarksAI.Pathfinding;
using UnityEngine;

namespace Fenratro.Features.Steering
{
    public class TestComponent : MonoBehaviour
    {

    }
}
