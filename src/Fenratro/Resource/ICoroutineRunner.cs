using System.Collections;
using UnityEngine;

namespace Fenratro.Resource
{
	/// <summary>
	/// 執行協程的物件
	/// </summary>
	public interface ICoroutineRunner
	{
		Coroutine StartCoroutine(IEnumerator routine);
	}
}
