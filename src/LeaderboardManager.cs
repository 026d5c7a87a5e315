/*
 * Fills two leaderboards, classic and arcade, from lists of PlayFab leaderboard entries, and
 * serves both scrollers as a single delegate. Each Update method replaces its list and reloads its
 * scroller. The delegate callbacks then pick the list and cell prefab by comparing the calling
 * scroller with classicScroller. The player rank methods write the local player's row straight to
 * text fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Ez.DataManager;
using EnhancedUI.EnhancedScroller;

public class LeaderboardManager : MonoBehaviour, IEnhancedScrollerDelegate
{

    public class Data
    {
        public int rank;
        public string displayName;
        public int score;
    }

    [Space(10)]
    [Header("LeaderboardClassic")]
    public EnhancedScroller classicScroller;
    public EnhancedScrollerCellView classicCellViewPrefab;
    [Space(10)]
    public Text classicPlayerRank;
    public Text classicPlayerDisplayName;
    public Text classicPlayerScore;

    [Space(10)]
    [Header("LeaderboardArcade")]
    public EnhancedScroller arcadeScroller;
    public EnhancedScrollerCellView arcadeCellViewPrefab;
    [Space(10)]
    public Text arcadePlayerRank;
    public Text arcadePlayerDisplayName;
    public Text arcadePlayerScore;

    /// <summary>
    /// The arcade scroller's list; the classic scroller keeps its own in m_classicData.
    /// </summary>
    private SmallList<Data> m_data = new SmallList<Data>();
    private SmallList<Data> m_classicData = new SmallList<Data>();

    /// <summary>
    /// One row height shared by both scrollers.
    /// </summary>
    public float cellViewHeight = 32f;

    /// <summary>
    /// Both scrollers must be assigned in the inspector, since each is given this manager as its
    /// delegate.
    /// </summary>
    void Start()
    {
        arcadeScroller.Delegate = this;
        classicScroller.Delegate = this;
    }

    /// <summary>
    /// Any null argument shows a placeholder: "?" for rank and score, and "Select a username" for
    /// the name.
    /// </summary>
    public void UpdatePlayerArcadeRank(string rank, string displayName, string score)
    {
        arcadePlayerRank.text = rank != null ? rank : "?";
        arcadePlayerDisplayName.text = displayName != null ? displayName : "Select a username";
        arcadePlayerScore.text = score != null ? score : "?";
    }

    /// <summary>
    /// A new list replaces the old one instead of being cleared. Rank comes from position, so the
    /// entries must arrive best first; the third entry gets rank 3. A missing display name becomes
    /// an empty string.
    /// </summary>
    public void UpdateLeaderboardArcade(List<PlayFab.ServerModels.PlayerLeaderboardEntry> Leaderboard)
    {
        m_data = new SmallList<Data>();

        for (int i = 0; i < Leaderboard.Count; i++)
        {
            m_data.Add(new Data
            {
                rank = i + 1,
                displayName = Leaderboard[i].DisplayName != null ? Leaderboard[i].DisplayName : string.Empty,
                score = Leaderboard[i].StatValue
            });
        }

        arcadeScroller.ReloadData();
    }
    public void UpdatePlayerClassicRank(string rank, string displayName, string score)
    {
        classicPlayerRank.text = rank != null ? rank : "?";
        classicPlayerDisplayName.text = displayName != null ? displayName : "Select a username";
        classicPlayerScore.text = score != null ? score : "?";
    }

    public void UpdateLeaderboardClassic(List<PlayFab.ServerModels.PlayerLeaderboardEntry> Leaderboard)
    {
        m_classicData = new SmallList<Data>();

        for (int i = 0; i < Leaderboard.Count; i++)
        {
            m_classicData.Add(new Data
            {
                rank = i + 1,
                displayName = Leaderboard[i].DisplayName != null ? Leaderboard[i].DisplayName : string.Empty,
                score = Leaderboard[i].StatValue
            });
        }
        classicScroller.ReloadData();
    }
    #region IEnhancedScrollerDelegate
    /// <summary>
    /// Any scroller other than classicScroller is served from the arcade list.
    /// </summary>
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return (scroller == classicScroller ? m_classicData : m_data).Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return cellViewHeight;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // Each scroller builds its cells from its own prefab.
        LeaderboardCellView cellView = scroller.GetCellView(scroller == classicScroller ? classicCellViewPrefab : arcadeCellViewPrefab) as LeaderboardCellView;
        // Cells are named by data index, e.g. "Cell 0" for the top row.
        cellView.name = "Cell " + dataIndex.ToString();
        cellView.SetData((scroller == classicScroller ? m_classicData : m_data)[dataIndex]);
        return cellView;
    }
    #endregion
}
