/*
 * Data shapes for pose lists. Each pose has a ts value plus T and R float arrays, and fusionPoses
 * holds nested lists.
 */
using System.Collections.Generic;

namespace DordaTra.LCC.Model
{
    public class Poses
    {
        public List<Pose> poses;
        public List<List<Pose>> fusionPoses;
    }
    
    public class Pose
    {
        public float ts;
        public float[] T;
        public float[] R;
    }
}
