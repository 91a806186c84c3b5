namespace CodeReportsClientGui
{
    using DalteNex.Data;

    /// <summary>
    /// Lists the baseline dates in the report database and deletes the checked ones.
    /// </summary>
    public class DeleteBaselines : DeleteScreen
    {
        /// <summary>
        /// Creates the window on the query window's connection.
        /// </summary>
        /// <param name="db">The connection of the query window.</param>
        public DeleteBaselines(DatabaseConnection db)
            : base(db, "Cleanup Database by Baseline", "baselines")
        {
        }

        /// <summary>The baseline dates, with the number of files each.</summary>
        protected override string ListQuery
        {
            get { return "SELECT baseline_date, COUNT(*) AS files FROM BASELINES GROUP BY baseline_date ORDER BY baseline_date"; }
        }

        /// <summary>
        /// Deletes the baseline of one date.
        /// </summary>
        /// <param name="key">The baseline_date.</param>
        protected override void Delete(object key)
        {
            ExecuteStatement("DELETE FROM BASELINES WHERE baseline_date = ?", key);
        }
    }
}
