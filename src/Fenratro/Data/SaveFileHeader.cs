namespace Fenratro.Data
{
    /// <summary>
    /// HeaderSize counts characters; TitleSave is exactly nine characters long, matching it.
    /// </summary>
    internal static class SaveFileHeader
    {
        /// <summary>
        /// 檔案標頭長度
        /// </summary>
        internal const int HeaderSize = 9;

        /// <summary>
        /// 檔案標頭，必須與字串長度為 HeaderSize
        /// </summary>
        internal const string TitleSave = "TitleSave";

        /// <summary>
        /// 檔案標頭，必須與字串長度為 HeaderSize
        /// </summary>
        internal const string FENRATRO_1_0 = "FENRATRO_1_0";
    }
}
