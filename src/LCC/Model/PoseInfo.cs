/*
 * Holds a single path string and has no behaviour of its own.
 */
namespace DordaTra.LCC.Model
{
    public class PoseInfo
    {
        public string path;
    }
}
