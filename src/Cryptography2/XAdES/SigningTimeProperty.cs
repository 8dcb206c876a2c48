/*
 * Represents a signing time as a DateTime plus an offset from UTC. LoadXml keeps the element and
 * parses its text, and after that GetXml returns that same element instead of rendering the value
 * again. Otherwise GetXml builds a new SigningTime element from Format, where an offset of
 * 23:59:59 means none was set and is written as Z.
 */
namespace Cryptography2.XAdES
{
	using System;
	using System.Xml;
	using Cryptography2.PKCS7;
	using Cryptography2.ASN;

	public class SigningTimeProperty : SignedSignatureProperty
	{
		private XmlElement element;
		private string prefix;
		private DateTime value;
		private TimeSpan offset;

		public SigningTimeProperty()
		{
			element = null;
			prefix = string.Empty;
			// 1900-01-01 marks a time that was never set, and Verify rejects it.
			value  = new DateTime(1900, 1, 1);
			offset = new TimeSpan(23, 59, 59);
		}

		public SigningTimeProperty(string prefix, DateTime value)
		{
			element       = null;
			this.prefix   = prefix;
			this.value    = value;
			this.offset   = new TimeSpan(23, 59, 59);
		}

		public SigningTimeProperty(string prefix, DateTime value, TimeSpan offset)
		{
			element       = null;
			this.prefix   = prefix;
			this.value    = value;
			this.offset   = offset;
		}

		public string Prefix
		{
			get
			{
				return this.prefix;
			}
		}

		public override void LoadXml(XmlElement value)
		{
			if(value == null)
			{
				throw new ArgumentNullException();
			}
			this.element = value;
			this.GetValue();
		}

		public override XmlElement GetXml()
		{
			XmlElement newElement;
			if(this.element == null)
			{
				XmlDocument doc = new XmlDocument();
				
				newElement = doc.CreateElement(prefix, "SigningTime", "http://uri.etsi.org/01903/v1.3.2#");
				newElement.InnerText = this.Format();
			}
			else
			{
				newElement = element;
			}
			return newElement;
		}

		private string Format()
		{
            string date    = string.Format("{0:d4}-{1:d2}-{2:d2}", value.Year, value.Month, value.Day);
            string time    = string.Format("{0:d2}:{1:d2}:{2:d2}", value.Hour, value.Minute, value.Second);
            string offset  = "Z";
            if(this.offset != new TimeSpan(23, 59, 59))
            {
                // The sign comes from Hours or Minutes: an offset of -05:30 has Hours -5 and
                // Minutes -30, which gives "-05:30".
                offset = string.Format("{0}{1:d2}:{2:d2}", this.offset.Hours < 0 || this.offset.Minutes < 0 ? "-" : "+", Math.Abs(this.offset.Hours), Math.Abs(this.offset.Minutes));
            }
            return string.Format("{0}T{1}{2}", date, time, offset);
		}

		private void GetValue()
		{
			this.prefix = element.Prefix;
			// Fixed positions assume the text starts as yyyy-MM-ddTHH:mm:ss; shorter text throws
			// from Substring.
			string date = element.FirstChild.InnerText;
			
			int year    = Convert.ToInt32(date.Substring(0, 4));
			int month   = Convert.ToInt32(date.Substring(5, 2));
			int day     = Convert.ToInt32(date.Substring(8, 2));
			int hour    = Convert.ToInt32(date.Substring(11, 2));
			int minutes = Convert.ToInt32(date.Substring(14, 2));
			int seconds = Convert.ToInt32(date.Substring(17, 2));
			// Fractional seconds are dropped by keeping the first 19 characters and appending
			// whatever starts at the first zone character after them.
			int zone    = date.IndexOfAny(new char[] { 'Z', '+', '-' }, 19);		// past a fraction of a second
			date        = date.Substring(0, 19) + (zone < 0 ? string.Empty : date.Substring(zone));
			// Only a signed hh:mm suffix makes the text longer than 20 characters; a trailing Z
			// (length 20) or no zone (length 19) takes the UTC branch.
			if(date.Length > 20)
			{
				// For "...ss-05:30", Substring(19, 3) is "-05", which parses to -5 and sets sign
				// to -1; hours are read from positions 20-21 and minutes from 23-24, giving an
				// offset of -5h -30m.
				int sign    = Convert.ToInt32(date.Substring(19, 3)) < 0 ? -1 : 1;
				int hours   = Convert.ToInt32(date.Substring(20, 2));
				int mins    = Convert.ToInt32(date.Substring(23, 2));
                this.offset = new TimeSpan(sign*hours, sign*mins, 0);

				// Subtracting the offset turns the wall-clock reading into UTC, so 10:00 at +02:00
				// becomes 08:00, although the Kind stays Local.
				this.value = new DateTime(year, month, day, hour, minutes, seconds, DateTimeKind.Local) - this.offset;
			}
			else
			{
                this.offset = new TimeSpan(0, 0, 0);
				this.value  = new DateTime(year, month, day, hour, minutes, seconds, DateTimeKind.Utc);
			}
		}

		public DateTime Value
		{
			get
			{
				return value;
			}
		}

		public TimeSpan Offset
		{
			get
			{
				return offset;
			}
		}

		/// <summary>
		/// Used to (quickly) verify the xml document
		/// </summary>
		/// <param name="expectZulu">whether the offset should be zulu time</param>
		/// <returns>true if pass, false otherwise</returns>
		public bool Verify(bool expectZulu)
		{
			bool nIsValid = true;
			try
			{
				nIsValid = element != null && this.value != new DateTime(1900, 1, 1);
                if(nIsValid)
				{
                    // Zulu text parses to a zero offset, so expectZulu demands exactly zero;
                    // otherwise any non-zero offset passes.
                    nIsValid = expectZulu ? this.offset == new TimeSpan(0,0,0) : this.offset != new TimeSpan(0,0,0);
				}
			}
			catch
			{
				nIsValid = false;
			}		
			return nIsValid;
		}
	}
}
