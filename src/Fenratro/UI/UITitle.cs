using Fenratro.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 標題畫面: 新遊戲, 讀取, 系統設定, 模組, 離開
	/// </summary>
	public class UITitle : UIForm
	{
		[SerializeField]
		private WgButton btnNewGame;

		[SerializeField]
		private WgButton btnLoad;

		[SerializeField]
		private WgButton btnSystem;

		[SerializeField]
		private WgButton btnMod;

		[SerializeField]
		private WgButton btnExit;

		[SerializeField]
		private Text modName;

		protected override void Awake()
		{
			base.Awake();
			btnNewGame?.Confrim.DownEvent.AddListener(NewGame);
			btnLoad?.Confrim.DownEvent.AddListener(() => Game.UI.Open<UILoad>());
			btnSystem?.Confrim.DownEvent.AddListener(() => Game.UI.Open<UISystem>());
			btnMod?.Confrim.DownEvent.AddListener(() => Game.UI.Open<UIMod>());
			btnExit?.Confrim.DownEvent.AddListener(Game.ExitGame);
		}

		public override void Show()
		{
			base.Show();
			Game.Input.Push(this);
			SetInput(State.UIInput, GetComponentInChildren<GameInput.UIInputSelectable>() ?? gameObject.AddComponent<GameInput.UIInputSelectable>());
			EnterState(State.UIInput);
			ShowMod();
		}

		public void NewGame()
		{
			Close();
			Game.NewGame(GameConfig.CanSkipFirstOpening);
		}

		/// <summary>
		/// 顯示目前的模組
		/// </summary>
		public void ShowMod()
		{
			if (modName != null)
			{
				modName.text = Game.Mod.GetCurrentModInfo()?.Name;
			}
		}

		public override void Close()
		{
			Game.Input.Pop(this);
			base.Close();
		}
	}
}
