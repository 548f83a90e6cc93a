using System.Collections.Generic;

namespace Fenratro.Data
{
	/// <summary>
	/// 傳言的存檔資料
	/// </summary>
	public class HearsayData
	{
		public List<HearsayEventDetail> InprogressHearsay { get; set; } = new List<HearsayEventDetail>();

		public List<HearsayEventDetail> CompletedHearsay { get; set; } = new List<HearsayEventDetail>();

		public List<HearsayEventDetail> InquiryHearsay { get; set; } = new List<HearsayEventDetail>();

		/// <summary>
		/// 已被傳言佔用的地點
		/// </summary>
		public List<string> OccupiedLocation { get; set; } = new List<string>();
	}
}
