/// <summary>
/// Holds source-control facts about the build as compile-time constants, reached as nested members
/// such as ThisAssembly.Git.Sha; being const, each value is copied into any assembly that
/// references it.
/// </summary>
class ThisAssembly
{
	// ReSharper disable InconsistentNaming
	public class Git
	{
		public class BaseVersion
		{
			public const string Major = "4";
			public const string Minor = "2";
			public const string Patch = "0";
		}
		public class SemVer
		{
			public const string Major = "4";
			public const string Minor = "2";
			/// <summary>
			/// Unlike BaseVersion.Patch, this matches the Commits count below.
			/// </summary>
			public const string Patch = "122";
			public const string Label = "";
			public const string DashLabel = "";
			public const string Source = "File";
		}
		public const string Branch = "release-4.2.0-sr3";
		public const string Commit = "c09ceeaa";
		public const string Sha = "c09ceeaada9bf496ddbdba22597653ecdf6ab6fc";
		public const string Commits = "122";
		public const string Tag = "release-4.2.0-sr3";
		public const string BaseTag = "release-4.2.0-sr3";
		public const bool IsDirty = false;
		/// <summary>
		/// Same flag as IsDirty, kept as text for string-only uses.
		/// </summary>
		public const string IsDirtyString = "false";
	}
	// ReSharper restore InconsistentNaming
}
