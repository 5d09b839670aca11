/*
 * Collects messages in memory, echoes each one to the console and notifies listeners when one is
 * added. ShowMessage stamps the message, appends it under SyncRoot, then raises MessageAdded
 * followed by MessagesChanged. Readers take a copy through GetMessagesSynchronized under the same
 * lock.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
	public class MessageLog
	{
		private List<Message> messages;

		public readonly object SyncRoot = new object();

		public event EventHandler MessagesChanged;

		public event EventHandler<MessageEventArgs> MessageAdded;
		
		public MessageLog()
		{
			messages = new List<Message>();
		}

		public void ShowMessage(Message message)
		{
			Console.WriteLine(message.Text);
            // The timestamp is set before the message is visible in the list.
            message.Logged = DateTime.Now;
            lock (this.SyncRoot)
            {
                messages.Add(message);
            }
			// Both events are raised after the lock is released, on the calling thread, so
			// handlers run without SyncRoot held by this call.
			OnMessageAdded(new MessageEventArgs(message));
			OnMessagesChanged(EventArgs.Empty);
		}

		protected void OnMessageAdded(MessageEventArgs e)
		{
			if (this.MessageAdded != null)
			{
				this.MessageAdded(this, e);
			}
		}

        [Obsolete("Use GetMessagesSynchronized instead.")]
        public IList<Message> Messages
		{
			get
			{
				// Returns the live list itself rather than a copy, and takes no lock.
				return messages;
			}
		}

        public IList<Message> GetMessagesSynchronized()
		{
			List<Message> result;
            lock (this.SyncRoot)
			{
				// The copy is made inside the lock, and messages added later do not change the
				// returned list.
				result = new List<Message>(messages);
			}
			return result;
		}

		protected virtual void OnMessagesChanged(EventArgs e)
		{
			if (this.MessagesChanged != null)
			{
				this.MessagesChanged(this, e);
			}
		}
    }

	public class MessageEventArgs : EventArgs
	{
		private Message message;

		internal MessageEventArgs(Message message)
		{
			this.message = message;
		}

		public Message Message
		{
			get
			{
				return message;
			}
		}
	}

	public class Message
	{
		private DateTime logged;
		private string text;
		private MessageSeverity severity;

		public Message(string text, MessageSeverity severity)
		{
			this.text = text;
			this.severity = severity;
		}

		public string Text
		{
			get
			{
				return text;
			}
		}

		public MessageSeverity Severity
		{
			get
			{
				return severity;
			}
		}

		/// <summary>
		/// Holds default(DateTime) until ShowMessage stamps the message.
		/// </summary>
		public DateTime Logged
		{
			get
			{
				return logged;
			}
			internal set
			{
				logged = value;
			}
		}

		public override string ToString()
		{
			return this.Text;
		}
	}
}
