using System;

namespace Fenratro.Features
{
	/// <summary>
	/// 一筆登記的預載: 輪到時呼叫Load, 物件建立完成時由物件呼叫OnCompele
	/// </summary>
	public class Preloader
	{
		public PreLoaderType Type { get; }

		public float Distance { get; }

		public Action Load { get; }

		public Action OnCompele;

		public Preloader(PreLoaderType type, float distance, Action load)
		{
			Type = type;
			Distance = distance;
			Load = load;
		}
	}
}
