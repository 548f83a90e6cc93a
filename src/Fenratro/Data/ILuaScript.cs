/*
 * Lua-driven status effect: an id, code text, string arguments and a BufferOrder for ordering.
 */
using System.Collections.Generic;

namespace Fenratro.Data
{
    /// <summary>
    /// 通過 Lua 腳本的狀態效果
    /// </summary>
    public interface ILuaScript
    {
        string Id { get; }

        string LuaCode { get; }

        List<string> LuaArgs { get; }

        BufferOrder Order { get; }
    }
}
