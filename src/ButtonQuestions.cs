/*
 * Answer button; clicking passes its isCorrect flag to the game manager's AnswerResponse.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ButtonQuestions : MonoBehaviour
{
    public TextMeshProUGUI txtNumber;
    public Button btn;
    public bool isCorrect;

    public void ButtonClicked()
    {
        Global.gameManager.AnswerResponse(isCorrect);
    }
}
