/*
 * Fills the final ranking board from a JSON array, one prefab slot per entry, then closes the
 * pop-up and fades the board in. Slots from any earlier ranking are destroyed first, so a repeated
 * call replaces the list instead of extending it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class RankingManager : MonoBehaviour
{
    public GameObject prefabSlotRankingFinal;
    public Transform holderSlotsRankingFinal;
    public Color colorPrimary;
    public Color colorSecondary;
    public Color colorPlayer;
    public CanvasGroup canvasRank;
    public bool rankingReceived;
    List<RankingGeneralSlot> listSlots = new List<RankingGeneralSlot>();

    private void Awake()
    {
        Global.rankingManager = this;
    }

    public void FinalRankingReceived(JSONNode _ranking)
    {
        rankingReceived = true;
        ClearRankList();

        JSONArray arrayRanking = _ranking.AsArray;

        for (int i = 0; i < arrayRanking.Count; i++)
        {
            // Matching is by the displayed nick string, so every entry whose nick equals the
            // player's is highlighted.
            if (arrayRanking[i]["nick"].Value == Global.player.nickToShow)
            {
                CreateNewSlot(i, arrayRanking[i]["nick"].Value, arrayRanking[i]["fails"].AsInt, arrayRanking[i]["hits"].AsInt, arrayRanking[i]["score"].AsInt, true);
            }
            else
            {
                CreateNewSlot(i, arrayRanking[i]["nick"].Value, arrayRanking[i]["fails"].AsInt, arrayRanking[i]["hits"].AsInt, arrayRanking[i]["score"].AsInt, false);
            }
        }

        Global.popupManager.ClosePopup();

        StartCoroutine(AlphaCanvas0to1());
    }

    void CreateNewSlot(int pos, string nick, int fails, int hits, int score, bool isPlayer)
    {
        // Turns the 0-based array index into the 1-based rank that is shown and used for the row
        // colour.
        pos++;
        GameObject newSlot = Instantiate(prefabSlotRankingFinal, holderSlotsRankingFinal);
        RankingGeneralSlot slot = newSlot.GetComponent<RankingGeneralSlot>();
        slot.FillTexts(pos, nick, fails, hits, score);
        if (isPlayer)
        {
            slot.imgBar.color = colorPlayer;
        }
        else
        {
            // With 1-based positions, rows 2, 4 and 6 get the primary colour and rows 1, 3 and 5
            // the secondary.
            slot.imgBar.color = (pos % 2 == 0) ? colorPrimary : colorSecondary;
        }
        listSlots.Add(slot);
    }

    void ClearRankList()
    {
        for (int i = 0; i < listSlots.Count; i++)
        {
            Destroy(listSlots[i].gameObject);
        }
        listSlots.Clear();
    }

    IEnumerator AlphaCanvas0to1()
    {
        canvasRank.alpha = 0;
        // Alpha rises by the frame time on each frame, so the fade takes about one second;
        // CanvasGroup clamps alpha at 1, which ends the loop.
        while (canvasRank.alpha < 1)
        {
            canvasRank.alpha += Time.deltaTime;
            yield return null;
        }
    }
}
