using UnityEngine;

namespace Fenratro.Utility
{
	public static class AnimatorExtensions
	{
		/// <summary>
		/// 實際作用的動畫控制器 (覆寫控制器取其原本的控制器)
		/// </summary>
		public static RuntimeAnimatorController GetEffectiveController(this Animator animator)
		{
			RuntimeAnimatorController controller = animator.runtimeAnimatorController;
			AnimatorOverrideController overrideController = controller as AnimatorOverrideController;
			return overrideController != null ? overrideController.runtimeAnimatorController : controller;
		}
	}
}
