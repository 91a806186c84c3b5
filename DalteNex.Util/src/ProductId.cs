/*
 * Numbers identifying products, with zero meaning any product.
 */
namespace DalteNex.Util
{
	/// <summary>
	/// Identifies a product.
	/// </summary>
	public enum ProductId
	{
		AnyProduct = 0,
		BrivoRo = 1,
		CodeMetrics = 2,
		CodeReviewer = 3,
		CodeChecker = 4,
		DalteNex = 5,
		WebService = 6,
		CodePickle = 7,
		WebReports = 8,
		CodeCollab = 9
	}
}
