using FileHelpers;

namespace Fenratro.Data
{
	/// <summary>
	/// 傳言可用的 NPC (分組)
	/// </summary>
	public class HearsayNpcItem : Item
	{
		public int GroupNumber { get; set; }

		public bool Repeat { get; set; }

		[LinkTo(nameof(NpcItem))]
		public string NpcId { get; set; }

		[FieldHidden]
		public NpcItem NpcItem;
	}
}
