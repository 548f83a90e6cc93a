using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Fenratro.Data.Converter;
using Newtonsoft.Json;
using Ninject;

namespace Fenratro.Data
{
	/// <summary>
	/// 存檔格式: "TitleSave" + 標頭長度 (int) + 標頭 JSON + GameData JSON (UTF-8)
	/// </summary>
	public static class GameDataHepler
	{
		private static readonly JsonSerializerSettings titleSettings = new JsonSerializerSettings
		{
			Converters = {new ShortVector2Converter()}
		};

		/// <summary>
		/// 只讀標頭; 不是存檔時回傳 null
		/// </summary>
		public static TitleSave GetTitleSave(byte[] data)
		{
			using (var reader = new BinaryReader(new MemoryStream(data)))
			{
				if (!ReadHeader(reader, out string title))
					return null;
				return JsonConvert.DeserializeObject<TitleSave>(title, titleSettings);
			}
		}

		public static GameData LoadFile(byte[] data, IKernel kernel)
		{
			using (var reader = new BinaryReader(new MemoryStream(data)))
			{
				if (!ReadHeader(reader, out string header))
					throw new InvalidDataException("不是存檔");
				var json = Encoding.UTF8.GetString(reader.ReadBytes((int)(data.Length - reader.BaseStream.Position)));
				var gameData = JsonConvert.DeserializeObject<GameData>(json, new GameSaveLoadSerializerSettings(kernel));
				var title = JsonConvert.DeserializeObject<TitleSave>(header, titleSettings);
				gameData.ModName = title.ModName;
				gameData.ModId = title.ModId;
				return gameData;
			}
		}

		public static Task<GameData> LoadFileAsync(byte[] data, IKernel kernel)
		{
			return Task.Run(() => LoadFile(data, kernel));
		}

		public static byte[] SaveFile(GameData data, IKernel kernel)
		{
			var title = new TitleSave
			{
				ScreenShot = data.ScreenShot,
				ScreenShotSize = data.ScreenShotSize,
				TotalTime = data.TotalTime,
				DaysFromBeginning = data.DaysFromBeginning,
				TrackedQuestID = data.Quest.TrackedQuestID,
				ModName = data.ModName,
				ModId = data.ModId,
				Quest = data.Quest,
				Hearsay = data.Hearsay,
				Difficulty = data.Difficulty
			};
			var header = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(title, titleSettings));
			var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data, new GameSaveLoadSerializerSettings(kernel)));

			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{
				writer.Write(Encoding.ASCII.GetBytes(SaveFileHeader.TitleSave));
				writer.Write(header.Length);
				writer.Write(header);
				writer.Write(body);
				writer.Flush();
				return stream.ToArray();
			}
		}

		public static Task<byte[]> SaveFileAsync(GameData data, IKernel kernel)
		{
			return Task.Run(() => SaveFile(data, kernel));
		}

		private static bool ReadHeader(BinaryReader reader, out string title)
		{
			title = null;
			if (reader.BaseStream.Length < SaveFileHeader.HeaderSize + sizeof(int))
				return false;
			if (Encoding.ASCII.GetString(reader.ReadBytes(SaveFileHeader.HeaderSize)) != SaveFileHeader.TitleSave)
				return false;
			int length = reader.ReadInt32();
			title = Encoding.UTF8.GetString(reader.ReadBytes(length));
			return true;
		}
	}
}
