/*
 * Extends the shared profile with championship progress: a stage number and running results that
 * each race's results are added into and kept sorted. Both are written after the base data and
 * read back in the same order.
 */
using Engine;
using Engine.Games.Racing;
using Engine.Input;
using System.IO;

namespace Karting2
{
    public class CProfileData : CCommonProfileData
    {
        private CRaceResults mChampionshipResults;

        public int ChampionshipStage
        {
            get;
            set;
        }

        public CProfileData(string userName) : base(userName)
        {
            ChampionshipStage = 0;
            mChampionshipResults = new CRaceResults();
        }

        public CRaceResults ChampionshipResults
        {
            get { return mChampionshipResults; }
        }

        public void SetRaceResults(CRaceResults results)
        {
            // Adds the new race into the running totals, then re-sorts them.
            mChampionshipResults.Accumulate(results);
            mChampionshipResults.Sort();
        }

        protected override void SaveData(BinaryWriter writer)
        {
            if (writer != null)
            {
                // The stage is written before the results and LoadData reads them in that order,
                // so the two methods must change together.
                writer.Write(ChampionshipStage);
                mChampionshipResults.Save(writer);
            }
        }

        protected override void LoadData(BinaryReader reader)
        {
            if (reader != null)
            {
                ChampionshipStage = reader.ReadInt32();
                mChampionshipResults.Load(reader);
            }
        }

        public void ClearChampionshipResults()
        {
            ChampionshipStage = 0;
            // Replaces the results object instead of clearing it, so any reference taken earlier
            // from ChampionshipResults still holds the old entries.
            mChampionshipResults = new CRaceResults();
        }

        public TTime GetAccumulatedTime(string driverName)
        {
            TTime time = new TTime();
            int n = mChampionshipResults.NumEntries;

            // The loop stops at the first matching driver whose time is non-zero, and an unknown
            // name returns a zero time. Names are compared exactly, including case.
            for (int i = 0; (i < n) && time.IsZero; ++i)
            {
                CRaceResults.TEntry entry = mChampionshipResults.GetEntry(i);

                if (entry.mDriverName.Equals(driverName))
                    time = entry.mRaceTime;
            }

            return time;
        }
    }
}
