/*
 * Runs the quiz session on the client: socket callbacks build a GameInfo from server JSON, then
 * switch between the game screen and the ranking screen according to its statusGame. On the game
 * screen Update counts down the session time, while a separate five-second bar times each
 * question. Answer buttons call AnswerResponse, which scores, and PassToNextQuestion then loads
 * the next question in a loop. Flags such as isTimerOn and isBarTimerOn, and the running totals,
 * are changed by Update, button handlers and coroutines alike, so StopAllCoroutines is used to cut
 * sequences that are still running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using TMPro;

public class GameManager : MonoBehaviour
{
    public Animator animGameCanvas, animRankingCanvas;
    public Animator animTopGame, animTopRanking, animTopMenu;
    public Animator animGoodBad, animCountdown;
    public Animator animCombo;
    public Color whiteColor, greyColor;
    public TextMeshProUGUI txtQuestion;
    public TextMeshProUGUI txtTimeLeftGame;
    public TextMeshProUGUI txtTimeLeftRank;
    public TextMeshProUGUI txtTimerBar;
    public TextMeshProUGUI txtCountdown;
    public TextMeshProUGUI txtCombo, txtScore, txtHits, txtErrors;
    public ButtonQuestions[] buttonsAnswers;
    public RectTransform rectTimer;
    public RankingSlot[] rankingSlots;
    /// <summary>
    /// Created in ConnectionToSocketSuccess; Update, the screen switches and the question loaders
    /// all read it afterwards.
    /// </summary>
    GameInfo gameInfo;
    /// <summary>
    /// Index into gameInfo.questions of the question on screen.
    /// </summary>
    int numberOfQuestion;
    /// <summary>
    /// Drives the session countdown in Update.
    /// </summary>
    private bool isTimerOn;

    /// <summary>
    /// Seconds left on the per-question bar; it is reset to 5 for each new question and sets both
    /// the bar width and the points.
    /// </summary>
    private float timerBarFloat = 5f;
    float timeLeftFloat;
    /// <summary>
    /// Whole seconds taken from timeLeftFloat, compared so that labels and sounds update only when
    /// the second changes.
    /// </summary>
    int actualTimeLeftInt, lastTimeLeftInt;
    /// <summary>
    /// Pixels of bar width per second left; at 200 a full 5-second bar is 1000 wide.
    /// </summary>
    float rangeTimer;

    /// <summary>
    /// Drives the per-question bar; it is cleared on an answer or a timeout so that only one of
    /// them ends a question.
    /// </summary>
    bool isBarTimerOn;
    /// <summary>
    /// Points a right answer earns before the combo multiplier, taken from the time left on the
    /// bar.
    /// </summary>
    int pointsBarTimer = 100;
    int scoreTotal, errorsTotal, hitsTotal;
    /// <summary>
    /// Score multiplier, kept between 1 and 5.
    /// </summary>
    int comboTotal = 1;

    /// <summary>
    /// True once a ranking has been laid out, so the next ranking first clears the old slots.
    /// </summary>
    bool isRankShowed;
    bool isRankPlayerSlotShowed;

    private void Awake() 
    {
        // Awake runs before any Start, so ButtonQuestions can reach this instance through Global.
        Global.gameManager = this;
    }

    void Start()
    {
        rangeTimer = 200f;
    }

    void Update()
    {
        if (isTimerOn)
        {
            // The cast truncates, so 3.2 seconds shows 3, and the int reaches 0 as soon as less
            // than one second is left.
            timeLeftFloat -= Time.deltaTime;
            actualTimeLeftInt = (int)timeLeftFloat;
            if (actualTimeLeftInt != lastTimeLeftInt)
            {
                lastTimeLeftInt = actualTimeLeftInt;

                if (gameInfo.statusGame == "game")
                {
                    txtTimeLeftGame.text = actualTimeLeftInt.ToString();
                    // From 3 down, each new second plays a tick; at 0 the session ends: timers
                    // stop, buttons lock, running question sequences are cancelled, bests are
                    // saved and the totals are sent.
                    if (actualTimeLeftInt <= 3)
                    {
                        Global.soundManager.PlaySoundCountDown();
                        if (actualTimeLeftInt <= 0)
                        {
                            isTimerOn = false;
                            isBarTimerOn = false;
                            Global.soundManager.PlaySoundEnd();
                            EnableDisableButtons(false);
                            StopAllCoroutines();
                            UpdateMaxScoreAndMaxHits();
                            SendToServerFinalScores();
                        }
                    }
                }
                else if (gameInfo.statusGame == "ranking")
                {
                    // On the ranking screen the same countdown only updates its label.
                    txtTimeLeftRank.text = actualTimeLeftInt.ToString();
                }
            }

        }

        if (isBarTimerOn)
        {
            timerBarFloat -= Time.deltaTime;
            // Shrinks the bar: with 2.5 s left it is 2.5 × 200 = 500 wide.
            rectTimer.sizeDelta = new Vector2(timerBarFloat * rangeTimer, rectTimer.sizeDelta.y);
            UpdatePointsBarTimer();
            // A timeout counts as a miss: buttons lock, the combo resets and errors go up, then
            // the next question comes after 0.35 s.
            if (timerBarFloat <= 0)
            {
                EnableDisableButtons(false);
                isBarTimerOn = false;
                animGoodBad.Play("Bad");
                Global.soundManager.PlaySoundBad();
                ResetCombo();
                StartCoroutine(PassToNextQuestion(1));
            }
        }
    }

    void UpdatePointsBarTimer()
    {
        // 5 s gives 100 points and 2.37 s gives floor(47.4) = 47; the clamp keeps the last frame
        // past zero from showing a negative value.
        pointsBarTimer = Mathf.FloorToInt(timerBarFloat * 20);
        if (pointsBarTimer < 0)
        {
            pointsBarTimer = 0;
        }
        txtTimerBar.text = pointsBarTimer.ToString();
    }

    void SendToServerFinalScores()
    {
        Global.i_SocketManager.EmitFinalScore(errorsTotal, hitsTotal, scoreTotal);
    }

    void UpdateMaxScoreAndMaxHits()
    {
        // Each best is kept separately: a score of 900 over a best of 800, with 10 hits under a
        // best of 12, stores 900 and 12 and sends both.
        if (scoreTotal > Global.player.maxScore || hitsTotal > Global.player.maxHits)
        {
            int maxScore = scoreTotal > Global.player.maxScore ? scoreTotal : Global.player.maxScore;
            int maxHits = hitsTotal > Global.player.maxHits ? hitsTotal : Global.player.maxHits;
            Global.player.maxScore = maxScore;
            Global.player.maxHits = maxHits;
            Global.loadingManager.txtBestScore.text = maxScore.ToString();
            Global.loadingManager.txtBestHits.text = maxHits.ToString();
            Global.i_SocketManager.EmitMaxScoreAndMaxHits(maxScore, maxHits);
        }
    }

    public void ButtonPlayMainMenu()
    {
        // Only opens the connection; the screens change later, in ConnectionToSocketSuccess.
        Global.i_SocketManager.ConnectToSocket();
        Global.soundManager.PlaySoundClick();
    }

    public void ButtonBackToMainMenu()
    {
        // Cancels the countdown, question and ranking coroutines first, so none of them plays an
        // enter animation after the exits below.
        StopAllCoroutines();
        Global.soundManager.PlaySoundClick();
        Global.i_SocketManager.socketManagerRef.Close();
        isTimerOn = false;
        isBarTimerOn = false;
        Global.loadingManager.animCanvas.Play("EnterStatsAndStartFromGame");
        animTopMenu.Play("ExitTopMenu");

        Global.loadingManager.animLogo.Play("LogoGreenExit");
        Global.loadingManager.animPanelLoading.Play("TitleGreenExit");

        animCombo.gameObject.SetActive(false);

        // Exits only the screen currently shown, as chosen by statusGame.
        switch (gameInfo.statusGame)
        {
            case "game":
                animGameCanvas.Play("ExitGame");
                animTopGame.Play("ExitTopGame");
                break;

            case "ranking":
                animRankingCanvas.Play("ExitRank");
                animTopRanking.Play("ExitTopRank");
                break;
        }
    }

    IEnumerator ButtonBackCoroutine()
    {
        // Waits one second, then hides the question panel.
        yield return new WaitForSeconds(1f);
        animGameCanvas.Play("ExitQuestions");
    }

    public void ConnectionToSocketSuccess(JSONNode _gameInfo)
    {
        // The questions must be parsed before the screen change, because LoadQuestion reads
        // questions[0] right away.
        gameInfo = new GameInfo();
        gameInfo.gameId = _gameInfo["gameId"].AsInt;
        gameInfo.statusGame = _gameInfo["statusGame"].Value;
        gameInfo.timeGame = _gameInfo["timeGame"].AsInt;

        JSONArray _questions = _gameInfo["questions"].AsArray;
        List<Question> qList = new List<Question>();
        foreach (KeyValuePair<string, JSONNode> question in _questions)
        {
            // Each element is written back to JSON text so that JsonUtility fills o and r;
            // CreateQuestion then builds the text and four choices.
            Question q = JsonUtility.FromJson<Question>(question.Value.ToString());
            q.CreateQuestion();
            qList.Add(q);
        }
        Global.i_SocketManager.EmitSaveUser();

        gameInfo.questions = qList.ToArray();

        // The same session time seeds both countdown labels, whichever screen is shown.
        timeLeftFloat = gameInfo.timeGame;
        txtTimeLeftGame.text = gameInfo.timeGame.ToString();
        txtTimeLeftRank.text = gameInfo.timeGame.ToString();
        ChangeToScreenFromMainMenu();
    }

    void ChangeToScreenFromMainMenu()
    {
        Global.rankingManager.canvasRank.alpha = 0;
        // Resets the bar, totals, combo and question index before the first LoadQuestion, so a new
        // connection starts from zero.
        timerBarFloat = 5f;
        pointsBarTimer = 100;
        rectTimer.sizeDelta = new Vector2(timerBarFloat * rangeTimer, rectTimer.sizeDelta.y);
        UpdatePointsBarTimer();
        scoreTotal = 0;
        txtScore.text = scoreTotal.ToString();
        hitsTotal = 0;
        txtHits.text = hitsTotal.ToString();
        errorsTotal = 0;
        txtErrors.text = errorsTotal.ToString();
        comboTotal = 1;
        numberOfQuestion = 0;
        Global.loadingManager.animCanvas.Play("ExitStatsAndStart");
        Global.loadingManager.animLogo.Play("LogoGreen");
        Global.loadingManager.animPanelLoading.Play("TitleGreen");

        animTopMenu.Play("EnterTopMenu");

        LoadQuestion();
        switch (gameInfo.statusGame)
        {
            case "game":
                animGameCanvas.Play("EnterGame");
                animTopGame.Play("EnterTopGame");
                Global.playerScreen = 2;
                // The countdown runs only when at least 7 seconds are set, and it is the step that
                // leads into PassToFirstQuestion.
                if (gameInfo.timeGame >= 7)
                {
                    StartCoroutine(CountDownStartGame());
                }
                // The session timer starts at once, so the 3.6 s countdown is taken out of the
                // session time.
                isTimerOn = true;
                Global.rankingManager.rankingReceived = false;

                break;

            case "ranking":
                animRankingCanvas.Play("EnterRank");
                animTopRanking.Play("EnterTopRank");
                // playerScreen is 1 for ranking and 2 for game.
                Global.playerScreen = 1;
                isTimerOn = true;
                break;
        }
    }

    public void ChangeToScreenFromServer(JSONNode infoChangeScreen)
    {
        // Any screen name other than game or ranking starts no transition.
        gameInfo.statusGame = infoChangeScreen["screen"].Value;
        gameInfo.timeGame = infoChangeScreen["time"].AsInt;
        if (gameInfo.statusGame == "game")
        {
            StartCoroutine(ChangeScreenRankingToGame());
        }
        else if (gameInfo.statusGame == "ranking")
        {
            StartCoroutine(ChangeScreenGameToRanking());
        }
    }
    
    IEnumerator ChangeScreenRankingToGame() {
        // Clears totals and the bar as for a fresh session; isTimerOn stays off until
        // CountDownStartGame turns it on.
        scoreTotal = 0;
        txtScore.text = scoreTotal.ToString();
        hitsTotal = 0;
        txtHits.text = hitsTotal.ToString();
        errorsTotal = 0;
        txtErrors.text = errorsTotal.ToString();
        comboTotal = 1;
        Global.rankingManager.rankingReceived = false;
        timerBarFloat = 5f;
        pointsBarTimer = 100;
        rectTimer.sizeDelta = new Vector2(timerBarFloat * rangeTimer, rectTimer.sizeDelta.y);
        UpdatePointsBarTimer();
        numberOfQuestion = 0;
        isTimerOn = false;

        animRankingCanvas.Play("ExitRank");
        animTopRanking.Play("ExitTopRank");
        // Waits one frame between the ranking exit and the game enter animations.
        yield return null;

        animGameCanvas.Play("EnterGame");
        animTopGame.Play("EnterTopGame");
        Global.playerScreen = 2;

        timeLeftFloat = gameInfo.timeGame;
        txtTimeLeftGame.text = gameInfo.timeGame.ToString();
        // Here the countdown always runs, whatever the time.
        StartCoroutine(CountDownStartGame());
    }

    IEnumerator ChangeScreenGameToRanking() {
        //ranking players hide
        Global.rankingManager.canvasRank.alpha = 0;

        // Stops the question bar so that no timeout fires while the game canvas leaves.
        isBarTimerOn = false;
        animGameCanvas.Play("ExitGame");
        animTopGame.Play("ExitTopGame");
        animCombo.gameObject.SetActive(false);
        yield return null;

        animRankingCanvas.Play("EnterRank");
        animTopRanking.Play("EnterTopRank");
        Global.playerScreen = 1;
        timeLeftFloat = gameInfo.timeGame;
        txtTimeLeftRank.text = gameInfo.timeGame.ToString();
        isTimerOn = true;
        Global.popupManager.ShowLoadingPanel("Loading rank...");
        // After one second the old ranking slots are cleared; RankingCoroutine fills them again
        // when a ranking arrives.
        yield return new WaitForSeconds(1f);
        StartCoroutine(RankingExitCoroutine());
    }

    IEnumerator CountDownStartGame() {
        // The sequence is 0.9 s, then three 0.9 s steps, each number appearing 0.45 s before its
        // tick, 3.6 s in all.
        isTimerOn = true;
        yield return new WaitForSeconds(0.9f);

        animCountdown.gameObject.SetActive(true);
        txtCountdown.text = "3";
        animCountdown.Play("Countdown");
        yield return new WaitForSeconds(0.45f);
        Global.soundManager.PlaySoundCountDown();
        yield return new WaitForSeconds(0.45f);

        txtCountdown.text = "2";
        animCountdown.Play("Countdown");
        yield return new WaitForSeconds(0.45f);
        Global.soundManager.PlaySoundCountDown();
        yield return new WaitForSeconds(0.45f);

        txtCountdown.text = "1";
        animCountdown.Play("Countdown");
        yield return new WaitForSeconds(0.45f);
        Global.soundManager.PlaySoundCountDown();
        yield return new WaitForSeconds(0.45f);

        animCountdown.gameObject.SetActive(false);
        // Only from here are the buttons and the question bar switched on.
        StartCoroutine(PassToFirstQuestion());
    }

    public void NewQuestionsReceived(JSONNode _questions)
    {
        // Replaces the question set but keeps numberOfQuestion, so LoadQuestion shows that same
        // index from the new set.
        gameInfo.gameId = _questions["gameId"].AsInt;

        JSONArray arr = _questions["questions"].AsArray;
        List<Question> qList = new List<Question>();
        foreach (KeyValuePair<string, JSONNode> question in arr)
        {
            Question q = JsonUtility.FromJson<Question>(question.Value.ToString());
            q.CreateQuestion();
            qList.Add(q);
        }
        gameInfo.questions = qList.ToArray();
        LoadQuestion();
    }

    public void NewRankingGameReceived(JSONNode _ranking)
    {
        // userRank is shown plus one, in the extra slot, when the player is not among the listed
        // entries.
        int posPlayer = _ranking["userRank"].AsInt;
        JSONArray arr = _ranking["rank"].AsArray;

        StartCoroutine(RankingCoroutine(arr, posPlayer));
    }

    IEnumerator RankingCoroutine(JSONArray arr, int posPlayer)
    {
        // A ranking already on screen is cleared first; the wait is 0.15 s per lit slot, so 4 lit
        // slots wait 0.6 s while the exit takes 4 × 0.12 = 0.48 s.
        if (isRankShowed)
        {
            float timeToWait = 0;
            for (int i = 9; i >= 0; i--)
            {
                if (rankingSlots[i].isOn)
                {
                    timeToWait += 0.15f;
                }
            }
            StartCoroutine(RankingExitCoroutine());
            yield return new WaitForSeconds(timeToWait);
        }
        isRankShowed = true;

        int lastCount = 0;
        bool isInFirst10 = false;
        // Entries fill the slots in order, 0.12 s apart; arr must not hold more entries than there
        // are slots.
        for (int i = 0; i < arr.Count; i++)
        {
            // The player's own entry, matched by nickToShow, is drawn white with the nick YOU; the
            // others are grey.
            if (arr[i]["nick"].Value == Global.player.nickToShow)
            {
                rankingSlots[i].txtPosition.color = whiteColor;
                rankingSlots[i].txtNick.color = whiteColor;
                rankingSlots[i].txtScore.color = whiteColor;
                rankingSlots[i].txtNick.text = "YOU";
                isInFirst10 = true;
            }
            else
            {
                rankingSlots[i].txtPosition.color = greyColor;
                rankingSlots[i].txtNick.color = greyColor;
                rankingSlots[i].txtScore.color = greyColor;
                rankingSlots[i].txtNick.text = arr[i]["nick"].Value;
            }
            rankingSlots[i].txtPosition.text = (i + 1).ToString();
            rankingSlots[i].txtScore.text = arr[i]["score"].Value;
            rankingSlots[i].PlayAnimationEnter();
            rankingSlots[i].isOn = true;

            lastCount = i;



            yield return new WaitForSeconds(0.12f);
        }

        // When the player is not listed, the slot after the last entry shows their position and
        // local scoreTotal; with ten entries that is slot 10, so at least eleven slots are needed.
        if (!isInFirst10)
        {
            lastCount++;
            rankingSlots[lastCount].txtPosition.text = (posPlayer + 1).ToString();
            rankingSlots[lastCount].txtScore.text = scoreTotal.ToString();
            rankingSlots[lastCount].PlayAnimationEnter();
            rankingSlots[lastCount].isOn = true;
        }
    }

    IEnumerator RankingExitCoroutine()
    {
        // Hides lit slots from the tenth upward, 0.12 s apart; the extra slot 10 goes last, with
        // no wait.
        for (int i = 9; i >= 0; i--)
        {
            if (rankingSlots[i].isOn)
            {
                rankingSlots[i].PlayAnimationExit();
                yield return new WaitForSeconds(0.12f);
                rankingSlots[i].isOn = false;
            }
        }

        if (rankingSlots[10].isOn)
        {
            rankingSlots[10].PlayAnimationExit();
            rankingSlots[10].isOn = false;
        }
    }

    void LoadQuestion()
    {
        // The number of answers must not exceed the number of buttons; because CreateAnswers keeps
        // the choices distinct and includes r, exactly one button gets isCorrect.
        txtQuestion.text = gameInfo.questions[numberOfQuestion].question;
        for (int i = 0; i < gameInfo.questions[numberOfQuestion].answers.Length; i++)
        {
            buttonsAnswers[i].txtNumber.text = gameInfo.questions[numberOfQuestion].answers[i].ToString();
            if (gameInfo.questions[numberOfQuestion].r == gameInfo.questions[numberOfQuestion].answers[i])
            {
                buttonsAnswers[i].isCorrect = true;
            }
            else
            {
                buttonsAnswers[i].isCorrect = false;
            }
        }
    }

    public void NewTimeReceived(int time)
    {
        // Overrides the remaining session time; the labels catch up at the next whole-second
        // change in Update.
        timeLeftFloat = time;
    }

    public void AnswerResponse(bool isGood)
    {
        // Locks the buttons and stops the bar first, so a second click or the bar timeout cannot
        // end the same question again.
        EnableDisableButtons(false);
        isBarTimerOn = false;
        if (isGood)
        {
            AddPointsAndCombo();
            animGoodBad.Play("Good");
            Global.soundManager.PlaySoundGood();
            // A right answer moves on after 0.35 s, a wrong one after 0.7 s.
            StartCoroutine(PassToNextQuestion(1));
        }
        else
        {
            ResetCombo();
            animGoodBad.Play("Bad");
            Global.soundManager.PlaySoundBad();
            StartCoroutine(PassToNextQuestion(2));
        }

    }

    void AddPointsAndCombo()
    {
        // Points are multiplied by the current combo before it rises: with 60 points and combo 3
        // the score gains 180 and the combo becomes 4.
        scoreTotal += (pointsBarTimer * comboTotal);
        hitsTotal++;
        txtHits.text = hitsTotal.ToString();
        comboTotal++;
        // The badge appears after the first hit of a streak, when the combo becomes 2; from then
        // on the multiplier never goes past 5.
        if (comboTotal == 2)
        {
            animCombo.gameObject.SetActive(true);
            animCombo.Play("ComboEnter");
        }
        else if (comboTotal >= 5)
        {
            comboTotal = 5;
        }
        txtScore.text = scoreTotal.ToString();
        txtCombo.text = "X" + comboTotal.ToString();
        Global.i_SocketManager.EmitScore(scoreTotal);
    }

    void ResetCombo()
    {
        // Called for both wrong answers and bar timeouts, so both count as errors.
        comboTotal = 1;
        errorsTotal++;
        txtErrors.text = errorsTotal.ToString();
        animCombo.gameObject.SetActive(false);
    }

    IEnumerator PassToFirstQuestion()
    {
        // Does nothing when the screen is not the game.
        if (gameInfo.statusGame == "game")
        {
            timerBarFloat = 5f;
            pointsBarTimer = 100;
            UpdatePointsBarTimer();

            animGameCanvas.Play("EnterQuestions");
            yield return new WaitForSeconds(0.3f);
            // Buttons unlock 0.3 s after the enter animation starts, and both timers then run.
            EnableDisableButtons(true);
            isTimerOn = true;
            isBarTimerOn = true;
        }
    }

    IEnumerator PassToNextQuestion(int multiplier)
    {
        if (gameInfo.statusGame == "game")
        {
            animGameCanvas.Play("ExitQuestions");
            yield return new WaitForSeconds(0.35f * multiplier);
            // Questions loop: after the last one, the index wraps back to 0.
            numberOfQuestion++;
            if (numberOfQuestion >= gameInfo.questions.Length)
            {
                numberOfQuestion = 0;
            }
            LoadQuestion();

            timerBarFloat = 5f;
            pointsBarTimer = 100;
            UpdatePointsBarTimer();

            animGameCanvas.Play("EnterQuestions");
            yield return new WaitForSeconds(0.3f);
            EnableDisableButtons(true);
            isBarTimerOn = true;
        }
    }

    void EnableDisableButtons(bool enable)
    {
        for (int i = 0; i < buttonsAnswers.Length; i++)
        {
            buttonsAnswers[i].btn.interactable = enable;
        }
    }

    public void ConnectionToSocketFail()
    {
    }
}
