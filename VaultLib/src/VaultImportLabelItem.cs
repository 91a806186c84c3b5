/*
 * Carries one label import entry as three public fields: a source path, the date and time of the
 * label, and a destination file path.
 */
using System;

namespace VaultLib
{
    /// <summary>
    /// Summary description for VaultImportLabelItem.
    /// </summary>
    [Serializable]
    public class VaultImportLabelItem
    {
        /// <summary>
        /// Leaves all three fields at their default values.
        /// </summary>
        public VaultImportLabelItem()
        {
        }


        public VaultImportLabelItem(string inPath, VaultDateTime inVaultDateTimeOfLabel, string inDestFilePath)
        {
            Path = inPath;
            VaultDateTimeOfLabel = inVaultDateTimeOfLabel;
            DestFilePath = inDestFilePath;
        }


        public string Path;
        public VaultDateTime VaultDateTimeOfLabel;
        public string DestFilePath;
    }
}
