namespace CodeReportsClientGui
{
    using DalteNex.Data;

    /// <summary>
    /// Lists the configurations in the report database and deletes the checked ones with all
    /// their data.
    /// </summary>
    public class DeleteConfigurations : DeleteScreen
    {
        /// <summary>
        /// Creates the window on the query window's connection.
        /// </summary>
        /// <param name="db">The connection of the query window.</param>
        public DeleteConfigurations(DatabaseConnection db)
            : base(db, "Cleanup Database by Configuration", "configurations and all their data")
        {
        }

        /// <summary>The configurations, one row each.</summary>
        protected override string ListQuery
        {
            get { return "SELECT config_id, config_title, config_desc, provider_name, paths, lastscan, server_id FROM CONFIGURATIONS ORDER BY config_title"; }
        }

        /// <summary>
        /// Deletes one configuration row.
        /// </summary>
        /// <param name="key">The config_id.</param>
        protected override void Delete(object key)
        {
            ExecuteStatement("DELETE FROM CONFIGURATIONS WHERE config_id = ?", key);
        }

        /// <summary>
        /// Deletes the files, versions, changes, line counts, labels and baselines that no
        /// configuration owns any more.
        /// </summary>
        protected override void AfterDelete()
        {
            DalteNex.Reports.Main.CleanDatabase(_db);
        }
    }
}
