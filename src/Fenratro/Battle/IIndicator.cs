/*
 * Cast indicator that is set up with an attacker and a skill, then shown, updated and hidden;
 * points pass by ref.
 */
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// 施法指示器
    /// </summary>
    public interface IIndicator
    {
        void Setup(IBattleComponent attacker, ISkillNode skill);
        bool GetAvaliablePoint(ref Vector3 point);
        void Show();
        void Hide();
        void Update(ref Vector3 point);
    }
}
