/*
 * Two reward actions: one shares an experience amount among the teammates and shows one hint with
 * the total, and the other sets how an NPC carries its weapon.
 */
using Fenratro.Flow;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.FSM.Main;
using Fenratro.Utility;
using System.ComponentModel;
using UnityEngine;

namespace Fenratro.Flow
{
    [Description("動作/回饋/玩家/增加經驗值")]
    public class AddExpAction : GameAction
    {
        [InputField("經驗值(若要減少經驗值請填負數)", true)]
        public int exp = 0;

        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;
            int count = Game.Teammates.GetCount();
            // Integer division truncates toward zero. For example, 100 over 3 teammates gives 33
            // each, and -10 over 3 gives -3 each. A count of zero throws DivideByZeroException.
            int avg = exp / count;
            var telents = Game.Teammates.GetAllData<CharacterData>();

            // Zero exp counts as Sub. The hint shows the absolute total, not each member's share.
            var tip = exp > 0 ? SetFlagAction.Method.Add : SetFlagAction.Method.Sub;

            Game.Event.Send(new HintEventArgs
            {
                Type = HintType.Exp,
                StateName = "Method" + (int)tip,
                Value = Mathf.Abs(exp).ToString(),
                StringName = string.Empty
            });

            foreach (var characterData in telents)
            {
                characterData.AddExp(avg);
            }


            return base.GetValue();
        }
    }

    [Description("動作/回饋/NPC預設資料/更換 NPC 武器裝備方式")]
    public class ChangeTakeWeaponMode : GameAction
    {
        [InputField("NPC ID")]
        public string npcId;

        [InputField("裝在身上或拿在手上(若其一為雙手武器不可選雙持)")]
        public TakeWeaponMode takeWeaponMode;

        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;

            var entity = GetEntity(npcId);

            if (entity == null) return false;

            var data = entity.GetComponent<CharacterData>();

            if (data == null) return false;

            // Returns true directly once the mode is stored on the character data.
            data.TakeWeaponMode = takeWeaponMode;

            return true;
        }
    }
}
