using System.Text;
using Fenratro.Resource;
using Newtonsoft.Json;

namespace Fenratro.Data
{
	public static class ResourceProviderExtensions
	{
		/// <summary>
		/// 以 UTF-8 讀取文字檔, 沒有檔案時回傳 null
		/// </summary>
		public static string LoadString(this IResourceProvider resource, string path)
		{
			var bytes = resource.LoadBytes(path);
			if (bytes == null)
				return null;
			return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
		}

		public static T LoadJsonObject<T>(this IResourceProvider resource, string path, JsonSerializerSettings settings = null)
		{
			var json = resource.LoadString(path);
			if (json == null)
				return default(T);
			return JsonConvert.DeserializeObject<T>(json, settings);
		}
	}
}
