/*
 * Shows one leaderboard row by writing a Data entry's rank, display name and score into three text
 * fields.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

public class LeaderboardCellView : EnhancedScrollerCellView
{

    public Text RankText;
    public Text DisplayNameText;
    public Text ScoreText;

    public void SetData(LeaderboardManager.Data data)
    {
        RankText.text = data.rank.ToString();
        DisplayNameText.text = data.displayName.ToString();
        ScoreText.text = data.score.ToString();
    }
}
