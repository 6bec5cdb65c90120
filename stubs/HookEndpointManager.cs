// Replaces MonoMod.RuntimeDetour's HookEndpointManager, which the registry doesn't serve; Lib.Harmony
// does the detours. It hooks instance methods with no parameters and no result.
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
        private static readonly MethodInfo prefix = typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly MethodInfo run = typeof(HookEndpointManager).GetMethod(nameof(Run), BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly Dictionary<MethodBase, List<Delegate>> hooksByMethod = new Dictionary<MethodBase, List<Delegate>>();

        [ThreadStatic]
        private static bool runOriginal;

        // From now on a call of the method runs hookDelegate(orig, self); the last hook added is outermost.
        public static void Add(MethodBase method, Delegate hookDelegate)
        {
            if (!hooksByMethod.TryGetValue(method, out var hooks))
            {
                hooksByMethod[method] = hooks = new List<Delegate>();
                harmony.Patch(method, new HarmonyMethod(prefix));
            }
            hooks.Add(hookDelegate);
        }

        // Takes off the hook equal to hookDelegate; with no hook left, the method runs as before.
        public static void Remove(MethodBase method, Delegate hookDelegate)
        {
            if (hooksByMethod.TryGetValue(method, out var hooks) && hooks.Remove(hookDelegate) && hooks.Count == 0)
            {
                hooksByMethod.Remove(method);
                harmony.Unpatch(method, prefix);
            }
        }

        private static bool Prefix(MethodBase __originalMethod, object __instance)
        {
            if (runOriginal)
            {
                runOriginal = false;
                return true;
            }
            run.MakeGenericMethod(__originalMethod.DeclaringType).Invoke(null, new object[] { __originalMethod, hooksByMethod[__originalMethod].Count - 1, __instance });
            return false;
        }

        // Runs hook number index, whose orig is the next hook inward, or past the last the method's own body.
        private static void Run<T>(MethodBase method, int index, T self)
        {
            if (index < 0)
            {
                runOriginal = true;
                method.Invoke(self, null);
                return;
            }
            ((Action<Action<T>, T>)hooksByMethod[method][index])(next => Run(method, index - 1, next), self);
        }
    }
}
