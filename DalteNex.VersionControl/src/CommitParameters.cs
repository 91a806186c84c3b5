/*
 * Holds the options a user chose when confirming a commit: the comment text, whether files stay
 * checked out, whether unmodified files are committed, a review id and whether a check-in policy
 * applies. The first three can be changed after construction, while the review id and policy flag
 * are fixed by the constructor.
 */
namespace DalteNex.VersionControl
{
	/// <summary>
	/// User parameters for a confirmed comment.
	/// </summary>
	public class CommitParameters
	{
		public CommitParameters(
			string comment,
			bool leaveCheckedOut,
			bool commitUnmodifiedFiles,
            int reviewId,
            bool useCheckinPolicy)
		{
			this.comment = comment;
			this.leaveCheckedOut = leaveCheckedOut;
			this.commitUnmodifiedFiles = commitUnmodifiedFiles;
            this.reviewId = reviewId;
            this.useCheckinPolicy = useCheckinPolicy;
		}

		/// <summary>
		/// Leaves ReviewId at -1 and UseCheckinPolicy false.
		/// </summary>
		public CommitParameters(
			string comment,
			bool leaveCheckedOut,
			bool commitUnmodifiedFiles)
			: this( comment, leaveCheckedOut, commitUnmodifiedFiles, -1, false )
		{
		}
		public bool LeaveCheckedOut
		{
			get
			{
				return leaveCheckedOut;
			}

			set
			{
				leaveCheckedOut = value;
			}
		}

		public bool CommitUnmodifiedFiles
		{
			get
			{
				return commitUnmodifiedFiles;
			}

			set
			{
				commitUnmodifiedFiles = value;
			}
		}

		public string Comment
		{
			get
			{
				return comment;
			}

			set
			{
				// Only this setter turns null into an empty string; the constructor stores the
				// comment as given, so Comment can still return null.
				comment = (value == null) ? string.Empty : value;
			}
		}

        public int ReviewId
        {
            get
            {
                return reviewId;
            }
        }

        public bool UseCheckinPolicy
        {
            get
            {
                return useCheckinPolicy;
            }
        }

		private bool leaveCheckedOut;
		private bool commitUnmodifiedFiles;
		private string comment;
        private int reviewId;
        private bool useCheckinPolicy;
	}
}
