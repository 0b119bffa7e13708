/*
 * Merges track metadata from an ordered list of LibraryTrackItem sources, and is itself a
 * LibraryTrackItem. Each public Resolve method asks the sources in array order and returns the
 * first value that passes a field-specific test, or a fixed default when none does. The per-field
 * selectors and tests are static delegates, built the first time each Resolve method runs and then
 * shared by all instances. The order of the sources array sets priority, so earlier sources win
 * over later ones.
 */
using Common.Core;
using WelteVio.Media;

namespace App.Data {
	/// <summary>
	/// Because it derives from LibraryTrackItem, a ResolverNode can also be passed as a source to
	/// another ResolverNode.
	/// </summary>
	internal sealed class ResolverNode : LibraryTrackItem {
		private long id;
		/// <summary>
		/// These static delegate caches stay null until the matching Resolve method first runs, and
		/// are then reused by every instance.
		/// </summary>
		private static Func<bool, string> selectNotNullAndNotEmpty;
		private static Func<string, LibraryTrackItem> selectTitle;
		private static Func<string, LibraryTrackItem> selectArtist;
		private static Func<string, LibraryTrackItem> selectAlbum;
		private static Func<string, LibraryTrackItem> selectGenre;
		private static Func<string, LibraryTrackItem> selectComment;
		private static Func<string, LibraryTrackItem> selectComposer;
		private static Func<string, LibraryTrackItem> selectLyrics;
		private static Func<string, LibraryTrackItem> selectAlbumArtist;
		private static Func<string, LibraryTrackItem> selectPerformer;
		private static Func<string, LibraryTrackItem> selectCopyright;
		private static Func<string, LibraryTrackItem> selectGrouping;
		private static Func<int, LibraryTrackItem> selectTrackNumber;
		private static Func<bool, int> selectGreaterThanZero;
		private static Func<bool, LibraryTrackItem> selectIsCompilation;
		private static Func<bool, bool> selectIsTrue;
		private static Func<TracksSectionType, LibraryTrackItem> selectSectionType;
		private static Func<bool, TracksSectionType> selectKnownSectionType;
		private static Func<string, LibraryTrackItem> selectFilePath;
		private static Func<long, LibraryTrackItem> selectDuration;
		private static Func<bool, long> selectLongGreaterThanZero;
		private static Func<System.DateTime, LibraryTrackItem> selectReleaseDate;
		private static Func<bool, System.DateTime> selectAfter2001;
		/// <summary>
		/// An empty array as the starting value means a null params argument leaves zero sources,
		/// so every Resolve method returns its default.
		/// </summary>
		private LibraryTrackItem[] sources = new LibraryTrackItem[0];
		/// <summary>
		/// The caller's array is stored by reference, not copied, so later changes the caller makes
		/// to it are seen here. Its entries must not be null, because the read helpers call methods
		/// on each one.
		/// </summary>
		public ResolverNode (long id, params LibraryTrackItem[] sources) {
			this.id = id;
			if ( sources != null ) {
				this.sources = sources;
			}
		}
		public long NodeId () {
			return id;
		}
		/// <summary>
		/// Scans the sources in order, reading one value from each with the selector, and stops at
		/// the first value the predicate accepts, so later sources are not read at all. For
		/// example, if source A's title is "" and source B's is "Song", A fails the test and "Song"
		/// is returned. If nothing passes, including when there are no sources, the default is
		/// returned.
		/// </summary>
		private T ApplyOrFallback<T> ( Func<T, LibraryTrackItem> selector, T defaultValue, Func<bool, T> predicate ) {
			T result = defaultValue;
			for ( int num = 0; num < sources.Length; num++ ) {
				T val = selector (sources [num]);
				if ( predicate (val) ) {
					result = val;
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// String fields count as missing when null or empty, and the fallback is null, so callers
		/// must handle a null result.
		/// </summary>
		private string ApplyOrFallback ( Func<string, LibraryTrackItem> selector ) {
			string defaultValue = null;
			if ( selectNotNullAndNotEmpty == null ) {
				selectNotNullAndNotEmpty = new Func<bool, string> (isNotNullOrEmpty);
			}
			return ApplyOrFallback<string> (selector, defaultValue, selectNotNullAndNotEmpty);
		}
		public string ResolveTitle () {
			if ( selectTitle == null ) {
				selectTitle = new Func<string, LibraryTrackItem> (readTitle);
			}
			return ApplyOrFallback (selectTitle);
		}
		public string ResolveArtist () {
			if ( selectArtist == null ) {
				selectArtist = new Func<string, LibraryTrackItem> (readArtist);
			}
			return ApplyOrFallback (selectArtist);
		}
		public string ResolveAlbum () {
			if ( selectAlbum == null ) {
				selectAlbum = new Func<string, LibraryTrackItem> (readAlbum);
			}
			return ApplyOrFallback (selectAlbum);
		}
		public string ResolveGenre () {
			if ( selectGenre == null ) {
				selectGenre = new Func<string, LibraryTrackItem> (readGenre);
			}
			return ApplyOrFallback (selectGenre);
		}
		public string ResolveComment () {
			if ( selectComment == null ) {
				selectComment = new Func<string, LibraryTrackItem> (readComment);
			}
			return ApplyOrFallback (selectComment);
		}
		public string ResolveComposer () {
			if ( selectComposer == null ) {
				selectComposer = new Func<string, LibraryTrackItem> (readComposer);
			}
			return ApplyOrFallback (selectComposer);
		}
		public string ResolveLyrics () {
			if ( selectLyrics == null ) {
				selectLyrics = new Func<string, LibraryTrackItem> (readLyrics);
			}
			return ApplyOrFallback (selectLyrics);
		}
		public string ResolveAlbumArtist () {
			if ( selectAlbumArtist == null ) {
				selectAlbumArtist = new Func<string, LibraryTrackItem> (readAlbumArtist);
			}
			return ApplyOrFallback (selectAlbumArtist);
		}
		public string ResolvePerformer () {
			if ( selectPerformer == null ) {
				selectPerformer = new Func<string, LibraryTrackItem> (readPerformer);
			}
			return ApplyOrFallback (selectPerformer);
		}
		public string ResolveCopyright () {
			if ( selectCopyright == null ) {
				selectCopyright = new Func<string, LibraryTrackItem> (readCopyright);
			}
			return ApplyOrFallback (selectCopyright);
		}
		public string ResolveGrouping () {
			if ( selectGrouping == null ) {
				selectGrouping = new Func<string, LibraryTrackItem> (readGrouping);
			}
			return ApplyOrFallback (selectGrouping);
		}
		/// <summary>
		/// Zero and negative track numbers are treated as missing. If every source gives 0 or less,
		/// the result is 0.
		/// </summary>
		public int ResolveTrackNumber () {
			if ( selectTrackNumber == null ) {
				selectTrackNumber = new Func<int, LibraryTrackItem> (readTrackNumber);
			}
			Func<int, LibraryTrackItem> selector = selectTrackNumber;
			int defaultValue = 0;
			if ( selectGreaterThanZero == null ) {
				selectGreaterThanZero = new Func<bool, int> (isGreaterThanZero);
			}
			return ApplyOrFallback<int> (selector, defaultValue, selectGreaterThanZero);
		}
		/// <summary>
		/// Only true passes the test, so the result is true when any source reports a compilation,
		/// and false otherwise.
		/// </summary>
		public bool ResolveIsCompilation () {
			if ( selectIsCompilation == null ) {
				selectIsCompilation = new Func<bool, LibraryTrackItem> (readIsCompilation);
			}
			Func<bool, LibraryTrackItem> selector = selectIsCompilation;
			bool defaultValue = false;
			if ( selectIsTrue == null ) {
				selectIsTrue = new Func<bool, bool> (isTrue);
			}
			return ApplyOrFallback<bool> (selector, defaultValue, selectIsTrue);
		}
		/// <summary>
		/// Sources reporting Unknown are skipped. If all do, the result is
		/// default(TracksSectionType), the enum's zero value.
		/// </summary>
		public TracksSectionType ResolveSectionType () {
			if ( selectSectionType == null ) {
				selectSectionType = new Func<TracksSectionType, LibraryTrackItem> (readSectionType);
			}
			Func<TracksSectionType, LibraryTrackItem> selector = selectSectionType;
			// The fallback comes from default(TracksSectionType), not from an explicit member.
			TracksSectionType defaultValue = default (TracksSectionType);
			if ( selectKnownSectionType == null ) {
				selectKnownSectionType = new Func<bool, TracksSectionType> (isKnownSectionType);
			}
			return ApplyOrFallback<TracksSectionType> (selector, defaultValue, selectKnownSectionType);
		}
		public string ResolveFilePath () {
			if ( selectFilePath == null ) {
				selectFilePath = new Func<string, LibraryTrackItem> (readFilePath);
			}
			return ApplyOrFallback (selectFilePath);
		}
		/// <summary>
		/// A duration of 0 or less counts as missing, and 0 is returned when no source has a
		/// positive one.
		/// </summary>
		public long ResolveDuration () {
			if ( selectDuration == null ) {
				selectDuration = new Func<long, LibraryTrackItem> (readDuration);
			}
			Func<long, LibraryTrackItem> selector = selectDuration;
			long defaultValue = 0L;
			if ( selectLongGreaterThanZero == null ) {
				selectLongGreaterThanZero = new Func<bool, long> (isLongGreaterThanZero);
			}
			return ApplyOrFallback<long> (selector, defaultValue, selectLongGreaterThanZero);
		}
		/// <summary>
		/// The fallback is 1 January 2001, and a date passes only if its year is after 2001. Any
		/// date in 2001 or earlier, such as 2001-06-01 or 1999-03-10, is therefore skipped like a
		/// missing value. When every source is skipped, 2001-01-01 is returned.
		/// </summary>
		public System.DateTime ResolveReleaseDate () {
			if ( selectReleaseDate == null ) {
				selectReleaseDate = new Func<System.DateTime, LibraryTrackItem> (readReleaseDate);
			}
			Func<System.DateTime, LibraryTrackItem> selector = selectReleaseDate;
			System.DateTime defaultValue = new System.DateTime (2001, 1, 1);
			if ( selectAfter2001 == null ) {
				selectAfter2001 = new Func<bool, System.DateTime> (isAfter2001);
			}
			return ApplyOrFallback<System.DateTime> (selector, defaultValue, selectAfter2001);
		}
		private static bool isNotNullOrEmpty ( string item ) {
			return !string.IsNullOrEmpty (item);
		}
		/// <summary>
		/// Each read helper only forwards to the same-named method on one source. They are static
		/// so the cached delegates need no instance.
		/// </summary>
		private static string readTitle ( LibraryTrackItem source ) {
			return source.ResolveTitle ();
		}
		private static string readArtist ( LibraryTrackItem source ) {
			return source.ResolveArtist ();
		}
		private static string readAlbum ( LibraryTrackItem source ) {
			return source.ResolveAlbum ();
		}
		private static string readGenre ( LibraryTrackItem source ) {
			return source.ResolveGenre ();
		}
		private static string readComment ( LibraryTrackItem source ) {
			return source.ResolveComment ();
		}
		private static string readComposer ( LibraryTrackItem source ) {
			return source.ResolveComposer ();
		}
		private static string readLyrics ( LibraryTrackItem source ) {
			return source.ResolveLyrics ();
		}
		private static string readAlbumArtist ( LibraryTrackItem source ) {
			return source.ResolveAlbumArtist ();
		}
		private static string readPerformer ( LibraryTrackItem source ) {
			return source.ResolvePerformer ();
		}
		private static string readCopyright ( LibraryTrackItem source ) {
			return source.ResolveCopyright ();
		}
		private static string readGrouping ( LibraryTrackItem source ) {
			return source.ResolveGrouping ();
		}
		private static int readTrackNumber ( LibraryTrackItem source ) {
			return source.ResolveTrackNumber ();
		}
		/// <summary>
		/// Strictly greater, so 0 fails.
		/// </summary>
		private static bool isGreaterThanZero ( int item ) {
			return item > 0;
		}
		private static bool readIsCompilation ( LibraryTrackItem source ) {
			return source.ResolveIsCompilation ();
		}
		private static bool isTrue ( bool item ) {
			return item;
		}
		private static TracksSectionType readSectionType ( LibraryTrackItem source ) {
			return source.ResolveSectionType ();
		}
		/// <summary>
		/// Unknown is the only value rejected. Every other member of TracksSectionType, including
		/// the zero value, passes.
		/// </summary>
		private static bool isKnownSectionType ( TracksSectionType item ) {
			return item != TracksSectionType.Unknown;
		}
		private static string readFilePath ( LibraryTrackItem source ) {
			return source.ResolveFilePath ();
		}
		private static long readDuration ( LibraryTrackItem source ) {
			return source.ResolveDuration ();
		}
		private static bool isLongGreaterThanZero ( long item ) {
			return item > 0L;
		}
		private static System.DateTime readReleaseDate ( LibraryTrackItem source ) {
			return source.ResolveReleaseDate ();
		}
		/// <summary>
		/// Only the year is compared, so the month and day never matter. 2002-01-01 passes and
		/// 2001-12-31 fails.
		/// </summary>
		private static bool isAfter2001 ( System.DateTime item ) {
			return item.Year > 2001;
		}
	}
}
