using System;

namespace App.Data {
	internal sealed class CharArrayHelper {
		/// <summary>
		/// Null equals only null. Otherwise the whole array is compared, so padding characters make
		/// the values unequal.
		/// </summary>
		public static bool CharsEqual(Char[] chars, String value) {
			if (chars == null && value == null) { // Both null.
				return true;
			} else if (chars != null && value != null) {
				String charsText = new String(chars);
				return charsText == value;
			} else { // One is null and the other isn't.
				return false;
			}
		}
	}
}
