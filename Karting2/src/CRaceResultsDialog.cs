/*
 * Fills the race results dialog from a CRaceResults passed on open. It shows up to eight rows,
 * each with a position icon, driver name and time. The leader's time is shown in full and every
 * other time as the gap to the leader. Rows beyond the number of entries are hidden.
 */
using Engine;
using Engine.Gui;
using Engine.Games.Racing;

namespace Karting2
{
    public class CRaceResultsDialog : CDialog
    {
        public CRaceResultsDialog(CLayerParams param) 
            : base(param)
        {
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(null);

            CRaceResults results = param as CRaceResults;

            if (results != null)
                ShowResults(results);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
        }

        private void ShowResults(CRaceResults results)
        {
            const int MaxEntries = 8;
            TTime winningTime = new TTime();

            // All MaxEntries rows are always visited so that rows left over from a longer earlier
            // result get hidden; entries beyond the eighth are not shown.
            for (int i = 0; i < MaxEntries; ++i)
            {
                string icon = "Pos" + (i + 1).ToString();
                CLabel nameLabel = GetWindow("Name" + (i + 1).ToString()) as CLabel;
                CLabel timeLabel = GetWindow("Time" + (i + 1).ToString()) as CLabel;

                if (i < results.NumEntries)
                {
                    CRaceResults.TEntry entry = results.GetEntry(i);

                    HideWindow(icon, false);

                    if (nameLabel != null)
                    {
                        HideWindow(nameLabel.Name, false);
                        nameLabel.Text = new System.Text.StringBuilder(entry.mDriverName);
                    }

                    if (timeLabel != null)
                    {
                        HideWindow(timeLabel.Name, false);

                        // Row 0 is treated as the winner and later rows show their difference from
                        // it. For example, 64.0 s after a winning 62.5 s appears as 1.5 s in the
                        // signed stopwatch format.
                        if (i == 0)
                        {
                            winningTime = entry.mRaceTime;
                            // Times are written into the label's own text buffer.
                            entry.mRaceTime.GetAsStopWatch(timeLabel.Text);
                        }
                        else
                        {
                            (entry.mRaceTime - winningTime).GetAsStopWatchSigned(timeLabel.Text);
                        }
                    }
                }
                else
                {
                    HideWindow(icon, true);

                    if (nameLabel != null)
                        HideWindow(nameLabel.Name, true);

                    if (timeLabel != null)
                        HideWindow(timeLabel.Name, true);
                }
            }
        }
    }
}
