/*
 * Converts ticket identifiers between a packed integer and "dob-number" text, and compares tickets
 * by the text form only.
 */
using System;

namespace AlohaSatelliteListener.Models
{
	public class TicketId
	{
		public int InternalId { get; private set; }
		public string ExternalId { get; private set; }
		public string DOB { get; private set; }

		public TicketId(string dob, int internalId)
		{
			// The bits above the low 20 hold the business date and the low 20 bits hold the ticket
			// number; for example, 3145773 = (3 << 20) | 45 gives "dob-30045".
			int bizDate = (internalId & ~0xfffff) >> 20;
			int ticketNumber = (internalId & 0xfffff);
			ExternalId = string.Format("{0}-{1}", dob, (bizDate * 10000) + ticketNumber);
			InternalId = internalId;
			DOB = dob;

		}

		public TicketId(string externalId)
		{
			string[] parts = externalId.Split('-');
			int nbr = int.Parse(parts[1]);
			int bizDate = nbr / 10000;
			// Only the last four decimal digits come back as the ticket number, so the conversion
			// round-trips only while that number is below 10000.
			int ticketNumber = (nbr % 10000) & 0xfffff;
			int intId = (bizDate << 20) | ticketNumber;
			ExternalId = externalId;
			InternalId = intId;
			DOB = parts[0];

		}

		public override bool Equals(object obj)
		{
			var ticket = obj as TicketId;
			return ticket != null && ExternalId == ticket.ExternalId;
		}

		public override int GetHashCode()
		{
			return ExternalId.GetHashCode();
		}

		public static bool operator ==(TicketId lhs, TicketId rhs)
		{
			if (ReferenceEquals(lhs, null)) { return ReferenceEquals(rhs, null); }

			return ReferenceEquals(lhs, rhs) || lhs.Equals(rhs);
		}

		public static bool operator !=(TicketId lhs, TicketId rhs)
		{
			return !(lhs == rhs);
		}

		public override string ToString()
		{
			return $"{ExternalId} ({InternalId})";
		}
	}
}
