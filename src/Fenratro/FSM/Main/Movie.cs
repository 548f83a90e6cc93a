/*
 * Plays the movie UI on enable and sends FINISHED when it reports completion. On disable it
 * unsubscribes and closes the movie.
 */
using System.Diagnostics;
using Fenratro.UI;
using Debug = UnityEngine.Debug;

namespace Fenratro.FSM.Main
{
    public class Movie : MainState
    {

        private UIMovie movie;

        protected override void OnEnable()
        {
            movie = Game.UI.Open<UIMovie>();

            if (movie)
            {
                movie.OnFinish += OnFinish;
                movie.Show();
            }
        }

        protected override void OnDisable()
        {
            Logger.Log("Movie OnDisable");
            if (movie != null)
            {
                movie.OnFinish -= OnFinish;
                movie.Close();
            }
        }

        void OnDestroy()
        {
            Logger.Log("Movie OnDestroy");
        }

        /// <summary>
        /// A finished movie moves the state machine on through the FINISHED event.
        /// </summary>
        private void OnFinish()
        {
            SendEvent("FINISHED");
            Logger.Log("Movie OnFinish");
        }
    }
}
