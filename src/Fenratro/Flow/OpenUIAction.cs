/*
 * Game actions that open one UI form type. GetValue closes every open form, then opens T through a
 * 0.1-second Timer. Subclasses override OpenUI to configure the form once it exists. Because
 * opening is deferred, GetValue returns before OpenUI runs.
 */
using Artemis.Attributes;
using Fenratro.UI;
using Fenratro.Utility;
using System;
using System.ComponentModel;

namespace Fenratro.Flow
{
    public abstract class OpenUIAction<T> : GameAction where T : UIForm
    {
        protected virtual T OpenUI()
        {
            return Game.UI.Open<T>();
        }

        public override bool GetValue()
        {
            if (!UnityEngine.Application.isPlaying) return false;
            Game.UI.CloseAll();
            new Timer(0.1f, () => { OpenUI(); }).Start();
            return base.GetValue();
        }
    }

    [Description("動作/介面/開啟商店介面")]
    public class StoreAction : OpenUIAction<UIStore>
    {
        [InputField("NPC ID")]
        public string npcId = string.Empty;

        /// <summary>
        /// Runs from the timer after GetValue has returned, and hands the NPC entity for npcId to
        /// the store.
        /// </summary>
        protected override UIStore OpenUI()
        {
            UIStore store = base.OpenUI();
            Artemis.Entity npcEntity = GetEntity(npcId);
            store.SetNpcEntity(npcEntity);
            return store;
        }
    }

    [Description("動作/介面/開啟傳送介面")]
    public class ShowTeleporterMap : OpenUIAction<UITransfer>
    {
    }

    [Description("動作/介面/開啟鍛造介面")]
    public class BlacksmithAction : OpenUIAction<UIBlacksmith>
    {
    }

    /// <summary>
    /// 開啟休息介面
    /// </summary>
    [Description("動作/介面/開啟休息介面")]
    public class OpenUIRestAction : OpenUIAction<UIRest>
    {
        [InputField("顯示黑色背景")]
        public bool blackBackground = false;
        /// <summary>
        /// Read when the timer fires, not when GetValue runs, so a value set within the 0.1-second
        /// delay still reaches the rest UI.
        /// </summary>
        public Func<bool> Callback;
        
        protected override UIRest OpenUI()
        {
            UIRest uiRest = base.OpenUI();
            uiRest.SetBlockBackground(blackBackground);
            uiRest.callback = Callback;
            return uiRest;
        }
    }

    /// <summary>
    /// 開啟重鍛介面
    /// </summary>
    [Description("動作/介面/開啟重鍛介面")]
    public class OpenUIReforgeAction : OpenUIAction<UIFurnace>
    {
    }
}
