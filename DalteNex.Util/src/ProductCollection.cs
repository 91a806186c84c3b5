/*
 * Holds Product instances in insertion order and finds one by its Id.
 */
using System.Collections;

namespace DalteNex.Util
{
    public class ProductCollection : CollectionBase
    {
        internal ProductCollection(ICollection c)
        {
            InnerList.AddRange(c);
        }
        public ProductCollection()
        {
        }

        /// <summary>
        /// A linear scan that returns the first match, or null when no product has the id;
        /// SetCurrent turns that null into an exception.
        /// </summary>
        public Product FindById(ProductId id)
        {
            foreach (Product it in InnerList)
            {
                if (it.Id == id)
                {
                    return it;
                }
            }
            return null;
        }
        internal void Add(Product product)
        {
            InnerList.Add(product);
        }
    }
}
