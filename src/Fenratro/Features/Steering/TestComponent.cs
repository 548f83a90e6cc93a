/*
 * Empty Unity behaviour with no fields or methods.
 */
using Artemis;
using Bnoerj.AI.Steering;
using Fenratro.Data.Graph;
using UnityEngine;

namespace Fenratro.Features.Steering
{
    public class TestComponent : MonoBehaviour
    {

    }
}
