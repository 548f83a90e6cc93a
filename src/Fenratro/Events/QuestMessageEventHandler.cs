/*
 * Turns quest events into on-screen quest tip messages. It looks up the quest by id, drops unknown
 * quests and side quests that have no parent, and passes the quest with the event type to the tip
 * window.
 */
using Fenratro.Data;
using Fenratro.UI;
using System;
using UnityEngine;

namespace Fenratro.Events
{
    public class UIQuestMessageArgs
    {
        public QuestItem Quest { get; set; }
        public QuestEventType Type { get; set; }
    }

    public class QuestMessageEventHandler : IEventListener<QuestEventArgs>
    {
        private IDataProvider dataManager;
        private UIManager uiManager;

        public QuestMessageEventHandler(IDataProvider dataManager, UIManager uiManager)
        {
            this.dataManager = dataManager;
            this.uiManager = uiManager;
        }

        public void OnEvent(QuestEventArgs e)
        {
            var quest = dataManager.Get<QuestItem>(e.QuestId);
            if (quest == null)
                return;
            // Only side quests are filtered by Parent. Quests of other types show a message
            // whether or not they have a parent.
            if (quest.Type == QuestType.Side && quest.Parent == null)
                return;
            SetUI(new UIQuestMessageArgs()
            {
                Quest = quest,
                Type = e.Type,
            });
        }

        public void OnEvent(EventArgs e)
        {
            OnEvent(e as QuestEventArgs);
        }

        private void SetUI(UIQuestMessageArgs args)
        {
            // Each message opens the tip window through the UI manager and sends it the arguments.
            var ui = uiManager.Open<UIQuestTipMessage>();
            ui.SendMessage(args);
        }
    }
}
