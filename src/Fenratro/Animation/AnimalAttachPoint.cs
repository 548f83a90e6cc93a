namespace Fenratro.Animation
{
	/// <summary>
	/// 動物身上掛特效的點位
	/// </summary>
	public enum AnimalAttachPoint
	{
		Head,
		Body,
		Foot,
		Top
	}
}
