using System;
using System.IO;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Logic.Projects.V1;
using System.Collections.Generic;
using Sumo.Support.Logging;
using Sumo.Support.Conversion;
using System.Windows.Forms;

namespace Sumo.GUI.Charts.Timecharts {
	///<summary>
	///Saves timeline data in a binary file
	///</summary>
	class SimpleBinaryTimeChartSerializer : ITimeChartSerializer {
		///<summary>File header for a X axis (x values only)</summary>
		const byte Header_X = 0;
		///<summary>File header for an Y axis (y values, referenced to the last written X header)</summary>
		const byte Header_Y = 2;

		/// <summary>
		/// Counters of X and Y blocks written or read so far; a Y block refers to its X block by
		/// this index, so they restart at zero for each save or load.
		/// </summary>
		int _xLine, _yLine;
		/// <summary>
		/// Scratch buffer for reads; 1024 bytes holds at most 128 doubles, which is why reads are
		/// chunked by maxlen.
		/// </summary>
		byte[] _buffer = new byte[1024];

		void WriteDouble(FileStream fs, double d) {
			byte[] dbuf = BitConverter.GetBytes(d);
			fs.Write(dbuf, 0, dbuf.Length);
		}

		void WriteInt(FileStream fs, int d) {
			byte[] dbuf = BitConverter.GetBytes(d);
			fs.Write(dbuf, 0, dbuf.Length);
		}

		///<summary>
		///Saves the X axis data to file
		///</summary>
		///<param name="fs">File to write to</param>
		///<param name="tl">Time line to get the data from</param>
		///<param name="count">The length of the XAxle</param>
		///<returns>The index of the XAxle</returns>
		int SaveXLine(FileStream fs, TimeLine tl, out int count) {
			fs.WriteByte(Header_X);
			count = 0;

			//count the total length
			var curr = tl.Points.start;
			// The point list is walked once to count it, because the count must be written before
			// the values.
			while (curr != null) {
				count++;
				curr = curr.next;
			}

			// Block layout: header byte, 4-byte count, then count doubles of 8 bytes each in
			// BitConverter byte order.
			WriteInt(fs, count);
			curr = tl.Points.start;
			for (int i = 0; i < count; i++) {
				if (curr != null) {
					WriteDouble(fs, curr.value.X);
					curr = curr.next;
				} else {
					// Padding that keeps the block exactly count doubles long, so the reader's
					// offsets stay aligned.
					WriteDouble(fs, 0.0);
				}
			}

			return _xLine++;
		}

		///<summary>
		///Saves the Y axis data to file
		///</summary>
		///<param name="fs">File to write to</param>
		///<param name="tl">Time line to get the data from</param>
		///<param name="xIndex">The index of the correcsponding X axis</param>
		///<param name="count">The length of the XAxle</param>
		///<returns>The index of the YAxle</returns>
		int SaveYLine(FileStream fs, TimeLine tl, int xIndex, int count) {
			// A Y block has no own length; its value count comes from the referenced X block, e.g.
			// X index 1 with 50 points gives 4+50*8 bytes after the header.
			fs.WriteByte(Header_Y);
			WriteInt(fs, xIndex);

			var curr = tl.Points.start;
			// Pads with zeros when this line has fewer points than the shared X block, and stops
			// at count when it has more.
			for (int i = 0; i < count; i++) {
				if (curr != null) {
					WriteDouble(fs, curr.value.Y);
					curr = curr.next;
				} else {
					WriteDouble(fs, 0.0);
				}
			}

			return _yLine++;
		}

		///<inheritdoc/>
		public void Save(CustomCharts.TimeChart chart, BasicProject project, string filename, bool saveAllX = false) {
			// Indices written into Y blocks start from zero in every file.
			_xLine = _yLine = 0;
			int prevXindex = -1;
			int prevXcount = 0;
			FileStream fs = new FileStream(filename, FileMode.Create);
			foreach (var tl in chart.TimeLines) {
				// Without saveAllX, simulated lines share the first simulated line's X block,
				// which assumes they have the same X values and point count.
				if (tl.Reference != null && !saveAllX) {
					if (prevXindex < 0) {
						prevXindex = SaveXLine(fs, tl, out prevXcount);
					}
					// Y blocks are written in TimeLines order; Load maps them back to lines by
					// that order alone.
					SaveYLine(fs, tl, prevXindex, prevXcount);
				} else {
					int xaxleindex, xcount;
					xaxleindex = SaveXLine(fs, tl, out xcount);
					SaveYLine(fs, tl, xaxleindex, xcount);
				}
			}
			fs.Close();
		}

		///<summary>
		///Loads a list of doubles from the file
		///</summary>
		///<param name="fs">File to read from</param>
		///<param name="length">The number of doubles to read</param>
		///<returns>A list of doubles</returns>
		List<double> LoadDoubleList(FileStream fs, int length) {
			List<double> ret = new List<double>();
			while (length > 0) {
				// Reads at most 128 doubles at a time so runlen*8 never exceeds the 1024-byte
				// buffer; 300 values are read as 128, 128 and 44.
				int runlen = length > maxlen ? maxlen : length;
				length -= runlen;
				// A short read at end of file is not detected here; bytes left from an earlier
				// chunk would be decoded as values.
				fs.Read(_buffer, 0, runlen * 8);
				for (int i = 0; i < runlen; i++) {
					ret.Add(BitConverter.ToDouble(_buffer, i * 8));
				}
			}
			return ret;
		}

		const int maxlen = 128;

		///<inheritdoc/>
		public void Load(CustomCharts.TimeChart chart, BasicProject project, string filename, List<TimeLine> lines) {
			FileStream fs = null;
			try {
				var linelengths = new List<List<double>>();
				_xLine = _yLine = 0;
				fs = new FileStream(filename, FileMode.Open);
				// Any header byte other than the two known ones ends the load as damaged data.
				while (fs.Position < fs.Length) {
					int header = fs.ReadByte();
					switch (header) {
						case Header_X:
							fs.Read(_buffer, 0, 4);
							int axlelength = BitConverter.ToInt32(_buffer, 0);
							linelengths.Add(LoadDoubleList(fs, axlelength));
							break;
						case Header_Y:
							fs.Read(_buffer, 0, 4);
							int xlineindex = BitConverter.ToInt32(_buffer, 0);
							// An X index that was never read throws here and is reported as
							// damaged data.
							var d = LoadDoubleList(fs, linelengths[xlineindex].Count);

							//find the corresponding line and insert/replace the data
							TimeLine tl = lines[_yLine];
							// The block of a saved line that was not recreated is read past.
							if (tl == null) {
								_yLine++;
								break;
							}
							tl.Points.Clear();
							for (int i = 0; i < d.Count; i++) {
								// The final false is passed for every restored point; its meaning
								// lies in AddDataPoint.
								chart.AddDataPoint(tl, new PointD(linelengths[xlineindex][i],d[i]), false);
							}
							_yLine++;
							break;
						default:
							throw new Exception("Damaged");
					}
				}
				fs.Close();
			} catch (Exception e) {
				if (fs != null) {
					fs.Close();
				}
				SumoLogger.LogException(e);
				project.ErrorManager.AddError(Logic.Projects.BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUES_TIMECHART_DATADAMAGED"), LanguageSupport.Instance().Translate("@PROJECTISSUES_TIMECHART_DATADAMAGED_SUGGESTION"), 0);
			}
		}
	}
}
