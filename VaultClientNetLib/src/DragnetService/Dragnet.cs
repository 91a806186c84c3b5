/*
 * Declares the data types exchanged with a SOAP web service as XML-serializable classes with
 * public fields and no behaviour. They cover an auth header, query filters and sorts, tracked
 * items with their comments, attachments and audit records, source change sets, lookup lists,
 * milestones, projects, groups and users. The item types form a chain, ItemPost → MantisItemBase →
 * MantisItemExpanded → MantisItemFullDetail, with MantisItem and MantisItemComment as side
 * branches. The XmlInclude attributes tell XmlSerializer which derived types may appear where a
 * base type is declared; such an instance is then written with an xsi:type marker. Warning 1591
 * (missing XML doc comment) is switched off for the whole file and restored at its end.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Web.Services.Protocols;
using System.Web.Services;

#pragma warning disable 1591

namespace VaultClientNetLib.DragnetService {
	/// <summary>
	/// A SOAP header whose one field, Token, is the value the header carries; it is serialized as
	/// its own root element in the service's schema namespace.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet", IsNullable=false)]
	public class DragnetAuth : System.Web.Services.Protocols.SoapHeader {
		
		public string Token;
	}

	/// <summary>
	/// One sort key: the column to order by and its direction. A filter holds several of these in
	/// its Sorts array.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisItemQuerySort {
		
		public string Column;
		
		public bool SortAscending;
	}
	
	/// <summary>
	/// Search criteria for items. The int arrays hold the accepted IDs per field, and RowLimit caps
	/// the rows asked for. The DateTime fields are value types, so XmlSerializer always writes
	/// them; they have no null state that could mark them as unset.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisItemQueryFilter {
		
		public byte DateItemAreas;
		
		public int RowLimit;
		
		public bool CaseSensitiveKeywords;
		
		public bool AllInclusiveKeywords;
		
		public System.DateTime DateFrom;
		
		public System.DateTime DateTo;
		
		public string Keywords;
		
		public byte KeywordAreas;
		
		public int[] Types;
		
		public int[] Statuses;
		
		public int[] Priorities;
		
		public int[] Assignees;
		
		public int[] Resolvers;
		
		public int[] Reporters;
		
		public int[] TimeEstimates;
		
		public int[] Projects;
		
		public int[] Platforms;
		
		public string Version;
		
		public string CustomLabel1;
		
		public string CustomLabel2;
		
		public AccessType ItemAccessType;
		
		public int ProjectLevelFilterID;
		
		public int[] Categories;
		
		public int[] Milestones;
		
		public MantisItemQuerySort[] Sorts;
	}

	/// <summary>
	/// One recorded field change on an item: who made it, when, and the old and new values, both
	/// held as strings.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class AuditTrail {
		
		public int ID;
		
		public int UID;
		
		public string UserLogin;
		
		public System.DateTime WhenChanged;
		
		public string FieldName;
		
		public string OldValue;
		
		public string NewValue;
	}

	/// <summary>
	/// One path within a change set, identified by three long values: ID, Version and ObjVerID.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class VaultChangeSetItem {
		
		public string FullPath;
		
		public long ID;
		
		public long Version;
		
		public long ObjVerID;
	}
	
	/// <summary>
	/// Groups change set items under a repository ID and a transaction ID; StatusCode travels with
	/// the set.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class VaultChangeSet {
		
		public int RepID;
		
		public long TxID;
		
		public VaultChangeSetItem[] VaultChangeSetItems;
		
		public int StatusCode;
	}

	/// <summary>
	/// Inside this namespace the name resolves to this class and not to System.MarshalByRefObject,
	/// because a type declared in the namespace takes precedence over one brought in by a using
	/// directive.
	/// </summary>
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(Stream))]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public abstract class MarshalByRefObject {
	}
	
	/// <summary>
	/// Likewise shadows any other Stream inside this namespace. Its only data is Position, so an
	/// AttStream field carries no bytes of its own.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public abstract class Stream : MarshalByRefObject {
		
		public long Position;
	}
	
	/// <summary>
	/// Attachment summary. The XmlInclude lets a MantisItemAttachmentFullDetail instance be placed
	/// in any MantisItemAttachment[] field.
	/// </summary>
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(MantisItemAttachmentFullDetail))]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisItemAttachment {
		
		public int MsgID;
		
		public int AttID;
		
		public string FileName;
		
		public string Description;
		
		public int StatusCode;
	}

	/// <summary>
	/// Adds the file's CRC, length, content type and stream to the attachment summary.
	/// MantisItem.AddedAttachments and MantisItemComment.AddedAttachments use this type.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisItemAttachmentFullDetail : MantisItemAttachment {
		
		public int FileCRC;
		
		public long FileLength;
		
		public string ContentType;

		public Stream AttStream;
	}

	/// <summary>
	/// Root of the item hierarchy. It lists every direct and indirect subclass, so any of the five
	/// can be serialized where an ItemPost is declared.
	/// </summary>
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(MantisItemExpanded))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(MantisItemComment))]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(MantisItemBase))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(MantisItemFullDetail))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(MantisItem))]
	public class ItemPost {
		
		public int ID;
		
		public int MsgID;
		
		public bool Html;
		
		public string Subject;
		
		public string Content;
	}
	
	/// <summary>
	/// Extends a post with the item's numeric references, timestamps, custom text fields, and the
	/// user ID and name of the last modifier and last commenter.
	/// </summary>
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(MantisItemFullDetail))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(MantisItemExpanded))]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(MantisItem))]
	public class MantisItemBase : ItemPost {
		
		public int TypeID;
		
		public int PlatformID;
		
		public string Description;
		
		public int StatusID;
		
		public int AssigneeID;
		
		public int ResolverID;
		
		public int ProjectID;
		
		public int CategoryID;
		
		public int MilestoneID;
		
		public int PriorityID;
		
		public int TimeEstimateID;
		
		public System.DateTime Created;
		
		public System.DateTime LastModified;
		
		public int ReporterID;
		
		public string Details;
		
		public string Version;
		
		public string Custom1;
		
		public string Custom2;
		
		public int LastModifiedUID;
		
		public string LastModifiedUser;
		
		public System.DateTime LastCommented;
		
		public int LastCommentedUID;
		
		public string LastCommentedUser;
		
		public AccessType ItemAccessType;
	}
	
	/// <summary>
	/// Adds display strings beside the numeric IDs inherited from MantisItemBase, plus the
	/// milestone date and the estimate in hours.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(MantisItemFullDetail))]
	public class MantisItemExpanded : MantisItemBase {
		
		public string Type;
		
		public string Status;
		
		public string Assignee;
		
		public string Resolver;
		
		public string Project;
		
		public string Category;
		
		public string Milestone;
		
		public string Priority;
		
		public string Platform;
		
		public string TimeEstimate;
		
		public string Reporter;
		
		public System.DateTime MilestoneDate;
		
		public int TimeEstimateHours;
	}
	
	/// <summary>
	/// Deepest level of the chain: the expanded item plus its attachment and comment arrays.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisItemFullDetail : MantisItemExpanded {
		
		public MantisItemAttachment[] Attachments;
		
		public MantisItemComment[] Comments;
	}

	/// <summary>
	/// A comment derives directly from ItemPost, so it shares ID, MsgID, Html, Subject and Content
	/// with items. It can also carry added and deleted attachments and one linked change set.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisItemComment : ItemPost {
		
		public int UID;
		
		public string UserLogin;
		
		public System.DateTime Posted;
		
		public MantisItemAttachment[] Attachments;
		
		public MantisItemAttachmentFullDetail[] AddedAttachments;
		
		public MantisItemAttachment[] DeletedAttachments;
		
		public VaultChangeSet VaultChangeSet;
	}

	/// <summary>
	/// Branches from MantisItemBase, not MantisItemExpanded, so it has no display strings. It pairs
	/// the item fields with a change comment and the attachments to add and delete.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisItem : MantisItemBase {
		
		public MantisItemComment ChangeComment;
		
		public MantisItemAttachmentFullDetail[] AddedAttachments;
		
		public MantisItemAttachment[] DeletedAttachments;
	}

	/// <summary>
	/// Per-milestone item counts. HoursRemaining is a long, while every other count here is an int.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MilestoneAaG {
		
		public int MilestoneID;
		
		public string Milestone;
		
		public int OpenItems;
		
		public int UnresolvedItems;
		
		public long HoursRemaining;
		
		public int NotEstimated;
		
		public int Urgent;
		
		public int UnassignedAssignee;
		
		public int UnassignedResolver;
		
		public int MyOpenItems;
		
		public int MyUnresolvedItems;
	}
	
	/// <summary>
	/// Has no fields, so each element of MilestoneSummary.SummaryRows is written as an empty
	/// element.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class SummaryItem {
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MilestoneSummary {
		
		public int MilestoneID;
		
		public string Milestone;
		
		public System.DateTime GoalDate;
		
		public SummaryItem[] SummaryRows;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisCustomLabel {
		
		public int ID;
		
		public string Label;
		
		public bool UseWithExternalSubmission;
		
		public bool RequiredField;
	}
	
	/// <summary>
	/// Unlike the other lookup classes, this one also carries an hour count.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisTimeEstimate {
		
		public int Hours;

		public int ID;

		public string Label;

		public DbStatus Status;
	}

	/// <summary>
	/// MantisItemType, MantisPlatform, MantisStatus and MantisPriority have the same
	/// ID/Label/Status shape but no common base class, so code that handles them must treat each
	/// type on its own.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisItemType {
		
		public int ID;
		
		public string Label;
		
		public DbStatus Status;
	}
	
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisPlatform {
		
		public int ID;
		
		public string Label;
		
		public DbStatus Status;
	}
	
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisStatus {
		
		public int ID;
		
		public string Label;
		
		public DbStatus Status;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisPriority {
		
		public int ID;
		
		public string Label;
		
		public DbStatus Status;
	}

	/// <summary>
	/// Holds the IDs of the category's developer, resolver and project next to their names.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisCategory {
		
		public int ID;
		
		public string Label;
		
		public int DeveloperID;
		
		public int ResolverID;
		
		public int ProjectID;
		
		public string ProjectName;
		
		public string DeveloperName;
		
		public string ResolverName;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisMilestone {
		
		public int ID;
		
		public string Name;

		public string Description;
		
		public System.DateTime GoalDate;
		
		public bool Active;
		
		public int ProjectID;
	}

	/// <summary>
	/// PublicGroups nests full MantisGroup objects, each of which can nest its users in turn.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisProject {
		
		public string Name;
		
		public string Description;
		
		public MantisGroup[] PublicGroups;
		
		public bool Active;
		
		public bool AllowPublicItems;
		
		public bool AllowExternalSubmission;
		
		public int ID;
	}

	/// <summary>
	/// Groups list their MantisUser members and users list their MantisGroup entries. XmlSerializer
	/// writes objects as a tree, so a graph in which a member refers back to its group throws when
	/// serialized.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisGroup {
		
		public int ID;
		
		public string Name;
		
		public string Description;
		
		public MantisUser[] Members;
		
		public int ProjectID;
		
		public string ProjectName;
		
		public DbStatus Status;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public class MantisUser {
		
		public int ID;
		
		public string Login;
		
		public string Name;
		
		public string Email;
		
		public string Password;
		
		public int AuthScheme;
		
		public bool HtmlEmail;
		
		public int DefaultProject;
		
		public bool Active;
		
		public MantisGroup[] Groups;
	}
}

#pragma warning restore 1591
