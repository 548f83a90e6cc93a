/*
 * Marks its GameObject to persist across scene loads once Start runs.
 */
using UnityEngine;

namespace Fenratro.Wulin
{
    public class DontDestroyOnLoad : MonoBehaviour
    {
        private void Start()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
