/*
 * Describes each product in the suite as a subclass of Product. DalteNexProduct fills in the
 * contact and web links shared by all of them. Each concrete class adds its id, its names and the
 * capability settings that Product declares: how much version control it needs, whether it needs
 * complete history or local files, whether multi-path caching is on, and a provider file cache
 * size. CodeCollab derives from CodeReviewer rather than directly from DalteNexProduct, so it
 * inherits that class's capability values. DalteNexServer is the only class whose values change at
 * run time, through ScarceMemoryMode. Product.ProductList creates instances of most of these
 * classes, but not CodeChecker or WebReportsProduct.
 */
namespace DalteNex.Util
{
    /// <summary>
    /// Supplies the support, company, product, download, purchase and trial links once for every
    /// product, so a subclass overrides only the links that differ for it. Across all subclasses,
    /// ShortName is used by Product.LocalApplicationKey to build the registry path
    /// SOFTWARE\ShortName, and Name becomes the per-product application data folder.
    /// </summary>
    public abstract class DalteNexProduct : Product
    {
        public override string SupportEmail
        {
            get { return "support@company.example"; }
        }

        public override string SupportPhone
        {
            get { return "555.010.0199"; }
        }

        public override string CompanyURL
        {
            get { return "http://company.example"; }
        }

        public override string ProductURL
        {
            get { return "http://company.example"; }
        }

        public override string ProductDownloadURL
        {
            get { return "http://www.product.example"; }
        }

        public override string PurchaseUrl {
            get { return "http://www.product.example"; }
        }

        public override string TrialLicenseURL
        {
            get { return "http://www.product.example"; }
        }
    }
    /// <summary>
    /// The product that Product.Current falls back to when nothing has been selected yet. It needs
    /// complete history and local files, and treats version control as nice to have.
    /// </summary>
    public class BrivoRo : DalteNexProduct
    {
        public override ProductId Id
        {
            get
            {
                return ProductId.BrivoRo;
            }
        }
        public override string ShortName
        {
            get
            {
                return "BrivoRo";
            }
        }
        public override string Name
        {
            get 
            {
                return "Code Historian";
            }
        }
        public override string OptionsName
        {
		        get
		        {
			        return "PriraTro Software Suite";
		        }
        }
        public override bool RequiresCompleteHistory
        {
            get { return true; }
        }

        public override VersionControlRequirements RequiresVersionControl
        {
            get { return VersionControlRequirements.NiceToHave; }
        }

        public override bool RequiresLocalFiles
        {
            get { return true; }
        }

        /// <summary>
        /// A public field, so a caller can switch caching on for this one instance. The
        /// MultiPathCaching getter below returns it unchanged and has no other condition.
        /// </summary>
        public bool _multiPathCaching = false;
        public override bool MultiPathCaching
        {
            get
            {
                return _multiPathCaching;
            }
        }
        /// <summary>
        /// This is the largest provider file cache size among these classes; the others use 1 to
        /// 10.
        /// </summary>
        public override int ProviderFileCacheSize
        {
            get { return 100; }
        }
    }
    /// <summary>
    /// This is the only product that always returns true for MultiPathCaching, with no field or
    /// mode behind it. It needs complete history and local files but no version control.
    /// </summary>
    public class CodeMetrics : DalteNexProduct
    {
        public override ProductId Id
        {
            get
            {
                return ProductId.CodeMetrics;
            }
        }
        public override string ShortName
        {
            get
            {
                return "CodeMetrics";
            }
        }
        public override string Name
        {
            get 
            {
                return "Code Metrics";
            }
        }
        public override string OptionsName
        {
            get
            {
                return "PriraTro Software Suite";
            }
        }
        /// <summary>
        /// Like BrivoRo, this needs complete history. That makes BrivoRo and CodeMetrics the only
        /// two classes here that return true.
        /// </summary>
        public override bool RequiresCompleteHistory
        {
            get { return true; }
        }

        public override VersionControlRequirements RequiresVersionControl
        {
            get { return VersionControlRequirements.NotNecessary; }
        }

        public override bool RequiresLocalFiles
        {
            get { return true; }
        }

        public override bool MultiPathCaching
        {
            get { return true; }
        }
        public override int ProviderFileCacheSize
        {
            get { return 10; }
        }
    }
    /// <summary>
    /// Needs neither complete history nor multi-path caching. CodeCollab inherits every capability
    /// value and OptionsName from this class, so changing them here changes CodeCollab too.
    /// </summary>
    public class CodeReviewer : DalteNexProduct
    {
        public override ProductId Id
        {
            get
            {
                return ProductId.CodeReviewer;
            }
        }
        public override string ShortName
        {
            get
            {
                return "CodeReviewer";
            }
        }
        public override string Name
        {
            get {
                return "Code Reviewer";
            }
        }
        public override string OptionsName
        {
            get
            {
                return "PriraTro Software Suite";
            }
        }
        public override bool RequiresCompleteHistory
        {
            get { return false; }
        }

        public override VersionControlRequirements RequiresVersionControl
        {
            get { return VersionControlRequirements.NiceToHave; }
        }

        public override bool RequiresLocalFiles
        {
            get { return true; }
        }

        public override bool MultiPathCaching
        {
            get { return false; }
        }
        public override int ProviderFileCacheSize
        {
            get { return 5; }
        }
    }
    /// <summary>
    /// Overrides only the id, names, ProductURL and SupportEmail; the rest comes from CodeReviewer.
    /// Product.IsSuiteApp tests Id rather than the type, so this class is not a suite app even
    /// though it derives from CodeReviewer.
    /// </summary>
    public class CodeCollab : CodeReviewer
    {
        public override ProductId Id
        {
            get
            {
                return ProductId.CodeCollab;
            }
        }
        public override string ShortName
        {
            get
            {
                // ShortName differs from the class name, and Product.LocalApplicationKey uses it,
                // giving SOFTWARE\CodeCollaborator. Renaming it changes which registry key counts
                // as an installation.
                return "CodeCollaborator";
            }
        }
        public override string Name
        {
            get {
                return "Code Collaborator";
            }
        }
        public override string ProductURL
        {
            get { return "http://review.example"; }
        }
        public override string SupportEmail
        {
            get { return "support@company.example"; }
        }
    }
    /// <summary>
    /// This class is not added to Product.ProductList. Because of that,
    /// SetCurrent(ProductId.CodeChecker) throws unless the instance is added elsewhere.
    /// </summary>
    public class CodeChecker : DalteNexProduct
    {
        public override ProductId Id
        {
            get
            {
                return ProductId.CodeChecker;
            }
        }
        public override string ShortName
        {
            get
            {
                return "CodeChecker";
            }
        }
        public override string Name
        {
            get {
                return "Code Checker";
            }
        }
        public override string OptionsName
        {
    	        get
	            {
		            return "Code Checker";
	            }
        }
        
        public override bool RequiresCompleteHistory
        {
            get { return false; }
        }

        public override VersionControlRequirements RequiresVersionControl
        {
            // NeverHave is also used by WebServiceProduct and WebReportsProduct.
            get { return VersionControlRequirements.NeverHave; }
        }

        public override bool RequiresLocalFiles
        {
            get { return true; }
        }

        public override bool MultiPathCaching
        {
            get { return false; }
        }
        public override int ProviderFileCacheSize
        {
            get { return 10; }
        }
    }
    /// <summary>
    /// Requires version control and works without local files or complete history. Its caching
    /// settings depend on ScarceMemoryMode.
    /// </summary>
    public class DalteNexServer : DalteNexProduct
    {
        public override ProductId Id
        {
            get
            {
                return ProductId.DalteNex;
            }
        }
        public override string ShortName
        {
            get
            {
                return "DalteNexServer";
            }
        }
        public override string Name
        {
            get
            {
                return "DalteNex";
            }
        }
        public override string OptionsName
        {
		        get
		        {
			        return "DalteNex";
		        }
        }
        public override string SupportEmail
        {
            get { return "support@company.example"; }
        }
        public override string ProductURL
        {
            get { return "http://www.product.example"; }
        }

        public override bool RequiresCompleteHistory
        {
            get { return false; }
        }

        public override VersionControlRequirements RequiresVersionControl
        {
            get { return VersionControlRequirements.MustHave; }
        }

        public override bool RequiresLocalFiles
        {
            get { return false; }
        }

        /// <summary>
        /// Public and true by default. It takes effect only while ScarceMemoryMode is false.
        /// </summary>
        public bool _multiPathCaching = true;

		    /// <summary>
		    /// Private backing field for ScarceMemoryMode. It starts false, so the server begins in
		    /// the normal memory profile.
		    /// </summary>
		    private bool _scarceMemoryMode = false;

        /// <summary>
        /// Worked example: with the defaults (_multiPathCaching true, scarce mode false) this
        /// returns true. After ScarceMemoryMode is set to true it returns false, whatever
        /// _multiPathCaching holds.
        /// </summary>
        public override bool MultiPathCaching
        {
            get { return !ScarceMemoryMode && _multiPathCaching; }
        }

        /// <summary>
        /// Returns 2 normally and 1 in scarce memory mode. In scarce mode this smaller cache goes
        /// together with multi-path caching being off.
        /// </summary>
        public override int ProviderFileCacheSize
        {
            get 
            {
                if (ScarceMemoryMode == false)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
        }
		
		/// <summary>
		/// Nothing is cached from this flag. Setting it changes what MultiPathCaching and
		/// ProviderFileCacheSize return on their very next read.
		/// </summary>
		public bool ScarceMemoryMode
		{
		    get { return _scarceMemoryMode; }
			set { _scarceMemoryMode = value; }
		}
    }
    /// <summary>
    /// Needs no version control, no local files and no complete history, and keeps a provider file
    /// cache of 2.
    /// </summary>
    public class WebServiceProduct : DalteNexProduct
    {
        public override ProductId Id
        {
            get
            {
                return ProductId.WebService;
            }
        }
        public override string ShortName
        {
            get
            {
                return "PriraTroWebService";
            }
        }
        public override string Name
        {
            get
            {
                return "PriraTro Web Service";
            }
        }
        public override string OptionsName
        {
		        get
		        {
			        return "PriraTro Web Suite";
		        }
        }
        public override string SupportEmail
        {
            get { return "support@company.example"; }
        }
        public override string ProductURL
        {
            get { return "http://www.product.example"; }
        }

        public override bool RequiresCompleteHistory
        {
            get { return false; }
        }

        public override VersionControlRequirements RequiresVersionControl
        {
            get { return VersionControlRequirements.NeverHave; }
        }

        public override bool RequiresLocalFiles
        {
            get { return false; }
        }

        public override bool MultiPathCaching
        {
            get { return false; }
        }

        public override int ProviderFileCacheSize
        {
            get { return 2; }
        }
    }
    /// <summary>
    /// This is the only class that combines MustHave version control with RequiresLocalFiles true.
    /// Product.InstallationDirectory's debug branch picks a separate subdirectory for this id.
    /// </summary>
    public class CodePickleProduct : DalteNexProduct
    {
        public override ProductId Id
        {
            get
            {
                return ProductId.CodePickle;
            }
        }
        public override string ShortName
        {
            get
            {
                return "CodePickle";
            }
        }
        public override string Name
        {
            get
            {
                return "Code Pickle";
            }
        }
        public override string OptionsName
        {
            get
            {
                return "Code Pickle";
            }
        }
        public override string SupportEmail
        {
            get { return "support@company.example"; }
        }
        public override string ProductURL
        {
            get { return "http://software.example/codepickle.php"; }
        }

        public override VersionControlRequirements RequiresVersionControl
        {
            get { return VersionControlRequirements.MustHave; }
        }

        public override bool RequiresCompleteHistory
        {
            get { return false; }
        }

        public override bool RequiresLocalFiles
        {
            get { return true; }
        }

        public override bool MultiPathCaching
        {
            get { return false; }
        }

        public override int ProviderFileCacheSize
        {
            get { return 2; }
        }
    }
    /// <summary>
    /// Like CodeChecker, this class is not in Product.ProductList, so it cannot be made the current
    /// product through SetCurrent as the list stands.
    /// </summary>
    public class WebReportsProduct : DalteNexProduct
    {
        public override ProductId Id
        {
            get
            {
                return ProductId.WebReports;
            }
        }
        public override string ShortName
        {
            get
            {
                return "WebReports";
            }
        }
        public override string Name
        {
            get
            {
                return "Web Reports";
            }
        }
        public override string OptionsName
        {
            get
            {
                return "Web Reports";
            }
        }
        public override string SupportEmail
        {
            get { return "support@company.example"; }
        }
        public override string ProductURL
        {
            get { return "http://www.product.example"; }
        }

        public override bool RequiresCompleteHistory
        {
            get { return false; }
        }

        public override VersionControlRequirements RequiresVersionControl
        {
            get { return VersionControlRequirements.NeverHave; }
        }

        public override bool RequiresLocalFiles
        {
            get { return false; }
        }

        public override bool MultiPathCaching
        {
            get { return false; }
        }

        public override int ProviderFileCacheSize
        {
            get { return 2; }
        }
    }
}
