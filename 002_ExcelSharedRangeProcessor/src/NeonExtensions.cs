namespace ExcelShared
{
	/// <summary>
	///		Null checks that read as a sentence: oRange.IsNull(), sName.NotNull().
	/// </summary>
	public static partial class NeonExtensions
	{
		public static bool IsNull(this object oObject)
		{
			return oObject == null;
		}

		public static bool NotNull(this object oObject)
		{
			return oObject != null;
		}
	}
}
