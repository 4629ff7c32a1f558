/*
 * Holds the global resource platform setting, defaulting to standalonewindows.
 */
using UnityEngine;

namespace DordaTra.LCC.Res
{
    public static class ResConf
    {
        public static EResPlatform eResPlatform = EResPlatform.standalonewindows;
    }
}
