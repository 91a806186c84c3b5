/*
 * Exception whose message is the page's text form, or "null page" when no page is given; only code
 * in this assembly can create it.
 */
using System;

namespace DalteNex.Util.DataStore
{
    /// <summary>
    /// Exception thrown when a dataset/page cannot be found in a PageFile.
    /// </summary>
    public sealed class PageNotFoundException : Exception
    {
        internal PageNotFoundException(PageInfo pageInfo)
            : base(pageInfo == null ? "null page" : pageInfo.ToString())
        {
        }
    }
}
