/*
 * Assembly-level attribute that keeps a release date as a plain string, never parsed, exposed
 * read-only.
 */
using System;

namespace SelmeZa.Common.Attributes
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ReleaseDateAttribute : Attribute
	{
		public ReleaseDateAttribute(string releaseDate) => ReleaseDate = releaseDate;

		public string ReleaseDate { get; }
	}
}
