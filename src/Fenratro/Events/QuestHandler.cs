/*
 * Fans each quest event out to a fixed list of quest listeners. The constructor fills the list
 * with one QuestEventHandler built from Game.Event and Game.PlayData.Quest, so both must exist
 * before this handler is created.
 */
using Fenratro.Resource;
using System;
using System.Collections.Generic;

namespace Fenratro.Events
{
  
    public class QuestEventArgs : EventArgs
    {
        public string QuestId { get; set; }
        public QuestEventType Type { get; set; }
    }

    public class QuestHandler : IEventListener<QuestEventArgs>
    {
        private List<IEventListener<QuestEventArgs>> list;

        public QuestHandler()
        {
            list = new List<IEventListener<QuestEventArgs>>();
            list.Add(new QuestEventHandler(Game.Event, Game.PlayData.Quest));
        }

        public void OnEvent(QuestEventArgs e)
        {
            foreach (var item in list)
            {
                item.OnEvent(e);
            }
        }

        public void OnEvent(EventArgs e)
        {
            // Forwards to the typed overload through an as-cast.
            OnEvent(e as QuestEventArgs);
        }
    }  
}
