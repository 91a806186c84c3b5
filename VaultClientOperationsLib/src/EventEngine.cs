/*
 * Dispatches events by their exact runtime type. fireEvent looks up the listeners registered under
 * e.GetType() and, for each one, finds a public HandleEvent overload for that type by reflection
 * and invokes it. The registry maps types to listener lists under one lock, while handlers run
 * outside it on a copied array. A handler may therefore add listeners without blocking, and the
 * new listeners only get later events. The other classes are read-only event payloads.
 */
using System;
using System.Collections;
using System.Reflection;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// Delivers the client's events to listeners. A listener registers for an event type and
	/// receives each event of that type through its public method HandleEvent(thatType).
	/// </summary>
	public class EventEngine
	{
		private Hashtable _listeners = new Hashtable();

		/// <summary>
		/// The key is the exact Type: a listener for a base class gets no events of derived types,
		/// and adding the same listener twice makes it receive each event twice.
		/// </summary>
		public void addListener(object listener, Type eventType)
		{
			lock (_listeners)
			{
				ArrayList list = (ArrayList)_listeners[eventType];
				if (list == null)
				{
					list = new ArrayList();
					_listeners[eventType] = list;
				}
				list.Add(listener);
			}
		}

		/// <summary>
		/// e must not be null, since e.GetType() is called before anything else.
		/// </summary>
		internal void fireEvent(object e)
		{
			object[] listeners;
			lock (_listeners)
			{
				ArrayList list = (ArrayList)_listeners[e.GetType()];
				if (list == null)
				{
					return;
				}
				// Copying under the lock is what lets the handlers run without holding it.
				listeners = list.ToArray();
			}
			foreach (object listener in listeners)
			{
				// A listener without a public HandleEvent for this exact type is skipped silently.
				MethodInfo handler = listener.GetType().GetMethod("HandleEvent", new Type[] { e.GetType() });
				if (handler != null)
				{
					// An exception in a handler comes out wrapped in TargetInvocationException and
					// stops delivery to the listeners after it.
					handler.Invoke(listener, new object[] { e });
				}
			}
		}
	}

	public class MessageEvent
	{
		private ProgressMessage _message;

		public MessageEvent(ProgressMessage message)
		{
			_message = message;
		}

		public ProgressMessage Message
		{
			get { return _message; }
		}
	}

	/// <summary>
	/// Several ProgressMessages reported at once.
	/// </summary>
	public class BulkMessageEvent
	{
		private ArrayList _messages;

		public BulkMessageEvent(ArrayList messages)
		{
			_messages = messages;
		}

		public ArrayList Messages
		{
			get { return _messages; }
		}
	}

	public class WorkingFolderAssociationAddedEvent
	{
		private string _repositoryFolder;
		private string _diskFolder;

		public WorkingFolderAssociationAddedEvent(string repositoryFolder, string diskFolder)
		{
			_repositoryFolder = repositoryFolder;
			_diskFolder = diskFolder;
		}

		public string RepositoryFolder
		{
			get { return _repositoryFolder; }
		}

		public string DiskFolder
		{
			get { return _diskFolder; }
		}
	}

	public class WorkingFolderAssociationRemovedEvent
	{
		private string _repositoryFolder;
		private string _oldDiskFolder;

		public WorkingFolderAssociationRemovedEvent(string repositoryFolder, string oldDiskFolder)
		{
			_repositoryFolder = repositoryFolder;
			_oldDiskFolder = oldDiskFolder;
		}

		public string RepositoryFolder
		{
			get { return _repositoryFolder; }
		}

		public string OldDiskFolder
		{
			get { return _oldDiskFolder; }
		}
	}
}
