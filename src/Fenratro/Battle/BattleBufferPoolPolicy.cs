/*
 * Resets pooled MoonSharp Scripts between uses. The static constructor builds one reference Script
 * with the same core modules and records which keys its Globals and package.loaded tables hold.
 * Create builds new Scripts with those modules. Return removes every other key from a returned
 * Script's Globals and package.loaded while keeping the recorded ones.
 */
using Microsoft.Extensions.ObjectPool;
using MoonSharp.Interpreter;
using System;
using System.Linq;

namespace Fenratro.Battle
{
    public class BattleBufferPoolPolicy : PooledObjectPolicy<Script>
    {
        const CoreModules defaultModules = CoreModules.GlobalConsts |
            CoreModules.TableIterators |
            CoreModules.Metatables |
            CoreModules.String |
            CoreModules.LoadMethods |
            CoreModules.Table |
            CoreModules.Basic |
            CoreModules.Math |
            CoreModules.Bit32;

        /// <summary>
        /// Key lists taken from the reference Script; the two value arrays are scratch space that
        /// Return refills on each call.
        /// </summary>
        static DynValue[] defaultKeys;
        static DynValue[] defaultLoadedModuleKeys;
        static object[] defaultValues;
        static object[] defaultLoadedModules;

        static int count;
        static BattleBufferPoolPolicy()
        {
            Script script = new Script(defaultModules);
            defaultKeys = script.Globals.Keys.ToArray();
            defaultValues = new object[defaultKeys.Length];

            defaultLoadedModuleKeys = script.Globals.Get("package").Table.Get("loaded").Table.Keys.ToArray();
            defaultLoadedModules = new object[defaultLoadedModuleKeys.Length];
        }

        /// <summary>
        /// Creates a new <see cref="Script"/> with some lua modules.
        /// </summary>
        /// <returns>The created <see cref="Script"/>.</returns>
        public override Script Create()
        {
            Script script = new Script(defaultModules);
            // Running total of Scripts built across all pools using this policy, used only in the
            // log line.
            Logger.Log($"Create Script {count++ }");
            return script;
        }

        /// <summary>
        /// Runs when a <see cref="Script"/> is returned to the pool which removes all global variable.
        /// </summary>
        /// <returns><c>true</c>.</returns>
        /// <param name="script">The <see cref="Script"/> to be cleaned.</param>
        public override bool Return(Script script)
        {
            // 還原狀態
            for (int i = 0; i < defaultKeys.Length; i++)
            {
                // Values come from the returned Script, not the reference one, so a default global
                // that a script reassigned keeps its reassigned value.
                defaultValues[i] = script.Globals[defaultKeys[i]];
            }

            script.Globals.Clear();

            for (int i = 0; i < defaultKeys.Length; i++)
            {
                script.Globals[defaultKeys[i]] = defaultValues[i];
            }

            // The same keep-only-recorded-keys pass, applied to package.loaded.
            var loaded = script.Globals.Get("package").Table.Get("loaded").Table;
            for (int i = 0; i < defaultLoadedModuleKeys.Length; i++)
            {
                defaultLoadedModules[i] = loaded[defaultLoadedModuleKeys[i]];
            }

            loaded.Clear();

            for (int i = 0; i < defaultLoadedModuleKeys.Length; i++)
            {
                loaded[defaultLoadedModuleKeys[i]] = defaultLoadedModules[i];
            }

            // Returning true lets the pool keep the Script, up to the 768 retained set in
            // BattleBuffer.
            return true;
        }
    }
}
