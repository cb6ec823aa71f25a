/*
 * Profiles calls by recording timestamped enter and exit events in static state, then summarizing
 * them into per-name totals. Activate must run first: it starts the stopwatch, allocates the
 * buffer, clears all totals and deletes earlier output files. In and Out append CSV rows of kind,
 * name, elapsed milliseconds and ticks, writing the buffer to disk once it passes 3000 characters.
 * End writes the rest, re-reads the CSV, pairs each In with its Out as properly nested intervals,
 * and appends an HTML table of counts, times and share of total.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace Zenletia.Kablok.Runtime.utils {
    public static class Profiler {
        private static StringBuilder _Builder;
        private static Stopwatch _Watch;
        private static Dictionary<string, long> _Data = new Dictionary<string, long>();
        private static Dictionary<string, long> _Ticks = new Dictionary<string, long>();
        private static Dictionary<string, int> _Counts = new Dictionary<string, int>();
        private const string CSV_FILE = @"c:\profiler-output.csv";
        private const string HTML_FILE = @"c:\profiler-output.html";
        private const string lineChange = "\r\n";

        public static void Activate() {
            _Watch = new Stopwatch();
            _Watch.Start();
            _Builder = new StringBuilder(4000);
            _Data.Clear();
            _Ticks.Clear();
            _Counts.Clear();
            if (File.Exists(CSV_FILE)) {
                File.Delete(CSV_FILE);
            }
            if (File.Exists(HTML_FILE)) {
                File.Delete(HTML_FILE);
            }
        }

        public static void In(string name) {
            // The watch is stopped while the row is built and possibly written out. This keeps the
            // profiler's own work out of the recorded times.
            _Watch.Stop();
            _Builder.Append("In,");
            _Builder.Append(name);
            _Builder.Append(",");
            _Builder.Append(_Watch.ElapsedMilliseconds);
            _Builder.Append(",");
            _Builder.Append(_Watch.ElapsedTicks);
            _Builder.Append(lineChange);

            // Flushing past 3000 characters bounds the buffer's size. Rows already flushed are
            // read back by ProcessFile at End.
            if (_Builder.Length > 3000) {
                File.AppendAllText(CSV_FILE, _Builder.ToString());
                _Builder.Remove(0, _Builder.Length);
            }
            _Watch.Start();
        }

        public static void Out(string name) {
            _Watch.Stop();
            _Builder.Append("Out,");
            _Builder.Append(name);
            _Builder.Append(",");
            _Builder.Append(_Watch.ElapsedMilliseconds);
            _Builder.Append(",");
            _Builder.Append(_Watch.ElapsedTicks);
            _Builder.Append(lineChange);

            if (_Builder.Length > 3000) {
                File.AppendAllText(CSV_FILE, _Builder.ToString());
                _Builder.Remove(0, _Builder.Length);
            }
            _Watch.Start();
        }

        public static void End() {
            // Calling End without Activate does nothing.
            if (_Watch != null) {
                _Watch.Stop();
                File.AppendAllText(CSV_FILE, _Builder.ToString());
                // The totals passed on are the watch's elapsed time, which excludes the pauses
                // taken inside In and Out.
                ProcessFile(_Watch.ElapsedMilliseconds, _Watch.ElapsedTicks);
            }
        }

        private struct Line {
            public bool In;
            public string Name;
            public long Milliseconds;
            public long Ticks;
        }

        public static StreamReader _Reader;

        private static Line GetNextLine() {
            if (_Reader.EndOfStream) {
                // Running out of rows in the middle of a pair throws, and ProcessFile's catch then
                // skips the HTML report.
                throw new Exception("EOF");
            }
            // Rows are split on every comma, so a name containing a comma shifts the fields that
            // follow it.
            string[] values = _Reader.ReadLine().Split(new char[] { ',' });
            return new Line { In = values[0].Equals("In"), Name = values[1], Milliseconds = Convert.ToInt64(values[2]), Ticks = Convert.ToInt64(values[3]) };
        }

        private static void ProcessFile(long milliseconds, long ticks) {
            try {
                _Reader = File.OpenText(CSV_FILE);
                while (!_Reader.EndOfStream) {
                    ProcessLine(GetNextLine());
                }
                GenerateFile(milliseconds, ticks);
            }
            catch {
            }
            finally {
                if (_Reader != null) {
                    _Reader.Close();
                }
            }
        }

        /// <summary>
        /// Consumes one In row and everything up to its matching Out, recursing into nested Ins.
        /// Only gaps spent outside children are charged to this name, so totals are exclusive.
        /// Example: In A@0, In B@2, Out B@5, Out A@9 gives A 2 plus 9-5=4, which is 6, and gives B
        /// 3.
        /// </summary>
        private static Line ProcessLine(Line line) {
            if (!line.In) {
                // An Out row where an In is expected means the rows are unbalanced, and processing
                // is abandoned.
                throw new Exception("Out found before In");
            }

            Line nextLine = GetNextLine();
            string name = line.Name;
            AddData(name, nextLine.Milliseconds - line.Milliseconds, nextLine.Ticks - line.Ticks);
            // The count rises once per In row; nested gaps add time but not calls.
            AddCount(name);

            while (nextLine.In) {
                line = ProcessLine(nextLine);
                nextLine = GetNextLine();
                AddData(name, nextLine.Milliseconds - line.Milliseconds, nextLine.Ticks - line.Ticks);
            }
            // The matching Out is returned so the caller can measure from its timestamp. The Out
            // row's name is never compared with the In row's name.
            return nextLine;
        }

        private static void AddData(string name, long milliseconds, long ticks) {
            long totalTime = 0;
            // Milliseconds and ticks are accumulated separately per name, and a name's first gap
            // inserts its entry.
            if (_Data.TryGetValue(name, out totalTime)) {
                _Data[name] = totalTime + milliseconds;
            }
            else {
                _Data.Add(name, milliseconds);
            }

            if (_Ticks.TryGetValue(name, out totalTime)) {
                _Ticks[name] = totalTime + ticks;
            }
            else {
                _Ticks.Add(name, ticks);
            }
        }

        private static void AddCount(string name) {
            int totalCount = 0;
            if (_Counts.TryGetValue(name, out totalCount)) {
                _Counts[name] = totalCount + 1;
            }
            else {
                _Counts.Add(name, 1);
            }
        }

        private static void GenerateFile(long milliseconds, long ticks) {
            StringBuilder sb = new StringBuilder();
            sb.Append("<HTML><HEAD><TITLE>Profile</TITLE></HEAD><BODY>");
            sb.Append(String.Format("<P>Total time: {0} milliseconds ({1} ticks)</P>", milliseconds, ticks));
            sb.Append("<TABLE BORDER=1><TR><TD BGCOLOR=#0000FF><FONT COLOR=#FFFFFF><B>Function</B></FONT></TD><TD BGCOLOR=#0000FF><FONT COLOR=#FFFFFF><B>Calls</B></FONT></TD><TD BGCOLOR=#0000FF><FONT COLOR=#FFFFFF><B>Time (milliseconds)</B></FONT></TD><TD BGCOLOR=#0000FF><FONT COLOR=#FFFFFF><B>Time (ticks)</B></FONT></TD><TD BGCOLOR=#0000FF><FONT COLOR=#FFFFFF><B>Percentage</B></FONT></TD></TR>");
            // Every name in _Data was also counted, so the _Counts and _Ticks lookups find it. The
            // percentage is milliseconds over the total milliseconds, so 6 of 9 ms prints as
            // 0.666667.
            foreach (var pair in _Data) {
                sb.Append(String.Format("<TR><TD>{0}</TD><TD>{1}</TD><TD>{2}</TD><TD>{3}</TD><TD>{4}</TD></TR>", pair.Key, _Counts[pair.Key], pair.Value, _Ticks[pair.Key], String.Format("{0:0.000000}", (pair.Value / (double)milliseconds))));
            }
            sb.Append("</TABLE></BODY></HTML>");
            // The HTML is appended, and Activate deletes the file beforehand, so each profiling
            // run starts a fresh report.
            File.AppendAllText(HTML_FILE, sb.ToString());
        }
    }
}
