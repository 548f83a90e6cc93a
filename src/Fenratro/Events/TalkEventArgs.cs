/*
 * Carries a dialogue request: the talk data, a callback for the talk window, the speaking entity,
 * and whether to face it.
 */
using System;
using Artemis;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.Events
{
    public class TalkEventArgs : EventArgs
    {
        public NpcTalkItem TalkItem { get; set; }
        public Action CallBack { get; set; }

        public Entity TargetEntity { get; set; }

        public bool FaceTo { get; set; } = true;
    }
}
