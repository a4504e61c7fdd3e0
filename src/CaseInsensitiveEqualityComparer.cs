using System;
using System.Collections;

namespace ZenvoLia {
	/// <summary>
	/// This class represents an IEqualityComparer object that supports
	/// case-insensitive string lookups.
	/// </summary>
	[Serializable]
	internal class CaseInsensitiveEqualityComparer : IEqualityComparer {
		/// <summary>
		/// Both arguments must be strings, because the casts throw InvalidCastException for any
		/// other type.
		/// </summary>
		bool IEqualityComparer.Equals(Object x, Object y) {
			return (((string)x).Equals((string)y, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The hash uses the same ordinal ignore-case rule as Equals, so "abc" and "ABC" get the
		/// same hash code.
		/// </summary>
		int IEqualityComparer.GetHashCode(Object obj) {
			return StringComparer.OrdinalIgnoreCase.GetHashCode((string)obj);
		}
	}
}
