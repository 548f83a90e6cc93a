using MoonSharp.Interpreter;

namespace Fenratro.Battle
{
    /// <summary>Lua戰鬥事件觸發</summary>
    /// <returns>
    /// 永久事件回傳null
    /// 單次事件回傳DynValue.Nil
    /// </returns>
    public delegate DynValue LuaBattleEventHandler(params object[] args);
}
