// Stand-in for the runtime transform gizmo library (RuntimeGizmos): its enums, kept as the program had them.
namespace RuntimeGizmos
{
	public enum TransformType { Move, Rotate, Scale, All }
	public enum TransformSpace { Global, Local }
	public enum TransformPivot { Pivot, Center }
	public enum CenterType { All, Solo }
	public enum ScaleType { FromPoint, FromPointOffset }
	/// <summary>
	/// Values are implicit, so inserting a member renumbers every member after it.
	/// </summary>
	public enum Axis
	{
		None,
		X,
		Y,
		Z,
		Any
	}
}
