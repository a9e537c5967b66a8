/*
 * Keeps one symbol's daily prices in memory and in a binary file named after the symbol in a fixed
 * directory. The constructor loads the file, and the finalizer writes it back; Write can also be
 * called directly. AddHistory merges days by date. The list stays in insertion order, not sorted,
 * so the first and last dates are found by scanning it.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;

namespace Markets
{
    public class HistoryCache
    {
        public HistoryCache(string symbol)
        {
            m_symbol = symbol;
            Read();
        }

        ~HistoryCache()
        {
            // Runs when the garbage collector finalizes the object, so the file is also rewritten
            // at a time the caller does not choose.
            Write();
        }

        public void AddHistory(ArrayList days)
        {
            foreach (Day newDay in days)
            {
                // Dates are compared exactly, time included. The scan is linear, so merging n days
                // into m costs n times m comparisons.
                if (!DateExists(newDay.Date))
                {
                    m_days.Add(newDay);
                }
            }
        }

        public bool DateExists(DateTime date)
        {
            foreach (Day day in m_days)
            {
                if (day.Date == date)
                {
                    return true;
                }
            }
            return false;
        }

        public ArrayList Days
        {
            get { return m_days; }
        }

        public string Symbol
        {
            get { return m_symbol; }
        }

        public void Write()
        {
            // An empty cache leaves any existing file untouched.
            if (m_days.Count == 0)
            {
                return;
            }
            // Writes to a temporary file first and replaces the real file only after the writer is
            // closed, so a failure while writing leaves the previous file in place.
            string tempPath = GetPath() + ".tmp";
            FileStream fileStream = new FileStream(tempPath, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(fileStream);

            // The layout is an entry count, then for each day the date as a string followed by
            // open, high, low, close and volume in that order. Read must mirror this order.
            writer.Write(m_days.Count);
            foreach (Day day in m_days)
            {
                // The date is written with the current culture's ToString and read back with
                // DateTime.Parse, so both must run under a culture that parses this format.
                writer.Write(day.Date.ToString());
                writer.Write(day.Open);
                writer.Write(day.High);
                writer.Write(day.Low);
                writer.Write(day.Close);
                writer.Write(day.Volume);                
            }
            writer.Close();

            if (File.Exists(GetPath()))
            {
                File.Delete(GetPath());
            }
            File.Move(tempPath, GetPath());
        }

        private string GetPath()
        {
            return m_cacheDirectory + m_symbol + ".dat";
        }

        public void Read()
        {
            int numEntries = 0;
            int curEntry = 0;
            if (File.Exists(GetPath()))
            {
                try
                {
                    FileStream fileStream = new FileStream(GetPath(), FileMode.Open);
                    BinaryReader reader = new BinaryReader(fileStream);
                    // The count written first drives the loop. A shorter file throws partway
                    // through, and the days read up to that point stay in m_days.
                    int length = reader.ReadInt32();
                    numEntries = length;
                    for (int i = 0; i < length; ++i)
                    {
                        Day day = new Day();
                        day.Date = DateTime.Parse(reader.ReadString());
                        day.Open = reader.ReadSingle();
                        day.High = reader.ReadSingle();
                        day.Low = reader.ReadSingle();
                        day.Close = reader.ReadSingle();
                        day.Volume = reader.ReadSingle();
                        m_days.Add(day);
                        // Holds the zero-based index of the last complete entry, which the failure
                        // message reports.
                        curEntry = i;
                    }
                    reader.Close();
                }
                catch(Exception caught)
                {
                    if (caught.GetType() == typeof(System.IO.FileNotFoundException))
                    {
                        MessageBox.Show("Should not get here!");
                    }
                    else
                    {
                        MessageBox.Show("Exception caught: " + caught.Message + "\nSymbol: " + m_symbol);
                        MessageBox.Show(string.Format("read {0} out of {1}", curEntry, numEntries));
                    }
                }

            }
        }

        public DateTime GetLastDate()
        {
            if (m_days.Count == 0)
            {
                // MinValue for an empty cache makes History treat it as stale.
                return DateTime.MinValue;
            }

            DateTime date = ((Day) m_days[0]).Date;
            foreach (Day day in m_days)
            {
                if (day.Date > date)
                {
                    date = day.Date;
                }
            }
            // Returns only the date part of the latest day.
            return new DateTime(date.Year, date.Month, date.Day);
        }

        public DateTime GetFirstDate()
        {
            if (m_days.Count == 0)
            {
                // MaxValue for an empty cache, so it compares after any real date.
                return DateTime.MaxValue;
            }

            DateTime date = ((Day) m_days[0]).Date;
            foreach (Day day in m_days)
            {
                if (day.Date < date)
                {
                    date = day.Date;
                }
            }
            return new DateTime(date.Year, date.Month, date.Day);
        }

        private ArrayList m_days = new ArrayList();
        private const string m_cacheDirectory = "G:/Documents and Settings/Jordan/My Documents/Finance/InterdayCache/";
        private string m_symbol;
    }
}
