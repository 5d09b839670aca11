using System.Collections.Generic;
using System.Text;

namespace Garvelix.Aviation.Loaders {
	/// <summary>
	/// Support for CSV
	/// </summary>
	public static class Csv {
		/// <summary>
		/// Synthesizes CSV from an array of lines
		/// </summary>
		/// <param name="lines">The array of lines to synthesize</param>
		/// <returns>The CSV</returns>
		public static string CreateCsv(IEnumerable<string[]> lines) {
			// Writes each row with "\r\n" after it, including the last. A null cell becomes an
			// empty cell but keeps its delimiter.
			StringBuilder csvBuilder = new StringBuilder();

			foreach (string[] line in lines) {
				for (int cellIndex = 0; cellIndex < line.Length; cellIndex++) {
					if (line[cellIndex] != null) {
						AppendCsvValue(csvBuilder, line[cellIndex]);
					}

					if (cellIndex < line.Length - 1) {
						csvBuilder.Append(',');
					}
				}

				csvBuilder.Append("\r\n");
			}

			return csvBuilder.ToString();
		}

		private static void AppendCsvValue(StringBuilder text, string value) {
			// A cell is quoted only when it holds a comma, quote or line break; inner quotes are
			// doubled, so a"b becomes "a""b".
			if (value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) != -1) {
				text.Append("\"");

				if (value.IndexOf('"') != -1) {
					text.Append(value.Replace("\"", "\"\""));
				} else {
					text.Append(value);
				}

				text.Append("\"");
			} else {
				text.Append(value);
			}
		}

		/// <summary>
		/// Parses comma-separated CSV, with cells being double-quotable
		/// </summary>
		/// <param name="csv">The CSV</param>
		/// <returns>The list of lines</returns>
		public static IEnumerable<string[]> ParseCsv(string csv) {
			return ParseCsv(csv, ',');
		}

		/// <summary>
		/// Parses comma-separated CSV, with cells being double-quotable
		/// </summary>
		/// <param name="csv">The CSV</param>
		/// <param name="delimiter">The character to delimit fields with</param>
		/// <returns>The list of lines</returns>
		public static IEnumerable<string[]> ParseCsv(string csv, char delimiter) {
			List<string[]> lines = new List<string[]>();

			ParseCsvEx(csv, new ProcessDataDelegate(AddToLines), delimiter, true, new object[] { lines });

			return lines;
		}

		private static void AddToLines(List<string> data, object[] state) {
			List<string[]> lines = (List<string[]>) state[0];

			lines.Add(data.ToArray());
		}

		/// <summary>
		/// The prototype of delegates that are associated with ParseCsvEx.
		/// </summary>
		/// <param name="data">The data to process</param>
		/// <param name="state">User state</param>
		public delegate void ProcessDataDelegate(List<string> data, object[] state);

		/// <summary>
		/// Parses comma-separated CSV, with cells being double-quotable
		/// </summary>
		/// <param name="csv">The CSV</param>
		/// <param name="processData">The callback to process data with</param>
		/// <param name="state">Any user-state that is to be sent to the processData callback</param>
		public static void ParseCsvEx(string csv, ProcessDataDelegate processData, object[] state) {
			ParseCsvEx(csv, processData, ',', true, state);
		}

		/// <summary>
		/// Parses comma-separated CSV, with cells being double-quotable
		/// </summary>
		/// <param name="csv">The CSV</param>
		/// <param name="processData">The callback to process data with</param>
		/// <param name="delimiter">The character to delimit fields with</param>
		/// <param name="acceptQuotes">Whether it's acceptable to have values in quotes</param>
		/// <param name="state">Any user-state that is to be sent to the processData callback</param>
		public static void ParseCsvEx(string csv, ProcessDataDelegate processData, char delimiter, bool acceptQuotes, object[] state) {
			List<string> cells = new List<string>();
			bool thisCellIsOpen = false;
			int position = 0;

			while (position < csv.Length) {
				if (csv[position] == '"' && acceptQuotes) {
					int closingQuotePosition = FindClosingQuotePosition(csv, position + 1);

					if (closingQuotePosition != -1) {
						string value = csv.Substring(position + 1, closingQuotePosition - position - 1).Replace("\"\"", "\"");
						cells.Add(value);
						// Text after a closing quote, up to the next delimiter or line break, is
						// dropped.
						position = csv.IndexOfAny(new char[] { '\r', '\n', delimiter }, closingQuotePosition + 1);

						if (position == -1) {
							// No delimiter or line break after the quoted cell ends the loop.
							position = int.MaxValue;
						}

						thisCellIsOpen = position < csv.Length && csv[position] == delimiter;

						if (thisCellIsOpen) {
							position++;
						}
					} else {
						// A quote that is never closed stops parsing, and the row in progress is
						// not passed to processData.
						return;
					}
				} else if (csv[position] == '\r' || csv[position] == '\n') {
					if (csv[position] == '\r' && csv.Length > position + 1 && csv[position + 1] == '\n') {
						position += 2;
					} else {
						position++;
					}

					// A row ending in a delimiter gets a trailing empty cell; "a,\r\n" gives "a"
					// and "".
					if (thisCellIsOpen) {
						cells.Add(string.Empty);
					}

					processData.Invoke(cells, state);
					cells.Clear();
				} else if (csv[position] == 0) {
					break;
				} else {
					int thisDelimiterPos = csv.IndexOfAny(new char[] { '\r', '\n', delimiter }, position);

					thisCellIsOpen = thisDelimiterPos != -1 && csv[thisDelimiterPos] == delimiter;

					if (thisDelimiterPos == -1) {
						thisDelimiterPos = csv.Length;
					}

					string value = csv.Substring(position, thisDelimiterPos - position);

					cells.Add(value);

					if (thisDelimiterPos == csv.Length) {
						break;
					}

					if (csv[thisDelimiterPos] == '\r' && csv.Length > thisDelimiterPos + 1 && csv[thisDelimiterPos + 1] == '\n') {
						// Stops on the '\n' of "\r\n", so the line-break branch on the next pass
						// sees '\n' alone and ends the row once.
						position = thisDelimiterPos + 1;
					} else if (csv[thisDelimiterPos] == delimiter) {
						position = thisDelimiterPos + 1;
					} else {
						position = thisDelimiterPos;
					}
				}
			}

			// Input ending in a delimiter, such as "a,", still yields its trailing empty cell.
			if (thisCellIsOpen && cells.Count != 0) {
				cells.Add(string.Empty);
			}

			if (cells.Count != 0) {
				processData.Invoke(cells, state);
			}
		}

		/// <summary>
		/// Returns the index of the first single quote at or after start, stepping past doubled
		/// quotes; returns -1 if no such quote exists.
		/// </summary>
		private static int FindClosingQuotePosition(string input, int start) {
			int position = start;

			while (position < input.Length) {
				position = input.IndexOf("\"", position);

				if (position == -1) {
					return -1;
				}

				if (input.Length > position + 1 && input[position + 1] == '"') {
					position += 2;
				} else {
					return position;
				}
			}

			return -1;
		}
	}
}
