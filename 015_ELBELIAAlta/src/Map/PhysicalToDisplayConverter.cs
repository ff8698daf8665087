#region Namespaces

using System;
using System.Collections.Generic;
using System.Globalization;

using ELBELIA.Alta.Exceptions;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;

#endregion Namespaces

namespace ELBELIA.Alta.Map
{
	/// <summary>
	/// Handles the conversion between a physical position that is represented by a range/row (1,1)
	/// to the coordinates that are displayed on the map that start at 100,000 for range value. The
	/// physical position case cannot go above rangesDeep or rowsWide in dimensions. This conversion
	/// also handles conversions for the four row crop types where no empty rows are requird and
	/// the row numbers are doubled
	/// </summary>
	public class PhysicalToDisplayConverter
	{
		#region Data Members

		/// <summary>
		/// This dictionary will store the conversion of Std. Plot Ids to Physical Plot
		/// Positions so that we don't have to keep recalculating it. This list lies
		/// in this class and not the MapInfo because this utilizes the conversions
		/// quite heavily, and memory is cheaper than using a lot of CPU time for
		/// calculations.
		/// </summary>
		private readonly Dictionary<int, PlotPosition> _stdPlotIdToPlotPositionList;

		private int? _plotIdError;

		/// <summary>
		/// A constant string value used when working with the plot displays that have an x in the string
		/// for four row crop types
		/// </summary>
		public const string FillerChar = "x";

		#endregion Data Members

		#region Properties

		/// <summary>
		/// true if the matching convertion is being done on a subplot using the SubMapInfo, false
		/// is the default
		/// </summary>
		public bool InSubPlotMode { get; private set; }

		/// <summary>
		/// if in SubPlotInfo mode, then this is the current SubPlotInfo being used, null
		/// otherwise
		/// </summary>
		public SubMapInfo CurrentSubPlotInfo { get; private set; }

		/// <summary>
		/// the current map being used for calculation
		/// </summary>
		public MapInfo CurrentSelectedMap { get; private set; }

		#endregion Properties

		#region Constructor

		/// <summary>
		/// Necessary inputs for the conversion so that it properly handles the dimension reversal on
		/// those maps
		/// </summary>
		/// <param name="currentMapInfo">the current map being used</param>
		/// <param name="currentSubMapInfo">the current sub map (test block) being used or null if none
		/// is being used</param>
		public PhysicalToDisplayConverter(MapInfo currentMapInfo, SubMapInfo currentSubMapInfo = null)
		{
			_stdPlotIdToPlotPositionList = new Dictionary<int, PlotPosition>();
			CurrentSelectedMap = currentMapInfo;
			if (currentSubMapInfo != null)
			{
				InSubPlotMode = true;
				CurrentSubPlotInfo = currentSubMapInfo;
			}
		}

		#endregion Constructor

		#region Public Methods and Operators

		/// <summary>
		/// Gets a range from a four row string
		/// </summary>
		/// <param name="fourRowString">the four row string in its full form</param>
		/// <returns>only the range out of the four row string values or null if the string isn't
		/// in the right format</returns>
		public static string GetRangeFromFourRowString(string fourRowString)
		{
			if (string.IsNullOrWhiteSpace(fourRowString) || fourRowString.Contains(",") == false)
			{
				return null;
			}

			// Only the first two comma parts are used; any text after a second comma is ignored.
			return fourRowString.Split(',')[0].Trim();
		}

		/// <summary>
		/// Gets a row from a four row string
		/// </summary>
		/// <param name="fourRowString"> the full four row value</param>
		/// <returns>just the row out of the string or null if the string isn't in the right format</returns>
		public static string GetRowFromFourRowString(string fourRowString)
		{
			if (string.IsNullOrWhiteSpace(fourRowString) || fourRowString.Contains(",") == false)
			{
				return null;
			}

			return fourRowString.Split(',')[1].Trim();
		}

		/// <summary>
		/// Calculates the display range and row given the two position values
		/// </summary>
		/// <param name="physicalPosition">the position to calculate</param>
		/// <returns>
		/// A plot position object which holds the range and row values for the physical
		/// position
		/// </returns>
		public PlotPosition CalculateDisplayPosition(PlotPosition physicalPosition)
		{
			return new PlotPosition(
					CalculateDisplayRangePosition(physicalPosition.Range),
					CalculateDisplayRowPosition(physicalPosition.Row)
				);
		}

		/// <summary>
		/// calculates just the range value from a plot position
		/// </summary>
		/// <param name="physicalRange">the physical range position</param>
		/// <returns>the range displayed on the map</returns>
		/// <exception cref="PlotPositionRangeException">if one of the values is outside the bounds of the map</exception>
		public int CalculateDisplayRangePosition(int physicalRange)
		{
			// Without a selected map every display value collapses to 0 rather than throwing, so
			// callers cannot tell a missing map from a real position.
			if (CurrentSelectedMap == null)
			{
				return 0;
			}

			if (physicalRange > CurrentSelectedMap.MapSize.RangesDeep || physicalRange < 1)
			{
				throw new PlotPositionRangeException(Resource.RangeIsOutsideOfTheMap_PhysicalToDisplayConverter_CalculateDisplayRangePosition);
			}

			// Worked example: with a start range of 100000 and a range increment of 10, physical
			// range 3 displays as (3 - 1) * 10 + 100000 = 100020.
			return ((physicalRange - 1) * CurrentSelectedMap.RangeIncrement) + CurrentSelectedMap.StartPlotPosition.Range;
		}

		/// <summary>
		/// calculates the display range given the physical range in string form
		/// </summary>
		/// <param name="physicalRange">the physical range to calculate</param>
		/// <returns>the range value as displayed based on the map</returns>
		/// <exception cref="PlotPositionRangeException">if the number goes outside the bounds of the map</exception>
		public string CalculateDisplayRangePosition(string physicalRange)
		{
			int rangeNumericPosition;
			if (int.TryParse(physicalRange, out rangeNumericPosition) == false)
			{
				throw new PlotPositionRangeException(Resource.InvalidRangeValue);
			}

			return CalculateDisplayRangePosition(rangeNumericPosition).ToString(CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// calculates the position for a four row crop type
		/// </summary>
		/// <param name="physicalRow">the physical row to calculation</param>
		/// <returns>the calculated display round</returns>
		private string CalculateDisplayRowFourRow(string physicalRow)
		{
			int numericPosition;

			// parse to ensure it can be a valid number
			if (int.TryParse(physicalRow, out numericPosition) == false)
			{
				throw new PlotPositionRowException(Resource.RowIsNotInAValidFormat_PhysicalToDisplayConverter_CalculateDisplayRowFourRow);
			}

			int newNumericPosition = CalculateDisplayRowPosition(numericPosition);

			// create the string based on the a row or b row, either adding the character at the end or not
			string retVal = newNumericPosition.ToString(CultureInfo.CurrentCulture);
			// Even physical rows are the second row of a pair and get the filler suffix, which is
			// what tells the pair apart once their numbers match.
			if (numericPosition % 2 == 0)
			{
				retVal += FillerChar;
			}

			return retVal;
		}

		/// <summary>
		/// calculates just the row value from a plot position
		/// </summary>
		/// <param name="physicalRow">the physical row position</param>
		/// <returns>the row displayed on the map</returns>
		/// <exception cref="PlotPositionRowException">if one of the values is outside the bounds of the map</exception>
		public int CalculateDisplayRowPosition(int physicalRow)
		{
			if (CurrentSelectedMap == null)
			{
				return 0;
			}

			if (physicalRow < 1 || physicalRow > CurrentSelectedMap.MapSize.RowsWide)
			{
				throw new PlotPositionRowException(Resource.RowIsOutsideOfTheMap_PhysicalToDisplayConverter_CalculateDisplayRowPosition);
			}

			int rowIncrement = CurrentSelectedMap.RowIncrement;

			if (CurrentSelectedMap.MapType == MapType.FourRow)
			{
				if (physicalRow % 2 == 0)
				{
					physicalRow--;
				}

				// Four-row maps halve the increment and fold each even row onto the odd row before
				// it, so rows 1 and 2 share one display number. Example: start 100000, increment
				// 10, rows 3 and 4 both give (2 * 10) / 2 + 100000 = 100010.
				return (((physicalRow - 1) * rowIncrement) / 2) + CurrentSelectedMap.StartPlotPosition.Row;
			}

			return ((physicalRow - 1) * rowIncrement) + CurrentSelectedMap.StartPlotPosition.Row;
		}

		/// <summary>
		/// calculates the displayed row string based on the physical row number. Pass
		/// in a row of 1, get out 100,000 as the default start
		/// </summary>
		/// <param name="physicalRow">the physical row number</param>
		/// <returns>the display row number</returns>
		/// <exception cref="PlotPositionRowException">if the number goes outside the bounds of the map</exception>
		public string CalculateDisplayRowPosition(string physicalRow)
		{
			if (CurrentSelectedMap.MapType == MapType.FourRow)
			{
				return this.CalculateDisplayRowFourRow(physicalRow);
			}

			int numericPosition;
			if (int.TryParse(physicalRow, out numericPosition) == false)
			{
				throw new PlotPositionRowException(Resource.InvalidRowValue);
			}

			return CalculateDisplayRowPosition(numericPosition).ToString(CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// The display range without the map-bounds check, for a field showing a value while it is typed.
		/// </summary>
		public int CalculateDisplayRangePositionUnchecked(int physicalRange)
			=> CurrentSelectedMap == null ? 0 : ((physicalRange - 1) * CurrentSelectedMap.RangeIncrement) + CurrentSelectedMap.StartPlotPosition.Range;

		/// <summary>
		/// The display row without the map-bounds check; four-row maps fold each even row onto the odd one.
		/// </summary>
		public int CalculateDisplayRowPositionUnchecked(int physicalRow)
		{
			if (CurrentSelectedMap == null)
			{
				return 0;
			}

			if (CurrentSelectedMap.MapType == MapType.FourRow)
			{
				if (physicalRow % 2 == 0)
				{
					physicalRow--;
				}

				return (((physicalRow - 1) * CurrentSelectedMap.RowIncrement) / 2) + CurrentSelectedMap.StartPlotPosition.Row;
			}

			return ((physicalRow - 1) * CurrentSelectedMap.RowIncrement) + CurrentSelectedMap.StartPlotPosition.Row;
		}

		/// <summary>
		/// The physical range, possibly fractional or outside the map, of a display range.
		/// </summary>
		public double CalculatePhysicalRangePositionUnchecked(int displayRange)
			=> (double)(displayRange - CurrentSelectedMap.StartPlotPosition.Range + CurrentSelectedMap.RangeIncrement) / CurrentSelectedMap.RangeIncrement;

		/// <summary>
		/// The physical row, possibly fractional or outside the map, of a display row.
		/// </summary>
		public double CalculatePhysicalRowPositionUnchecked(int displayRow)
			=> (double)(displayRow - CurrentSelectedMap.StartPlotPosition.Row + CurrentSelectedMap.RowIncrement) / CurrentSelectedMap.RowIncrement;

		/// <summary>
		/// Given a display position, determine the physical position based on the conversion values
		/// </summary>
		/// <param name="displayPosition">the display position based on the map</param>
		/// <returns>the physical position</returns>
		public PlotPosition CalculatePhysicalPosition(PlotPosition displayPosition)
		{
			return new PlotPosition(
					CalculatePhysicalRangePosition(displayPosition.Range),
					CalculatePhysicalRowPosition(displayPosition.Row)
				);
		}

		/// <summary>
		/// Calculates the physical row position from the row string
		/// </summary>
		/// <param name="displayRowString">the display string representing the display row</param>
		/// <returns>numeric row number in physical space</returns>
		public int CalculatePhysicalRowPosition(string displayRowString)
		{
			if (displayRowString == string.Empty || displayRowString == null)
			{
				throw new PlotPositionRowException(Resource.InvalidRowValue);
			}

			if (this.CurrentSelectedMap.MapType == MapType.FourRow)
			{
				return this.CalculatePhysicalRowFromFourRowRow(displayRowString);
			}

			int printRow;

			if (int.TryParse(displayRowString, out printRow) == false)
			{
				throw new PlotPositionRowException(Resource.InvalidRowValue);
			}

			return CalculatePhysicalRowPosition(printRow);
		}

		/// <summary>
		/// Calculates the physical row position from a display row, just a number
		/// </summary>
		/// <param name="displayRow">the row in display coordinates</param>
		/// <returns>the physical row in non-displaed space</returns>
		/// <exception cref="DivideByZeroException">divide by zero</exception>
		/// <exception cref="PlotPositionRowException">if the passed row isn't correct</exception>
		public int CalculatePhysicalRowPosition(int displayRow)
		{
			// This guard checks only the row increment; the row division below is what it
			// protects.
			if (this.CurrentSelectedMap.RowIncrement == 0)
			{
				throw new DivideByZeroException(Resource.MapRowIncrementCanNotBeZero);
			}

			// The increment is added back before dividing so the first display row maps to 1, not
			// 0. A quotient with a fraction means the display row falls between grid lines and is
			// rejected as invalid rather than out of bounds.
			double calRow = this.InSubPlotMode
				? (double)(displayRow - CurrentSubPlotInfo.StartPlotPosition.Row + CurrentSelectedMap.RowIncrement) / CurrentSelectedMap.RowIncrement
				: (double)(displayRow - CurrentSelectedMap.StartPlotPosition.Row + CurrentSelectedMap.RowIncrement) / CurrentSelectedMap.RowIncrement;

			if (IsInteger(calRow))
			{
				if (calRow <= CurrentSelectedMap.MapSize.RowsWide && calRow > 0)
				{
					return (int)calRow;
				}

				throw new PlotPositionRowException(Resource.RowIsOutOfBounds);
			}

			throw new PlotPositionRowException(Resource.InvalidRowValue);
		}

		private int CalculatePhysicalRowFromFourRowRow(string displayRowString)
		{
			// Find the X (filler) character and parse out the integer portion
			string lowerRowString = displayRowString.ToLowerInvariant().Replace(PhysicalToDisplayConverter.FillerChar, string.Empty);
			// True when an x was removed, which marks the filler (second) row of a pair; the name
			// reads the other way round.
			bool isNotFillerType = lowerRowString.Length < displayRowString.Length;
			int printRow;
			if (int.TryParse(lowerRowString, out printRow) == false)
			{
				throw new PlotPositionRowException(Resource.InvalidRowValue);
			}
			else
			{
				if (isNotFillerType)
				{
					// Note what displayRow is doubled, and then correct for the first two rows of non-fillers
					printRow = (((printRow - CurrentSelectedMap.StartPlotPosition.Row
						+ CurrentSelectedMap.RowIncrement)) * 2) / CurrentSelectedMap.RowIncrement;
				}

				// For the "standard" rows take the doubled printrow and correct for the first
				// non-filler row
				else
				{
					// Plain rows map to the odd row. Example: start 100000, increment 10, display
					// 100010 gives 4 - 1 = 3.
					printRow = (((printRow - CurrentSelectedMap.StartPlotPosition.Row
						+ CurrentSelectedMap.RowIncrement)) * 2) / CurrentSelectedMap.RowIncrement - 1;
				}

				// Integer division here drops fractions silently, unlike the non-four-row path.
				if (printRow > CurrentSelectedMap.MapSize.RowsWide || printRow < 1)
				{
					throw new PlotPositionRowException(Resource.RowIsOutOfBounds);
				}

				return printRow;
			}
		}

		/// <summary>
		/// calculates the physical range position from a display range
		/// </summary>
		/// <param name="displayRange">the display range</param>
		/// <returns>the physical range position (10,000) to (RANGE_OF_MAP, 1)</returns>
		/// <exception cref="DivideByZeroException">divide by zero</exception>
		/// <exception cref="PlotPositionRangeException">if the range isn't correct</exception>
		public int CalculatePhysicalRangePosition(int displayRange)
		{
			// This tests the row increment although the division below uses the range increment,
			// so a zero range increment is not caught here.
			if (CurrentSelectedMap.RowIncrement == 0)
			{
				throw new DivideByZeroException(Resource.MapRowIncrementCanNotBeZero);
			}

			// In subplot mode the offset comes from the sub map's start, while the increment and
			// the bounds still come from the whole map.
			double calRange = this.InSubPlotMode ?
				(double)(displayRange - CurrentSubPlotInfo.StartPlotPosition.Range + CurrentSelectedMap.RangeIncrement) / CurrentSelectedMap.RangeIncrement :
				(double)(displayRange - CurrentSelectedMap.StartPlotPosition.Range + CurrentSelectedMap.RangeIncrement) / CurrentSelectedMap.RangeIncrement;

			if (IsInteger(calRange))
			{
				if (calRange <= CurrentSelectedMap.MapSize.RangesDeep && calRange > 0)
				{
					return (int)calRange;
				}

				throw new PlotPositionRangeException(Resource.RangeIsOutOfBounds);
			}

			throw new PlotPositionRangeException(Resource.InvalidRangeValue);
		}

		/// <summary>
		/// calculates the physical range position based on the display range. Use this if
		/// the string will contain the AB information or the x character
		/// </summary>
		/// <param name="displayRange">teh string representation of the display range</param>
		/// <returns>the physical range position</returns>
		/// <exception cref="PlotPositionRangeException">if null range given</exception>
		public int CalculatePhysicalRangePosition(string displayRange)
		{
			int rangeDisplayNumber;
			if (displayRange == null || int.TryParse(displayRange, out rangeDisplayNumber) == false)
			{
				throw new PlotPositionRangeException(Resource.DisplayRangeIsNotARecognizedValue);
			}

			return this.CalculatePhysicalRangePosition(rangeDisplayNumber);
		}

		/// <summary>
		/// determines if the value is an integer
		/// </summary>
		/// <param name="value">the value to check</param>
		/// <returns>true if an integer, false otherwise</returns>
		private static bool IsInteger(double value)
		{
			return value % 1 == 0;
		}

		/// <summary>
		/// finds the physical position from a string that contains the row, comma,
		/// range, and maybe the x character
		/// </summary>
		/// <param name="position">the physical position</param>
		/// <returns>the plot position representing the physical position</returns>
		public PlotPosition FourRowCalculatePhysical(string position)
		{
			bool isAType = false;
			// Only digits, one comma and an optional trailing x are accepted, so spaces or a sign
			// fail here before any parse.
			string pattern = @"^\d+,\d+x?$";
			if (!System.Text.RegularExpressions.Regex.IsMatch(position, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
			{
				throw new PlotPositionException(Resource.PlotPositionIsNotARecognizedPosition);
			}

			string[] parsedPosition = position.Split(',');

			if (parsedPosition[1].IndexOf('x') != -1)
			{
				isAType = true;
				parsedPosition[1] = parsedPosition[1].Trim('x');
			}

			int numRange;
			if (int.TryParse(parsedPosition[0], out numRange) == false)
			{
				throw new PlotPositionRangeException(Resource.InvalidRangeValue);
			}

			int numRow;
			if (int.TryParse(parsedPosition[1], out numRow) == false)
			{
				throw new PlotPositionRowException(Resource.InvalidRowValue);
			}

			if (isAType)
			{
				// Note what displayRow is doubled, and then correct for the first two rows of non-fillers
				numRow = ((numRow - CurrentSelectedMap.StartPlotPosition.Row + CurrentSelectedMap.RowIncrement) * 2) / CurrentSelectedMap.RowIncrement;
			}

			// For the "standard" rows take the doubled printrow and correct for the first non-filler row
			else
			{
				numRow = ((numRow - CurrentSelectedMap.StartPlotPosition.Row + CurrentSelectedMap.RowIncrement) * 2) / CurrentSelectedMap.RowIncrement - 1;
			}

			// Integer division truncates, so a range between grid lines is accepted and rounds
			// down.
			numRange = (numRange - CurrentSelectedMap.StartPlotPosition.Range + CurrentSelectedMap.RangeIncrement) / CurrentSelectedMap.RangeIncrement;

			return new PlotPosition(numRange, numRow);
		}

		/// <summary>
		/// Calculates the physical position of a trait from the standard plot id
		/// </summary>
		/// <remarks>
		/// The version for random/zigzag maps
		/// </remarks>
		/// <param name="standardPlotId">the standard plot id of the plot</param>
		/// <returns>the physical position of the plot</returns>
		public PlotPosition CalculatePhysicalPosition(int standardPlotId)
		{
			// Check to see if we have already calculated it and returned it
			if (_stdPlotIdToPlotPositionList.ContainsKey(standardPlotId))
			{
				return _stdPlotIdToPlotPositionList[standardPlotId];
			}

			// Calculate the plot number (in plots per rep order)
			int plotNumber = ((standardPlotId % CurrentSelectedMap.RepIncrement) / CurrentSelectedMap.PlotIncrement);

			// Calculate the rep we are in by removing the plot offset and dividing by the rep increment
			int rep = (standardPlotId - (plotNumber * CurrentSelectedMap.PlotIncrement)) / CurrentSelectedMap.RepIncrement;

			// Counts the plots ahead of this one in serpentine order, used to guess which range or
			// row holds the id before searching.
			int plotsInPrevReps = (CurrentSelectedMap.PlotsPerRep * rep) - (CurrentSelectedMap.PlotsPerRep - plotNumber);

			// Set the position at 1,1 to start
			PlotPosition plotPosition = new PlotPosition(1, 1);

			/* Here's what we do:
			 * We have a given plot id. 101 for example. Earlier we calculated what rep we are in
			 * as well as the plotNumber (3rd rep, 1st plot). We find all the reps prior to the rep
			 * we are in:
			 *
			 * ie;
			 * 1       | 1          | 2
			 * 2		 | 11		    | 12
			 * 3, rep 1| 21, plot 1| 22   <-- rep two
			 *
			 * We divide the number of plots prior (20 in this case) to us by the total number
			 * of rows or ranges (4x3 map).
			 * The result (example = 4) is stored in rangeOrRow variable. We then attempt
			 * to find our standard plot id in that range/row, then in the neighbouring ones,
			 * and finally in the rest of the map.
			 */
			switch (CurrentSelectedMap.PatternDirection)
			{
				case PatternDirection.Horizontal:
					switch (this.CurrentSelectedMap.LayoutPattern)
					{
						case LayoutPattern.Serpentine:
						case LayoutPattern.RowColumn:
							// Ceiling division: the estimated range is the one holding the last
							// plot before this one, so the search starts near the answer instead
							// of at range 1.
							int rangeOrRow = plotsInPrevReps / CurrentSelectedMap.MapSize.RowsWide;
							if ((plotsInPrevReps % CurrentSelectedMap.MapSize.RowsWide) != 0)
							{
								rangeOrRow++;
							}

							// Find the position in the range
							if (FindPlotPositionInRange(standardPlotId, rangeOrRow, ref plotPosition) == false)
							{
								// Otherwise, step one range up/down on either side of this range until we find it.
								if (rangeOrRow >= 1 && rangeOrRow < CurrentSelectedMap.MapSize.RangesDeep)
								{
									rangeOrRow++;
									if (FindPlotPositionInRange(standardPlotId, rangeOrRow, ref plotPosition) == false)
									{
										if (rangeOrRow == 2)
										{
											rangeOrRow++;
										}
										else
										{
											rangeOrRow -= 2;
										}

										if (FindPlotPositionInRange(standardPlotId, rangeOrRow, ref plotPosition) == false)
										{
											if (rangeOrRow == 1)
											{
												rangeOrRow += 3;
												bool foundPlotPosition = false;
												// The bound includes the last range, so that range
												// is also scanned in this loop.
												while (foundPlotPosition == false && rangeOrRow <= CurrentSelectedMap.MapSize.RangesDeep)
												{
													foundPlotPosition = FindPlotPositionInRange(standardPlotId, rangeOrRow, ref plotPosition);
													rangeOrRow++;
												}

												if (foundPlotPosition == false)
												{
													// Should be out of bounds and we haven't found it.
													throw new PositionNotFoundException(Resource.StandardPlotIdNotFoundInMap);
												}
											}
											else
											{
												int tempRange = rangeOrRow;
												// The wider scan starts past the ranges already
												// tried and skips the one just before tempRange,
												// since the neighbours were checked above.
												rangeOrRow = tempRange == 3 ? 4 : 1;
												bool foundPlotPosition = false;
												while (foundPlotPosition == false && rangeOrRow <= CurrentSelectedMap.MapSize.RangesDeep)
												{
													foundPlotPosition = FindPlotPositionInRange(standardPlotId, rangeOrRow, ref plotPosition);

													if ((rangeOrRow + 1) == tempRange)
													{
														rangeOrRow += 2;
													}
													else
													{
														rangeOrRow++;
													}
												}

												if (foundPlotPosition == false)
												{
													// Should be out of bounds and we haven't found it.
													throw new PositionNotFoundException(Resource.StandardPlotIdNotFoundInMap);
												}
											}
										}
									}
								}
								else
								{
									rangeOrRow--;
									if (FindPlotPositionInRange(standardPlotId, rangeOrRow, ref plotPosition) == false)
									{
										rangeOrRow--;

										bool foundPlotPosition = false;
										while (foundPlotPosition == false && rangeOrRow >= 1)
										{
											foundPlotPosition = FindPlotPositionInRange(standardPlotId, rangeOrRow, ref plotPosition);

											if (foundPlotPosition == false)
											{
												rangeOrRow--;
											}
										}

										if (foundPlotPosition == false)
										{
											// Should be out of bounds and we haven't found it.
											throw new PositionNotFoundException(Resource.StandardPlotIdNotFoundInMap);
										}
									}
								}
							}

							break;
					}

					break;
				case PatternDirection.Vertical:
					switch (this.CurrentSelectedMap.LayoutPattern)
					{
						case LayoutPattern.Serpentine:
						case LayoutPattern.RowColumn:
							int row = plotsInPrevReps / CurrentSelectedMap.MapSize.RangesDeep;
							if ((plotsInPrevReps % CurrentSelectedMap.MapSize.RangesDeep) != 0)
							{
								row++;
							}

							// Find the position in the range
							if (FindPlotPositionInRow(standardPlotId, row, ref plotPosition) == false)
							{
								// Otherwise, step one row up/down on either side of this range until we find it.
								if (row >= 1 && row < CurrentSelectedMap.MapSize.RowsWide)
								{
									row++;
									if (FindPlotPositionInRow(standardPlotId, row, ref plotPosition) == false)
									{
										if (row == 2)
										{
											row++;
										}
										else
										{
											row -= 2;
										}

										if (FindPlotPositionInRow(standardPlotId, row, ref plotPosition) == false)
										{
											if (row == 1)
											{
												row += 3;
												bool foundPlotPosition = false;
												while (foundPlotPosition == false && row <= CurrentSelectedMap.MapSize.RowsWide)
												{
													foundPlotPosition = FindPlotPositionInRow(standardPlotId, row, ref plotPosition);
													row++;
												}

												if (foundPlotPosition == false)
												{
													// Should be out of bounds and we haven't found it.
													throw new PositionNotFoundException(Resource.StandardPlotIdNotFoundInMap);
												}
											}
											else
											{
												int tempRow = row;
												row = tempRow == 3 ? 4 : 1;
												bool foundPlotPosition = false;
												// As in the range branch, this bound uses
												// less-than-or-equal, so the last row is scanned.
												while (foundPlotPosition == false && row <= CurrentSelectedMap.MapSize.RowsWide)
												{
													foundPlotPosition = FindPlotPositionInRow(standardPlotId, row, ref plotPosition);

													if ((row + 1) == tempRow)
													{
														row += 2;
													}
													else
													{
														row++;
													}
												}

												if (foundPlotPosition == false)
												{
													// Should be out of bounds and we haven't found it.
													throw new PositionNotFoundException(Resource.StandardPlotIdNotFoundInMap);
												}
											}
										}
									}
								}
								else
								{
									row--;
									if (FindPlotPositionInRow(standardPlotId, row, ref plotPosition) == false)
									{
										row--;

										bool foundPlotPosition = false;
										while (foundPlotPosition == false && row >= 1)
										{
											foundPlotPosition = FindPlotPositionInRow(standardPlotId, row, ref plotPosition);

											if (foundPlotPosition == false)
											{
												row--;
											}
										}

										if (foundPlotPosition == false)
										{
											// Should be out of bounds and we haven't found it.
											throw new PositionNotFoundException(Resource.StandardPlotIdNotFoundInMap);
										}
									}
								}
							}

							break;
					}

					break;
			}

			// Layout patterns other than Serpentine and RowColumn fall through and return position
			// 1,1 without searching.
			return plotPosition;
		}

		/// <summary>
		/// CalculateStandardPlotId
		/// </summary>
		/// <param name="plotPosition">PlotPosition</param>
		/// <returns>StdPlotId</returns>
		public int CalculateStandardPlotId(PlotPosition plotPosition)
		{
			// The layout steps through the map one plot at a time
			const int plotStep = 1;

			// Adjust the plot id be starting at plot 0 instead of 1
			int stdPlotIdZeroBase = 0;

			switch (CurrentSelectedMap.LayoutPattern)
			{
				// Algorithm for map layout patterns that are combinations of horizontal or
				// vertical, and have a start location of bottom left.
				case LayoutPattern.RowColumn:
				{
					switch (CurrentSelectedMap.PatternDirection)
					{
						case PatternDirection.Horizontal:
						{
							// Because plotStep is 1, the division and modulo on it leave the range
							// index unchanged; the id is rows-before plus row, 1-based.
							stdPlotIdZeroBase = (CurrentSelectedMap.MapSize.RowsWide * ((plotPosition.Range - 1) / plotStep)) + (plotPosition.Row - 1) +
							                    ((plotPosition.Range - 1) % plotStep) + 1;
							break;
						}

						case PatternDirection.Vertical:
						{
							stdPlotIdZeroBase = (CurrentSelectedMap.MapSize.RangesDeep * ((plotPosition.Row - 1) / plotStep)) +
							                    (plotPosition.Range - 1) + ((plotPosition.Row - 1) % plotStep) + 1;
							break;
						}
					}

					break;
				}

				case LayoutPattern.Serpentine:
				{
					switch (CurrentSelectedMap.PatternDirection)
					{
						case PatternDirection.Horizontal:
						{
							// Odd-indexed ranges run backwards in serpentine order, so the row is
							// counted from the far edge. Example: with 4 rows wide, range 2 row 1
							// gives 4 + (4 - 1) + 1 = 8.
							if (((plotPosition.Range - 1) % 2) == 1)
							{
								// Here we specifically want to do integer division (don't just change to double division expecting a floor call to truncate, it doesn't work)
								stdPlotIdZeroBase = (CurrentSelectedMap.MapSize.RowsWide * ((plotPosition.Range - 1) / plotStep)) +
								                    (CurrentSelectedMap.MapSize.RowsWide - plotPosition.Row) + ((plotPosition.Range - 1) % plotStep) + 1;
							}
							else
							{
								// Here we specifically want to do integer division (don't just change to double division expecting a floor call to truncate, it doesn't work)
								stdPlotIdZeroBase = (CurrentSelectedMap.MapSize.RowsWide * ((plotPosition.Range - 1) / plotStep)) +
								                    (plotPosition.Row - 1) + ((plotPosition.Range - 1) % plotStep) + 1;
							}

							break;
						}

						case PatternDirection.Vertical:
						{
							if (((plotPosition.Row - 1) % 2) == 1)
							{
								// Here we specifically want to do integer division (don't just change to double division expecting a floor call to truncate, it doesn't work)
								stdPlotIdZeroBase = (CurrentSelectedMap.MapSize.RangesDeep * ((plotPosition.Row - 1) / plotStep)) +
								                    (CurrentSelectedMap.MapSize.RangesDeep - plotPosition.Range) + ((plotPosition.Row - 1) % plotStep) + 1;
							}
							else
							{
								// Here we specifically want to do integer division (don't just change to double division expecting a floor call to truncate, it doesn't work)
								stdPlotIdZeroBase = (CurrentSelectedMap.MapSize.RangesDeep * ((plotPosition.Row - 1) / plotStep)) +
								                    (plotPosition.Range - 1) + ((plotPosition.Row - 1) % plotStep) + 1;
							}

							break;
						}
					}

					break;
				}
			}

			// Take that plot id and calculate what plot number we're in within the rep, all of the zeroes
			// actually become 1's.
			long repNumber = CurrentSelectedMap.StartingPlotIdentifier / CurrentSelectedMap.RepIncrement;
			long startingPlotNumber = (CurrentSelectedMap.StartingPlotIdentifier % CurrentSelectedMap.RepIncrement);
			// Ceiling division gives the 1-based rep that holds this plot. Example: 12 plots per
			// rep and zero-based id 13 gives rep 2, plot 1 in that rep.
			long repsDeep = (stdPlotIdZeroBase + (CurrentSelectedMap.PlotsPerRep - 1)) / CurrentSelectedMap.PlotsPerRep;
			long plotNumberInRep = stdPlotIdZeroBase - ((repsDeep - 1) * CurrentSelectedMap.PlotsPerRep);
			int stdPlotIdZeroBaseOneRuleApplied = (int)((repsDeep + repNumber - 1) * CurrentSelectedMap.RepIncrement) +
			                                      (int)((startingPlotNumber + plotNumberInRep - 1) * CurrentSelectedMap.PlotIncrement);

			// The offset is fixed by the 1,1 plot so that position always yields
			// StartingPlotIdentifier. It is computed once per converter and never reset, so the
			// converter must not be reused after the map's settings change.
			if (this._plotIdError == null)
			{
				if (plotPosition.Range == 1 && plotPosition.Row == 1)
				{
					this._plotIdError = stdPlotIdZeroBaseOneRuleApplied - CurrentSelectedMap.StartingPlotIdentifier;
				}
				else
				{
					// This recursive call sets _plotIdError as a side effect; the value is needed
					// on the line after it.
					this.CalculateStandardPlotId(new PlotPosition(1, 1));
				}
			}

			return stdPlotIdZeroBaseOneRuleApplied - this._plotIdError.Value;
		}

		/// <summary>
		/// Given a range in the form of (1 - Range), finds the position on the map with a standard plot id equal to the given plot id and returns it
		/// </summary>
		/// <param name="standardPlotId">The standard plot id to locate</param>
		/// <param name="range">The range (or row) to look for it in</param>
		/// <param name="foundPlotPosition">Returns the plot position found</param>
		/// <returns>True if found, false if not</returns>
		private bool FindPlotPositionInRange(int standardPlotId, int range, ref PlotPosition foundPlotPosition)
		{
			// Search the range sequentially
			for (var row = 1; row <= CurrentSelectedMap.MapSize.RowsWide; row++)
			{
				var plotPositionToCheck = new PlotPosition(range, row);
				var stdPlotIdToCheck = CalculateStandardPlotId(plotPositionToCheck);

				// Whether or not the plot has been found, whatever we're looking for, update the calculated plot
				// id to position map with any new plot position to standard plot id conversions. It's faster to store it off
				// than to calculate it twice in the future, even if it isn't needed.
				try
				{
					// Adding first lets every id seen during a scan serve later lookups; a
					// duplicate id keeps the position that was stored first.
					_stdPlotIdToPlotPositionList.Add(stdPlotIdToCheck, plotPositionToCheck);
				}
				catch (ArgumentException) { } // The key already exists

				if (stdPlotIdToCheck == standardPlotId)
				{
					foundPlotPosition = plotPositionToCheck;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Given a range in the form of (1 - RangesDeep), finds the position on the map with a standard plot id equal to the given plot id and returns it
		/// </summary>
		/// <param name="standardPlotId">The standard plot id to locate</param>
		/// <param name="row">The range (or row) to look for it in</param>
		/// <param name="foundPlotPosition">Returns the plot position found</param>
		/// <returns>True if found, false if not</returns>
		private bool FindPlotPositionInRow(int standardPlotId, int row, ref PlotPosition foundPlotPosition)
		{
			// Search the range sequentially
			for (var range = 1; range <= CurrentSelectedMap.MapSize.RangesDeep; range++)
			{
				var plotPositionToCheck = new PlotPosition(range, row);
				var stdPlotIdToCheck = CalculateStandardPlotId(plotPositionToCheck);

				// Whether or not the plot has been found, whatever we're looking for, update the calculated plot
				// id to position map with any new plot position to standard plot id conversions. It's faster to store it off
				// than to calculate it twice in the future, even if it isn't needed.
				try
				{
					_stdPlotIdToPlotPositionList.Add(stdPlotIdToCheck, plotPositionToCheck);
				}
				catch (ArgumentException) { } // The key already exists

				if (stdPlotIdToCheck == standardPlotId)
				{
					foundPlotPosition = plotPositionToCheck;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Given a plot position, will calculate the display position and return a formatted string for use in the map presenter.
		/// </summary>
		/// <param name="plotPosition">The plot position to get the display position for</param>
		/// <returns>A display position formatted string based on the currently selected map</returns>
		public string CalculateDisplayStringPosition(PlotPosition plotPosition)
		{
			var displayPosition = CalculateDisplayPosition(plotPosition);

			// Check if we need to append an "x"
			if (CurrentSelectedMap.MapType == MapType.FourRow && (plotPosition.Row % 2) == 0)
			{
				// Adding a string to the position calls PlotPosition's own ToString, so the x goes
				// after its whole formatted text.
				return displayPosition + "x";
			}

			return displayPosition.ToString();
		}

		/// <summary>
		/// determines if the string is a filler value by checking if the ending character is
		/// an x.
		/// </summary>
		/// <param name="displayRow">a four row string</param>
		/// <returns>true if this is a filler row, false otherwise</returns>
		public static bool IsFiller(string displayRow)
		{
			// must be lower case to begin
			displayRow = displayRow.ToLowerInvariant();

			// find the x character
			var indexOfFiller = displayRow.IndexOf("x", StringComparison.Ordinal);

			// the index must be greater than 0 and it must be the last character in the string
			if (indexOfFiller > 0 && indexOfFiller == displayRow.Length - 1)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// trims the filler character if this is a filler row
		/// </summary>
		/// <param name="column">the column to trim</param>
		/// <returns>the trimmed column</returns>
		public static string TrimFillerChar(string column)
		{
			if (IsFiller(column))
			{
				// Replace removes every x, not only the trailing one that the check relies on.
				column = column.Replace(PhysicalToDisplayConverter.FillerChar, string.Empty);
			}

			return column;
		}

		#endregion Public Methods and Operators
	}
}
