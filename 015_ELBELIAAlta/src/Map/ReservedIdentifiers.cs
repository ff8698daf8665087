#region Namespaces

using System;

#endregion Namespaces

namespace ELBELIA.Alta.Map
{
	/// <summary>
	/// ReservedIdentifiers
	/// </summary>
	public static class ReservedIdentifiers
	{
		#region Constants

		/// <summary>
		/// The name of the identifier in the trait store where we save the filter identifier
		/// level (the identifierFilter level). Public so that the quick display code can
		/// possibly look up the value to see what it's set at.
		/// </summary>
		public const string IdentifierFilter = "identifierFilter";

		/// <summary>
		///     The name of the identifier in the trait store where we save the nav sequence. Additional
		///     values are stored in the identifier by being appended with a - underscore
		///     after identifier name so that the code knows how to handle sorting the
		///     identifier (ie; Sequence_1, Sequence_2)
		/// </summary>
		public const string NavigationSequence = "NavigationSequence"; // Default done

		/// <summary>
		/// Range or row used for sorting
		/// </summary>
		public const string RangeRow = "RangeRow"; // Default done

		/// <summary>
		/// The name of the identifier in the trait store where we save the std plot id at. You should
		/// calculate this as its a pain to pass this across when you need it. Call the calculate function
		/// in the phyiscal location to get the std plot id and process nicely, default done
		/// </summary>
		public const string StandardPlotId = "StdId";

		#endregion Constants

		#region Fields

		/// <summary>
		/// the identifier for the identifier filter
		/// </summary>
		public static readonly Identifier IdentifierFilterIdentifier = new Identifier(IdentifierFilter, DataType.String)
				{
					DisplayName = Properties.Resource.ReservedIdentifiers_IdentifierFilter_Identifier_Filter,
					SortOrder = 6
				};

		/// <summary>
		/// identifier used for the nav sequence
		/// </summary>
		public static readonly Identifier NavigationSequenceIdentifier = new Identifier(NavigationSequence, DataType.String)
				{
					DisplayName = Properties.Resource.NavigationSequence_Sequence__,
					SortOrder = 5
				};

		/// <summary>
		/// The rang row identifier. Default done. This is used for sorting only in
		/// the database, it is also used for display so that it can display range then row.
		/// </summary>
		public static readonly Identifier RangeRowIdentifier = new Identifier(RangeRow, DataType.String) { DisplayName = Properties.Resource.Range_Row, SortOrder = 1 };

		/// <summary>
		/// The standard plot id identifier
		/// </summary>
		public static readonly Identifier StandardPlotIdIdentifier = new Identifier(StandardPlotId, DataType.String) { DisplayName = Properties.Resource.StandardPlotId_PlotId, SortOrder = 2 };

		#endregion Fields

		#region Public Methods and Operators

		/// <summary>
		/// Determines whether the passed identifier name is reserved
		/// </summary>
		/// <param name="identifierName">Name of the identifier.</param>
		/// <returns>
		/// <c>True</c> if the specified identifier name is reserved; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsReserved(string identifierName)
		{
			// The match is ordinal and case-sensitive, so "stdid" is not treated as reserved.
			return StandardPlotId.Equals(identifierName)
					|| RangeRow.Equals(identifierName)
				   || IdentifierFilter.Equals(identifierName)
				   || NavigationSequence.Equals(identifierName);
		}

		#endregion Public Methods and Operators
	}
}
