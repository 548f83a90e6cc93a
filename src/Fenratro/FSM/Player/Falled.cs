/*
 * Short landing recovery: on enable it waits delayTime (0.25 s by default) and then sends
 * FINISHED.
 */
using Fenratro.Controller;
using UnityEngine;

namespace Fenratro.FSM.Player
{
    public class Falled : PlayerState
    {
        [SerializeField]
        private float delayTime = 0.25f;

        protected override void OnEnable()
        {
            base.OnEnable();
            Wait();
        }

        private async void Wait()
        {
            await AsyncTools.GetAwaiter(delayTime);
            SendEvent("FINISHED");
        }
    }
}
