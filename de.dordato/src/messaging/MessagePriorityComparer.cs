using System;
using System.Collections;

namespace de.dordato.messaging
{
	/// <summary>
	/// Compares two messages with respect to their priorities.
	/// </summary>
	/// <remarks>Orders all messages or strings (the message ids) which belong to
	/// an alarm (S, E, W, M) first, then all instructions (I), and
	/// then the longflags (L). All other ids follow, ordered by their first character.
	/// </remarks>
	public class MessagePriorityComparer : IComparer
	{
        /// <summary>
        /// Order defines priority: earlier letters sort first; every letter here maps to a negative
        /// value.
        /// </summary>
        private char[] charsPrefix = { 'S', 'E', 'W', 'M', 'I', 'L' };

		/// <summary>
		/// Default Constructor
		/// </summary>
		public MessagePriorityComparer()
		{
		}

		/// <summary>
		/// Compares two messages or message ids with respect to their priorities.
		/// </summary>
		/// <param name="obj1">the first <code>Message</code> or its <code>String</code> message id</param>
		/// <param name="obj2">the second <code>Message</code> or its <code>String</code> message id</param>
		/// <returns>a negative value, zero or a positive value as the first argument is in a higher,
		/// the same, or a lower priority class than the second</returns>
		/// <remarks>Orders all messages or strings (the message ids) which belong to
		/// an alarm (S, E, W, M) first, then all instructions (I), and
		/// then the longflags (L). All other ids follow, ordered by their first character.
		/// </remarks>
		public virtual int Compare(object obj1, object obj2)
		{
			string first;
			string second;
			if(obj1 is string)
			{
				first = (string)obj1;
			}
			else if(obj1 is Message)
			{
				first = ((Message)obj1).MessageId;
			}
			else
			{
				throw new System.ArgumentException("First argument is not a Message or a String");
			}
			if(obj2 is string)
			{
				second = (string)obj2;
			}
			else if(obj2 is Message)
			{
				second = ((Message)obj2).MessageId;
			}
			else
			{
				throw new System.ArgumentException("Second argument is not a Message or a String");
			}
			// An empty id is treated as character 0, which sorts before all unlisted letters but
			// after the listed prefixes.
			char firstC = (first.Length < 1) ? '\0': first[0];
			char secondC = (second.Length < 1) ? '\0' : second[0];
			int firstVal = firstC;
			int secondVal = secondC;
			for(int i = 0; i < charsPrefix.Length; i++)
			{
				if(firstC == charsPrefix[i])
				{
                    // Maps prefix index 0..5 to -6..-1, so listed prefixes always sort before any
                    // real character, e.g. 'S' is -6 and 'L' is -1.
                    firstVal = i - charsPrefix.Length;
					break;
				}
			}
			for(int i = 0; i < charsPrefix.Length; i++)
			{
				if(secondC == charsPrefix[i])
				{
					secondVal = i - charsPrefix.Length;
					break;
				}
			}
            // Both values are small, so the subtraction cannot overflow; ids with the same first
            // character compare equal.
            return firstVal - secondVal;
		}
	}
}
