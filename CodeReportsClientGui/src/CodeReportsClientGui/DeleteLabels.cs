namespace CodeReportsClientGui
{
    using DalteNex.Data;

    /// <summary>
    /// Lists the labels in the report database and deletes the checked ones.
    /// </summary>
    public class DeleteLabels : DeleteScreen
    {
        /// <summary>
        /// Creates the window on the query window's connection.
        /// </summary>
        /// <param name="db">The connection of the query window.</param>
        public DeleteLabels(DatabaseConnection db)
            : base(db, "Cleanup Database by Label", "labels")
        {
        }

        /// <summary>The label names, with the number of file versions each.</summary>
        protected override string ListQuery
        {
            get { return "SELECT label_name, COUNT(*) AS versions FROM LABELS GROUP BY label_name ORDER BY label_name"; }
        }

        /// <summary>
        /// Deletes one label from every file version.
        /// </summary>
        /// <param name="key">The label_name.</param>
        protected override void Delete(object key)
        {
            ExecuteStatement("DELETE FROM LABELS WHERE label_name = ?", key);
        }
    }
}
