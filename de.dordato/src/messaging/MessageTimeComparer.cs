/*
 * Orders Message objects by FirstActivationTimestamp, earliest first, for sorting when
 * TimePriority is set; any argument that is not a Message throws ArgumentException.
 */
using System;
using System.Collections;

namespace de.dordato.messaging
{
	/// <summary>
	/// Summary description for MessageTimeComparer.
	/// </summary>
	public class MessageTimeComparer : IComparer
	{
		public MessageTimeComparer()
		{
			// nothing to be done
		}

		public virtual int Compare(object obj1, object obj2)
		{
			Message first;
			Message second;

			if(obj1 is Message)
			{
				first = (Message)obj1;
			}
			else
			{
				throw new System.ArgumentException("First argument is not a Message");
			}
			if(obj2 is Message)
			{
				second = (Message)obj2;
			}
			else
			{
				throw new System.ArgumentException("Second argument is not a Message");
			}

			// The ordering follows the timestamp's own CompareTo, so it is not based on the last
			// activation time shown in the list.
			return first.FirstActivationTimestamp.CompareTo(second.FirstActivationTimestamp);
		}
	}
}
