/*
 * Numbers resource target platforms; unknown is zero, the default value.
 */
namespace DordaTra.LCC.Res
{
    public enum EResPlatform
    {
        unknown = 0,
        standalonewindows = 1,
        iOS = 2,
        android = 3,
        webgl = 4
    }
}
