/*
 * Ranking row whose labels and isOn flag GameManager sets, while these methods play its enter and
 * exit animations.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class RankingSlot : MonoBehaviour
{
    public Animator anim;
    public TextMeshProUGUI txtPosition, txtNick, txtScore;
    public bool isOn;
    
    public void PlayAnimationEnter()
    {
        anim.Play("RankingSlot");
    }

    public void PlayAnimationExit()
    {
        anim.Play("RankingSlotExit");
    }
}
