/*
 * Carries a native license status: a numeric code, a wide-string message, and the license's
 * location, type and expiry.
 */
using System;
using System.Runtime.InteropServices;

namespace EngineCommon.Licensing
{
	public readonly struct LicenseDetails
	{
		[MarshalAs(UnmanagedType.LPWStr)]
		public readonly string statusText;
		public readonly int statusCode;
		public readonly LicenseInfo license;

		public LicenseDetails(int code, string text, LicenseInfo lic)
		{
			statusText = text;
			statusCode = code;
			license = lic;
		}
	}

	public readonly struct LicenseInfo
	{
		public readonly LicenseLocation	location;
		public readonly LicenseType		type;
		private readonly int			m_expiration;

		public DateTime? expiration
		{
			get
			{
				if (type != LicenseType.TimeLimited)
					return null;
				// m_expiration counts whole days from the Unix epoch in UTC, e.g. 10 gives ten
				// days after it. The multiplication is checked, so extreme day counts throw
				// instead of wrapping.
				TimeSpan days = TimeSpan.FromTicks(checked(TimeSpan.TicksPerDay * m_expiration));
				return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + days;
			}
		}

		public LicenseInfo(LicenseLocation location, LicenseType type, int exp)
		{
			this.location = location;
			this.type = type;
			m_expiration = exp;
		}
	}
}
