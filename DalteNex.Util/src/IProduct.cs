namespace DalteNex.Util
{
	/// <summary>
	/// A product of the family (implemented by Product).
	/// </summary>
	public interface IProduct
	{
	}
}
