/*
 * Start, pause, resume and stop control, with a settable Completed callback and an OnComplete
 * method.
 */
using System;

namespace Fenratro.Flow
{
    public interface IRunnable
    {
        Action Completed { get; set; }

        void Pause();

        void Resume();

        void Start();

        void Stop();

        void OnComplete();
    }
}
