/*
 * Models one message: its id and dotted service path, a mode, attributes, a hold time, and the
 * lifecycle data (state, activation count, timestamps) behind read-only properties. The lifecycle
 * fields are internal, so only code in the same assembly can change them. Clone gives a shallow
 * copy, and FullMessageId turns the service path plus the id into one dotted name, which ToString
 * also returns.
 */
using System.Text;
using System;

using de.dordato.util;

namespace de.dordato.messaging
{
	public class Message : ICloneable
	{
		#region Properties
		public string MessageId = "";
		public string[] ServiceId = new string[0];
		public int MessageMode = 0;
		public NameValueList Attributes = new NameValueList();
		public int HoldTime = 0;
        /// <summary>
        /// Starts out equal to HoldTime because the constructor sets both. Readers see it through
        /// HoldTimeLeft.
        /// </summary>
        internal int holdTimeLeft = 0;
		internal MessageState messageState = MessageState.Created;
		internal long activationCount = 0;
		#endregion Properties

		#region Calculated Properties
		public int HoldTimeLeft
		{
			get { return holdTimeLeft; }
		}
		
		public MessageState MessageState
		{
			get { return messageState; }
		}

		public long ActivationCount
		{
			get { return activationCount; }
		}
		#endregion Calculated Properties

		#region Timestamps
		/// <summary>
		/// This and the other timestamp fields keep DateTime's default value until assembly code
		/// sets them, so their IsoTime getters return "0001-01-01 00:00:00.000" before that.
		/// </summary>
		internal DateTime firstActivationTimestamp = new DateTime();
		
		public string FirstActivationIsoTime
		{
			// Uses a 24-hour clock with milliseconds and no zone suffix; the DateTime is formatted
			// as stored, with no conversion between local time and UTC.
			get { return firstActivationTimestamp.ToString("yyyy-MM-dd HH:mm:ss.fff"); }
		}

		public DateTime FirstActivationTimestamp
		{
			get { return firstActivationTimestamp; }
		}

		internal DateTime lastActivationTimestamp = new DateTime();

		public string LastActivationIsoTime
		{
			get { return lastActivationTimestamp.ToString("yyyy-MM-dd HH:mm:ss.fff"); }
		}

		public DateTime LastActivationTimestamp
		{
			get { return lastActivationTimestamp; }
		}

		internal DateTime deactivationTimestamp = new DateTime();
		
		public string DeactivationIsoTime
		{
			get { return deactivationTimestamp.ToString("yyyy-MM-dd HH:mm:ss.fff"); }
		}

		public DateTime DeactivationTimestamp
		{
			get { return deactivationTimestamp; }
		}

		internal DateTime resetTimestamp = new DateTime();

		public string ResetIsoTime
		{
			get { return resetTimestamp.ToString("yyyy-MM-dd HH:mm:ss.fff"); }
		}

		public DateTime ResetTimestamp
		{
			get { return resetTimestamp; }
		}
		#endregion Timestamps

        #region Constructors
        public Message(string messageId, string[] serviceId, int messageMode, NameValueList attributes, int holdTime)
		{
			MessageId = messageId;
			// The array is stored as given. FullMessageId reads its Length, so it must not be null
			// when that property is used.
			ServiceId = serviceId;
			MessageMode = messageMode;

			// A null attributes argument keeps the empty list from the field initializer, so a new
			// Message never has null Attributes.
			if (attributes != null)
			{
				Attributes = attributes;
			}
			
			HoldTime = holdTime;
			holdTimeLeft = holdTime;
		}
		#endregion Constructors


        #region ICloneable Member

        public object Clone()
        {
            try
            {
                // The copy is shallow: the clone and the original share the ServiceId array and
                // the Attributes list, while ints, strings and timestamps are copied.
                return MemberwiseClone();
            }
            catch (Exception ex)
            {
                // Wraps any failure in a SystemException that keeps only the original message
                // text.
                throw new SystemException(ex.Message);
            }
        }

        #endregion

        public string FullMessageId
        {
            get
            {
                StringBuilder builder = new StringBuilder();

                // Null and empty service ids are skipped. For example, ServiceId {"A", "", "B"}
                // with MessageId "M" gives "A.B.M", and an empty array gives just "M".
                for (int i=0; i<ServiceId.Length; i++)
                {
                    if (ServiceId[i] != null && ServiceId[i] != "")
                    {
                        builder.Append(ServiceId[i]);
                        builder.Append('.');
                    }
                }

                builder.Append(MessageId);

                return builder.ToString();
            }
        }

        public override string ToString()
        {
            return FullMessageId;
        }
    }
}
