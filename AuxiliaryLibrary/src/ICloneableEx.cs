namespace AuxiliaryLibrary
{
	/// <summary>
	/// Implemented by classes that Transformation.Clone copies. Cloning is true while the copy is
	/// being made, so the class can skip work that only a fresh instance needs.
	/// </summary>
	public interface ICloneableEx
	{
		bool Cloning { get; set; }
	}
}
