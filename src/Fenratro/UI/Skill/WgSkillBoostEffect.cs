using UnityEngine;

namespace Fenratro.UI.Skill
{
	/// <summary>
	/// 技能強化時在節點上播放的效果, 播完自行刪除
	/// </summary>
	public class WgSkillBoostEffect : MonoBehaviour
	{
		[SerializeField]
		private float lifeTime = 1f;

		public void SetPosition(Vector3 position)
		{
			transform.position = position;
		}

		public void Play()
		{
			gameObject.SetActive(true);
			Destroy(gameObject, lifeTime);
		}
	}
}
