// Replacement for the outside LepiTools maths helpers used by RayCaster.cs; written for this project.
// Only the two angle constants are used. They are doubles: every use sits inside a Math.* call or
// multiplies a Math.* result, so nothing is lost to float rounding.
using System;

namespace LepiTools
{
	public static class MathUtils
	{
		public const double DEG_TO_RAD = Math.PI / 180.0;
		public const double RAD_TO_DEG = 180.0 / Math.PI;
	}
}
