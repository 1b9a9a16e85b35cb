/*
 * Builds a table of sensor readings from a list of plot entries and writes it out as
 * separator-delimited text. Either constructor collects the plot entries, with entry 0 serving
 * only as a placeholder, and then calls FillExporterDataArrays. That method lays out nine header
 * rows and merges every sensor's sample times into one time-ordered sequence of rows, one row per
 * sample time. Rows go into fixed-size two-dimensional blocks; when a block fills, a new one is
 * started and the headers are repeated at its top. ExportDataArraysToFile then walks the blocks in
 * order, writes each filled row as one text line and closes the writer it is given.
 */
using System;
using System.Collections.Generic;
using DataNetBase.Defintions;
using DataNetBase.Sensors;
using DataNetBase.Devices;
using DataNetBase.Settings;

namespace DataNetBase
{
	/// <summary>
	/// A utility class used to packet the data in a way that is easily imported into Microsoft Excel.
	/// </summary>
	/// <remarks>
	/// You do not need to use this class, all of its functionality in integrated into the base library
	/// and its sub classes.
	/// </remarks>
	[System.ComponentModel.Browsable(false)]
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class DataExporter
	{
		/// <summary>
		/// In bar-graph mode each row has one combined date-time column and no comment column;
		/// otherwise it has separate date and time columns.
		/// </summary>
		private bool BarGraphMode;
		/// <summary>
		/// Entry 0 is never read for data; sensor entries start at index 1, so at least two entries
		/// are needed for any output.
		/// </summary>
		private List<PlotInformation> PlotInfoArray;

		/// <summary>
		/// Each block is MaximumExcelRows rows by NumberOfColumns columns; blocks before the last
		/// are completely full, and the last is filled up to LastRowIndex.
		/// </summary>
		public List<object[,]> ExporterDataArrays;

		// An array of strings to processed later
		private object[][] HeadersStringArray;

		// The index of the ExcelDataArray part that is currently being filled
		public int NumberOfParts;

		// The last empty row of the ExcelDataArray
		private int LastRowIndex;

		/// <summary>
		/// Set by FillExporterDataArrays; every header row and data row has this many cells.
		/// </summary>
		public int NumberOfColumns;

		/// <summary>
		/// When a block reaches this many rows, filling moves on to a new block.
		/// </summary>
		private static readonly int MaximumExcelRows = 65535;

		/// <summary>
		/// Looks only at the block currently being filled; after a block split it is still true
		/// because the headers are copied in at once.
		/// </summary>
		public bool hasRows()
		{
			return LastRowIndex > 0;
		}

		/// <summary>
		/// Set only when every sensor entry shares one logger; when set, that logger's extra export
		/// rows are written above the headers of the first block.
		/// </summary>
		private GenericLogger LoggerInfo = null;

		/// <summary>
		/// The constructor take the SensorInformation Array that represents the 
		/// information needed to recreate an Excel plot.
		/// </summary>
		public DataExporter(bool BarGraphMode, List<PlotInformation> PlotInfoArray)
		{
			this.BarGraphMode = BarGraphMode;
			this.PlotInfoArray = PlotInfoArray;

			// Zeroed counters mean that an early return from filling leaves hasRows false.
			NumberOfColumns = NumberOfParts = LastRowIndex = 0;

			if (PlotInfoArray != null)
			{
				// To provide compatibility with Report.cs
				LoggerInfo = PlotInfoArray[0].LoggerInfo;

				// if different logger instance then use normal logger format.
				for (int i = 1; i < PlotInfoArray.Count; i++)
					if (i == 1)
					{
						// Entry 1's logger replaces entry 0's, so the placeholder's logger only
						// survives when there is no sensor entry.
						LoggerInfo = PlotInfoArray[i].LoggerInfo;
					}
					else
					if ((PlotInfoArray[i] != null) && (PlotInfoArray[i].LoggerInfo != null) && (LoggerInfo != PlotInfoArray[i].LoggerInfo))
					{
						// When two entries have different loggers, no single logger's extra rows
						// apply, so none are written.
						LoggerInfo = null;
						break;
					}
			}

			// Filling happens inside the constructor, so the object is ready to export as soon as
			// it exists.
			FillExporterDataArrays(System.Globalization.CultureInfo.CurrentCulture);
		}

		public DataExporter(GenericLogger LoggerInfo, SerializableList<SensorInformation> SensorInfoList, bool useDecimalFormat)
		{
			this.LoggerInfo = LoggerInfo;
			BarGraphMode = false;
			NumberOfColumns = NumberOfParts = LastRowIndex = 0;

			PlotInfoArray = new List<PlotInformation>();
			// This is the placeholder entry 0, which carries no sensor.
			PlotInformation aPlotInfo = new PlotInformation(0);
			PlotInfoArray.Add(aPlotInfo);

			foreach (SensorInformation sensorInfo in SensorInfoList)
			{
				// Sensors that are null or have no sample times get no entry and therefore no
				// columns.
				if ((sensorInfo != null) && (sensorInfo.SampleTimeArray != null) && (sensorInfo.SampleTimeArray.Count > 0))
				{
					aPlotInfo = new PlotInformation(0);

					aPlotInfo.LoggerInfo = LoggerInfo;

					aPlotInfo.SensorInfo = sensorInfo;

					PlotInfoArray.Add(aPlotInfo);
				}
			}

			// With both flags set, numbers are formatted with the German culture, so 21.5 becomes
			// "21,5"; dates still use the current culture.
			if (useDecimalFormat && SettingsFile.BaseSettings.ZallanexVersion)
				FillExporterDataArrays(System.Globalization.CultureInfo.GetCultureInfo("de-DE"));
			else
				FillExporterDataArrays(System.Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Appends each given row to the current block at LastRowIndex, copying NumberOfColumns
		/// cells per row, so each row must have at least that many cells. It never starts a new
		/// block itself.
		/// </summary>
		private void AddToCopyExporterDataArrays(object[][] StringArrays)
		{
			if (StringArrays == null)
				return;

			for (int i = 0; i < StringArrays.Length; i++)
			{
				for (int j = 0; j < NumberOfColumns; j++)
					ExporterDataArrays[NumberOfParts][LastRowIndex, j] = StringArrays[i][j];

				LastRowIndex++;
			}
		}

		/// <summary>
		/// Rebuilds all blocks from PlotInfoArray; decimalFormat applies only to sensor values and
		/// threshold values.
		/// </summary>
		private void FillExporterDataArrays(System.Globalization.CultureInfo decimalFormat)
		{
			int j, SensorDataIndex;

			try
			{
				// With fewer than two entries there are no sensors, so nothing is built and
				// ExportDataArraysToFile has nothing to write.
				if (PlotInfoArray == null || PlotInfoArray.Count < 2)
				{
					return;
				}

				bool addCommentColumn = false;

				// This is the column after the last sensor's value and alarm pair in the
				// date-and-time layout; with two sensors (Count 3) it is 2 + 2*2 = 6.
				int commentColumn = 2 + 2 * (PlotInfoArray.Count - 1);

				// The comment column is used only when entry 1's logger has time stamps enabled
				// and every other sensor entry has the same logger, compared with !=.
				if (PlotInfoArray[1].LoggerInfo.TimeStampEnabled)
				{
					addCommentColumn = true;
					for (j = 2; j < PlotInfoArray.Count; j++)
					{
						if (PlotInfoArray[1].LoggerInfo != PlotInfoArray[j].LoggerInfo)
							addCommentColumn = false;
					}
				}

				if (BarGraphMode)
				{
					// With two sensors, bar mode gives 3*2 = 6 columns, with pairs starting at
					// column 1. The other layout gives 3*2+1 = 7 columns, or 8 with comments, with
					// pairs starting at column 2.
					NumberOfColumns = PlotInfoArray.Count * 2;
					SensorDataIndex = 1;
				}
				else
				{
					NumberOfColumns = PlotInfoArray.Count * 2 + 1;
					if (addCommentColumn)
						NumberOfColumns++;
					SensorDataIndex = 2;
				}

				// Reset so that each fill starts from a fresh first block.
				ExporterDataArrays = new List<Object[,]>();

				NumberOfParts = 0;
				LastRowIndex = 0;

				// Find the Earliest sample time
				DateTime EarliestTime = DateTime.MaxValue;
				// Each sensor contributes the first and last element of its processed times, so
				// those lists are taken to be in ascending order.
				DateTime LatestTime = DateTime.MinValue;

				// Declare the header strings
				HeadersStringArray = new Object[9][];

				// Declare the Dynamic Array
				Object[,] ExcelDataArray = new Object[MaximumExcelRows, NumberOfColumns];
				// ExcelDataArray always refers to the block at index NumberOfParts, which is also
				// where AddToCopyExporterDataArrays writes.
				ExporterDataArrays.Add(ExcelDataArray);

				for (int m = 0; m < HeadersStringArray.Length; m++)
					HeadersStringArray[m] = new Object[NumberOfColumns];

				// Create index array for visted times
				int[] TimeIndexArray = new int[PlotInfoArray.Count];
				// TimeIndexArray[j] is the position of sensor j's next unwritten sample; slot 0
				// belongs to the placeholder and is never used.
				TimeIndexArray[0] = 0;

				// Each sensor fills its value column in header rows 0 to 6 and labels its value
				// and alarm columns in row 8; row 7 stays empty, which leaves a blank line above
				// the column headings.
				for (j = 1; j < PlotInfoArray.Count; j++)
				{
					TimeIndexArray[j] = 0;

					// Declare aliases
					PlotInformation aPlotInformation = PlotInfoArray[j];
					SensorInformation aSensorInformer = aPlotInformation.SensorInfo;
					HeadersStringArray[0][SensorDataIndex] = aPlotInformation.LoggerInfo.Comment;
					HeadersStringArray[1][SensorDataIndex] = aPlotInformation.LoggerInfo.SerialNumber.ToString();
					HeadersStringArray[2][SensorDataIndex] = aSensorInformer.SensorName;

					// A threshold row shows a value only when that limit is active. Temperature
					// sensors show it in Fahrenheit when the settings are not in Celsius mode.
					if (aSensorInformer.ActiveLowAlarm)
					{
						if (aSensorInformer.IsTemperatureSensor() && !SettingsFile.BaseSettings.CelsiusMode)
							HeadersStringArray[3][SensorDataIndex] = TemperatureConverter.CelsiusToFahrenheit(aSensorInformer.LowAlarmValue).ToString(aSensorInformer.FormatString, decimalFormat);
						else
							HeadersStringArray[3][SensorDataIndex] = aSensorInformer.LowAlarmValue.ToString(aSensorInformer.FormatString, decimalFormat);
					}
					else
						HeadersStringArray[3][SensorDataIndex] = "";

					if (aSensorInformer.ActiveLowWarning)
					{
						if (aSensorInformer.IsTemperatureSensor() && !SettingsFile.BaseSettings.CelsiusMode)
							HeadersStringArray[4][SensorDataIndex] = TemperatureConverter.CelsiusToFahrenheit(aSensorInformer.LowWarningValue).ToString(aSensorInformer.FormatString, decimalFormat);
						else
							HeadersStringArray[4][SensorDataIndex] = aSensorInformer.LowWarningValue.ToString(aSensorInformer.FormatString, decimalFormat);
					}
					else
						HeadersStringArray[4][SensorDataIndex] = "";

					if (aSensorInformer.ActiveHighWarning)
					{
						if (aSensorInformer.IsTemperatureSensor() && !SettingsFile.BaseSettings.CelsiusMode)
							HeadersStringArray[5][SensorDataIndex] = TemperatureConverter.CelsiusToFahrenheit(aSensorInformer.HighWarningValue).ToString(aSensorInformer.FormatString, decimalFormat);
						else
							HeadersStringArray[5][SensorDataIndex] = aSensorInformer.HighWarningValue.ToString(aSensorInformer.FormatString, decimalFormat);
					}
					else
						HeadersStringArray[5][SensorDataIndex] = "";

					if (aSensorInformer.ActiveHighAlarm)
					{
						if (aSensorInformer.IsTemperatureSensor() && !SettingsFile.BaseSettings.CelsiusMode)
							HeadersStringArray[6][SensorDataIndex] = TemperatureConverter.CelsiusToFahrenheit(aSensorInformer.HighAlarmValue).ToString(aSensorInformer.FormatString, decimalFormat);
						else
						{
							// For contact and external alarm output sensors, the high alarm is
							// shown as one of two text labels, chosen by whether the value is 0.
							if ((aSensorInformer.SensorType == SensorTypeEnum.Contact)
								|| (aSensorInformer.SensorType == SensorTypeEnum.ExternalAlarmOutputNormallyClose)
								|| (aSensorInformer.SensorType == SensorTypeEnum.ExternalAlarmOutputNormallyOpen))
							{
								if (aSensorInformer.HighAlarmValue == 0)
									HeadersStringArray[6][SensorDataIndex] = SettingsFile.BaseSettings.GetString("MSG427");
								else
									HeadersStringArray[6][SensorDataIndex] = SettingsFile.BaseSettings.GetString("MSG072");
							}
							else
								HeadersStringArray[6][SensorDataIndex] = aSensorInformer.HighAlarmValue.ToString(aSensorInformer.FormatString, decimalFormat);
						}
					}
					else
						HeadersStringArray[6][SensorDataIndex] = "";

					HeadersStringArray[8][SensorDataIndex] = aSensorInformer.SensorName;
					// These steps move past this sensor's value and alarm columns to the next
					// pair.
					SensorDataIndex++;
					HeadersStringArray[8][SensorDataIndex] = SettingsFile.BaseSettings.GetString("MSG484");
					SensorDataIndex++;

					if (aSensorInformer.ProcessedSampleTimeArray != null && aSensorInformer.ProcessedSampleTimeArray.Count > 0)
					{
						if (aSensorInformer.ProcessedSampleTimeArray[0] < EarliestTime)
							EarliestTime = aSensorInformer.ProcessedSampleTimeArray[0];
						if (aSensorInformer.ProcessedSampleTimeArray[aSensorInformer.ProcessedSampleTimeArray.Count - 1] > LatestTime)
							LatestTime = aSensorInformer.ProcessedSampleTimeArray[aSensorInformer.ProcessedSampleTimeArray.Count - 1];
					}
				}

				// No sensor had any processed time, so there are no rows to build; the list is set
				// to null and ExportDataArraysToFile writes nothing.
				if (EarliestTime == DateTime.MaxValue) // Has not been updated since still and MaxValue
				{
					ExporterDataArrays = null;
					return;
				}

				// Column 0 holds the labels for the header rows.
				HeadersStringArray[0][0] = SettingsFile.BaseSettings.GetString("MSG124");
				HeadersStringArray[1][0] = SettingsFile.BaseSettings.GetString("MSG716");
				HeadersStringArray[2][0] = SettingsFile.BaseSettings.GetString("MSG068");
				HeadersStringArray[3][0] = SettingsFile.BaseSettings.GetString("MSG362");
				HeadersStringArray[4][0] = SettingsFile.BaseSettings.GetString("MSG449");
				HeadersStringArray[5][0] = SettingsFile.BaseSettings.GetString("MSG448");
				HeadersStringArray[6][0] = SettingsFile.BaseSettings.GetString("MSG364");

				if (BarGraphMode)
				{
					HeadersStringArray[8][0] = SettingsFile.BaseSettings.GetString("MSG717");
				}
				else
				{
					HeadersStringArray[8][0] = SettingsFile.BaseSettings.GetString("MSG718");
					HeadersStringArray[8][1] = SettingsFile.BaseSettings.GetString("MSG496");
					if (addCommentColumn)
						HeadersStringArray[8][commentColumn] = SettingsFile.BaseSettings.GetString("MSG1889");
				}

				if (LoggerInfo != null)
				{
					// The shared logger's extra rows go above the headers and appear only in the
					// first block.
					AddToCopyExporterDataArrays(LoggerInfo.ExtraDataExporterInfo(NumberOfColumns));
				}

				AddToCopyExporterDataArrays(HeadersStringArray);

				DateTime CurrentRowTime;
				DateTime NextRowTime = EarliestTime;

				// Each pass writes one row for CurrentRowTime, and NextRowTime becomes the
				// earliest time still pending on any sensor. For example, sensor A at 10:00 and
				// 10:05 and sensor B at 10:00 and 10:02 give rows for 10:00 (both sensors), 10:02
				// (B only) and 10:05 (A only). The loop ends when no sensor has data left, because
				// NextRowTime then stays DateTime.MaxValue. A time repeated within one sensor
				// gives a repeated row.
				for (CurrentRowTime = EarliestTime;
					CurrentRowTime <= LatestTime;
					CurrentRowTime = NextRowTime)
				{
					// MaxValue stands for "nothing pending" until some sensor offers an earlier
					// time.
					NextRowTime = DateTime.MaxValue;

					// Set the date time cell and set the current data column index for the
					// plotInfo loop below
					if (BarGraphMode)
					{
						SensorDataIndex = 1;
						// Dates use the current culture even when numbers use another one.
						ExcelDataArray[LastRowIndex, 0] = CurrentRowTime.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern);
					}
					else
					{
						ExcelDataArray[LastRowIndex, 0] = CurrentRowTime.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
						ExcelDataArray[LastRowIndex, 1] = CurrentRowTime.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern);
						SensorDataIndex = 2;
					}

					for (j = 1; j < PlotInfoArray.Count; j++)
					{
						PlotInformation aPlotInformation = PlotInfoArray[j];
						SensorInformation aSensorInformer = aPlotInformation.SensorInfo;

						// If there is data left to be read for this sensor...
						if (aSensorInformer.ProcessedSampleTimeArray != null && TimeIndexArray[j] < aSensorInformer.ProcessedSampleTimeArray.Count)
						{
							// ...AND it's sample time is equal to the current time
							if (aSensorInformer.ProcessedSampleTimeArray[TimeIndexArray[j]] == CurrentRowTime)
							{
								if (addCommentColumn && !BarGraphMode)
								{
									// The comment comes from the time stamp whose time exactly
									// matches this row. A match without text gets a fallback
									// label, and no match leaves the cell empty. This runs for
									// each sensor, so a later sensor's match overwrites an earlier
									// sensor's comment in the same row.
									int index = aSensorInformer.TimeStampArray.FindIndex(tmpAnnotatedTimeStamp => tmpAnnotatedTimeStamp.Time == CurrentRowTime);

									if (index >= 0)
									{
										if (aSensorInformer.TimeStampArray[index].Comment != null)
											ExcelDataArray[LastRowIndex, commentColumn] = aSensorInformer.TimeStampArray[index].Comment;
										else
											ExcelDataArray[LastRowIndex, commentColumn] = SettingsFile.BaseSettings.GetString("MSG1890");
									}
								}

								// SampleValueArray is read at the same position as
								// ProcessedSampleTimeArray, so the two lists must line up index
								// for index.
								float sensorValue = aSensorInformer.SampleValueArray[TimeIndexArray[j]];


								// Add to the Excel Data
								if (aSensorInformer.IsTemperatureSensor() && !SettingsFile.BaseSettings.CelsiusMode)
									ExcelDataArray[LastRowIndex, SensorDataIndex] =

										TemperatureConverter.CelsiusToFahrenheit(sensorValue).ToString(aSensorInformer.FormatString, decimalFormat);
								else
								{
									// Values of contact-type sensors appear as one of two text
									// labels: one for 0 and one for any other value.
									if ((aSensorInformer.SensorType == SensorTypeEnum.Contact)
										|| (aSensorInformer.SensorType == SensorTypeEnum.ExternalAlarmOutputNormallyClose)
										|| (aSensorInformer.SensorType == SensorTypeEnum.ExternalAlarmOutputNormallyOpen))
									{
										if (sensorValue == 0)
											ExcelDataArray[LastRowIndex, SensorDataIndex] = SettingsFile.BaseSettings.GetString("MSG427");
										else
											ExcelDataArray[LastRowIndex, SensorDataIndex] = SettingsFile.BaseSettings.GetString("MSG072");
									}
									else
										ExcelDataArray[LastRowIndex, SensorDataIndex] = sensorValue.ToString(aSensorInformer.FormatString, decimalFormat);
								}
								// When a sensor has no sample at this row, only its value cell is
								// set to empty text and its alarm cell stays null.
								ExcelDataArray[LastRowIndex, SensorDataIndex + 1] = aSensorInformer.GetAlarmString(sensorValue);

								// Incriment this sensor's time array index
								TimeIndexArray[j]++;
							}
							else // This sensor is not on the timeline right now
								ExcelDataArray[LastRowIndex, SensorDataIndex] = "";

							// If there is still more data left and this data is eariler, swap the times
							if (TimeIndexArray[j] < aSensorInformer.ProcessedSampleTimeArray.Count)
								if (NextRowTime > aSensorInformer.ProcessedSampleTimeArray[TimeIndexArray[j]])
									NextRowTime = aSensorInformer.ProcessedSampleTimeArray[TimeIndexArray[j]];
						}
						// No data left for this sensor
						else
							ExcelDataArray[LastRowIndex, SensorDataIndex] = "";

						// Increment the column index
						SensorDataIndex += 2;
					}

					LastRowIndex++;

					// When the block is full, a new block starts and the headers are copied in, so
					// each block reads as a stand-alone table; the logger's extra rows are not
					// repeated.
					if (LastRowIndex >= MaximumExcelRows)
					{
						NumberOfParts++;

						LastRowIndex = 0;
						ExcelDataArray = new Object[MaximumExcelRows, NumberOfColumns];
						ExporterDataArrays.Add(ExcelDataArray);
						AddToCopyExporterDataArrays(HeadersStringArray);
					}
				}
			}
			catch (Exception Ex)
			{
				// The error is shown in a message box and also rethrown wrapped, so callers still
				// see the failure and the constructor call fails.
				System.Windows.Forms.MessageBox.Show("Export2Excel Error\n" + Ex.Message, SettingsFile.BaseSettings.ProductName);
				throw new Exception("on FillExporterDataArrays()", Ex);
			}
		}

		/// <summary>
		/// Writes each filled row as one line, with every cell followed by the separator, so each
		/// line ends with a trailing separator. Null cells become empty text in the concatenation.
		/// If there are no blocks or no writer, the method returns at once without closing
		/// anything.
		/// </summary>
		public void ExportDataArraysToFile(System.IO.StreamWriter ExportFile)
		{
			int RowIndex = 0;
			int i = 0;
			if (ExporterDataArrays == null)
				return;
			if (ExportFile == null)
				return;

			i = 1;
			try
			{
				i = 2;
				String listSeparator;
				// The separator is ";" when ZallanexVersion is set. Otherwise it is "," if
				// regional settings are to be ignored, and else the current thread culture's list
				// separator.
				if (DataNetBase.Settings.SettingsFile.BaseSettings.ZallanexVersion)
					listSeparator = ";";
				else
					if (SettingsFile.BaseSettings.IgnoreRegionalSettingsWhenExportingToCSV)
					listSeparator = ",";
				else
					listSeparator = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;

				string Row;

				i = 3;
				// Blocks before the last are written in full; with NumberOfParts 1 and
				// LastRowIndex 100, the method writes 65535 rows and then 100.
				for (int SectionIndex = 0; SectionIndex <= NumberOfParts; SectionIndex++)
				{
					i = 4;
					if (NumberOfParts == SectionIndex)
						RowIndex = LastRowIndex;
					else
						RowIndex = MaximumExcelRows;

					i = 5;
					for (int row = 0; row < RowIndex; row++)
					{
						i = 6;
						Row = "";

						for (int col = 0; col < NumberOfColumns; col++)
						{
							i = 7;
							Row += ExporterDataArrays[SectionIndex][row, col] + listSeparator;

							i = 8;
						}
						i = 9;

						ExportFile.WriteLine(Row);

						i = 10;
					}
					i = 11;
				}

				ExportFile.Close();
				// Clearing the local reference keeps the finally block from closing the writer a
				// second time.
				ExportFile = null;
			}
			catch (Exception Ex)
			{
				throw new Exception("on ExportDataArraysToFile", Ex);
			}
			finally
			{
				// The writer is still non-null here only when an exception skipped the close
				// above.
				if (ExportFile != null)
				{
					ExportFile.Close();
				}
			}
		}
	}
}
