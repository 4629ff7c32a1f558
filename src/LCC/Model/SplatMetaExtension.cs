/*
 * Returns the splat count stored for one level of detail, or -1 when splats is null or has no
 * entry at that index. The lod argument must not be negative.
 */
using LCCCore;

namespace DordaTra.LCC.Model
{
    public static class SplatMetaExtension
    {
        public static int GetSplatsCount(this SplatMeta splatMeta, int lod = 0)
        {
            if (splatMeta.splats != null && splatMeta.splats.Length > lod)
            {
                return splatMeta.splats[lod];
            }
            
            return -1;
        }
    }
}
