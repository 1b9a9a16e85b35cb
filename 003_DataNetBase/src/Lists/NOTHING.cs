/*
 * Declares an empty class whose only constructor takes no arguments and does nothing.
 */
namespace DataNetBase.Lists
{
	#region |--- NOTHING ---|
	class NOTHING
	{
		public NOTHING()
		{
		}
	}
	#endregion
}
