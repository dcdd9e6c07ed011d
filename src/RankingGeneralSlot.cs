/*
 * One ranking table row whose FillTexts writes position, nick, fails, hits and score into its text
 * labels; the image and the isOn flag are left untouched here.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class RankingGeneralSlot : MonoBehaviour
{
    public TextMeshProUGUI txtPosition, txtNick, txtFails, txtHits, txtScore;
    public Image imgBar;
    public bool isOn;

    public void FillTexts(int pos, string nick, int fails, int hits, int score)
    {
        txtPosition.text = pos.ToString();
        txtNick.text = nick;
        txtFails.text = fails.ToString();
        txtHits.text = hits.ToString();
        txtScore.text = score.ToString();
    }
}
