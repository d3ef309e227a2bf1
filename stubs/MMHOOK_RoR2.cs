// Stand-in for the game's generated hooks (MMHOOK_RoR2), On.RoR2.Language only: its Init hooks, which the game's
// stand-in Language.Init runs.
namespace On.RoR2
{
    public static class Language
    {
        public delegate void orig_Init();

        public delegate void hook_Init(orig_Init orig);

        private static hook_Init hooks;

        public static event hook_Init Init { add => hooks += value; remove => hooks -= value; }

        /// <summary>Runs orig through every hook added, each handed the next as orig; the last added runs first.</summary>
        internal static void Run(orig_Init orig)
        {
            foreach (hook_Init hook in hooks?.GetInvocationList() ?? new System.Delegate[0])
            {
                var next = orig;
                orig = () => hook(next);
            }
            orig();
        }
    }
}
