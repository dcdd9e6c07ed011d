/*
 * Drives the whole game through Scene, which takes typed commands such as "click X", "type X text"
 * and "key Q" and advances frames. The tests check the exact lines RenderLog prints, gathered into
 * lines, along with fields of the Global managers. PlayerPrefs, Global and RenderLog.Print are
 * static and shared, so test runs must not overlap, which is why parallel runs are turned off.
 * Each test gets empty prefs and a newly started scene; Until and Shown step frames until a
 * condition holds, and Dispose fails any test that printed an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the example's scene afresh and plays it with the example's typed lines, against
/// the server stand-in (short rounds: see README), reading what the renderer stand-in printed.
/// </summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// Seven characters, so it passes the six-character password minimum that the register test
    /// checks.
    /// </summary>
    private const string Password = "secret1";
    private readonly List<string> lines = new List<string>();
    /// <summary>
    /// "P" plus seven hex digits gives an eight-character nick that is new for every test, so
    /// registering never collides with an earlier run.
    /// </summary>
    private readonly string nick = "P" + Guid.NewGuid().ToString("N").Substring(0, 7);

    /// <summary>
    /// Prefs are cleared and the printer is redirected before Start, so the scene sees a first
    /// launch and its startup lines are captured.
    /// </summary>
    public JobTests()
    {
        PlayerPrefs.DeleteAll();
        RenderLog.Print = lines.Add;
        Scene.Start();
    }

    /// <summary>
    /// Closing the socket (the ?. skips a manager that was never made) and running 0.3 s lets the
    /// disconnect handlers print. Any line starting with "Exception" then fails the test, and those
    /// lines form the message.
    /// </summary>
    public void Dispose()
    {
        Global.i_SocketManager.socketManagerRef?.Close();
        Scene.Run(0.3f);
        string errors = string.Join("\n", lines.Where(line => line.StartsWith("Exception")));
        Assert.True(errors.Length == 0, errors);
    }

    /// <summary>
    /// Checks done before each step, so a condition that already holds returns without running a
    /// frame. Run(0) steps without advancing game time, so the limit is wall-clock time, and a
    /// timeout reports the last 20 printed lines.
    /// </summary>
    private void Until(Func<bool> done, float seconds = 15)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "Timed out after:\n" + string.Join("\n", lines.TakeLast(20)));
            Scene.Run(0);
        }
    }

    /// <summary>
    /// Matches a whole line anywhere in lines since the last Clear, which is why tests clear lines
    /// before waiting for a line that may already have been printed.
    /// </summary>
    private void Shown(string line, float seconds = 15)
    {
        Until(() => lines.Contains(line), seconds);
    }

    private string Welcome => "txtWelcome = \"Welcome <#6BF6E6>" + nick + "</color>\"";

    /// <summary>
    /// Clicking the toggle turns automatic sign-in off; the tests then expect TypeLogin 1 in the
    /// prefs instead of 2.
    /// </summary>
    private void Register(bool signInAutomatically = true)
    {
        Shown("animCanvas plays EnterLogin");
        if (!signInAutomatically)
        {
            Scene.Do("click toggleSignAutoRegister");
        }
        Scene.Do("type inputNickRegister " + nick);
        Scene.Do("type inputPasswordRegister " + Password);
        Scene.Do("click BtnRegisterContinue");
        Shown(Welcome);
    }

    /// <summary>
    /// Prefs are kept, so this acts as the next launch; clearing lines first stops Shown from
    /// matching output of the previous run.
    /// </summary>
    private void Restart()
    {
        lines.Clear();
        Scene.Start();
    }

    private void Join()
    {
        Scene.Do("click ButtonPlayMainMenu");
        Shown("animCountdown hidden");
        // The first answer button turning interactable marks the first question as open.
        Until(() => Global.gameManager.buttonsAnswers[0].btn.interactable);
    }

    /// <summary>
    /// Picks the first button whose isCorrect equals right; with one correct answer among four,
    /// Answer(false) takes the first wrong one. The click name is 1-based, so index 2 sends "click
    /// buttonsAnswers3".
    /// </summary>
    private void Answer(bool right)
    {
        Until(() => Global.gameManager.buttonsAnswers[0].btn.interactable);
        int index = Array.FindIndex(Global.gameManager.buttonsAnswers, answer => answer.isCorrect == right);
        Scene.Do("click buttonsAnswers" + (index + 1));
    }

    [Fact]
    public void FirstStartChecksTheConnectionAndOpensTheRegisterForm()
    {
        // With empty prefs, startup switches the login form over to the register form.
        Shown("animCanvas plays EnterLogin");
        Assert.Contains("animLogin plays LoginToRegister", lines);
    }

    [Fact]
    public void RegisterChecksLengthsEntersTheMainMenuAndRefusesATakenNick()
    {
        Shown("animCanvas plays EnterLogin");
        Scene.Do("type inputNickRegister abc");
        Scene.Do("click BtnRegisterContinue");
        Shown("animPopup/txtSubtitle = \"Username must have at least 4 characters.\"");
        // The popup's OK button starts disabled and counts 3, 2, 1 before showing OK about three
        // seconds later, measured in wall-clock time from the subtitle.
        Assert.False(Global.popupManager.btnPopupPanel.interactable);
        var clock = Stopwatch.StartNew();
        Shown("animPopup/btnPopupPanel/txtBtn = \"OK\"");
        Assert.InRange(clock.Elapsed.TotalSeconds, 2.8, 3.5);
        Assert.Equal(new[] { "3", "2", "1", "OK" }, lines.Where(line => line.StartsWith("animPopup/btnPopupPanel/txtBtn")).Select(line => line.Split('"')[1]));
        Assert.True(Global.popupManager.btnPopupPanel.interactable);

        Scene.Do("type inputNickRegister " + nick);
        Scene.Do("type inputPasswordRegister abc");
        Scene.Do("click BtnRegisterContinue");
        Shown("animPopup/txtSubtitle = \"Password must have at least 6 characters.\"");

        Scene.Do("type inputPasswordRegister " + Password);
        Scene.Do("click BtnRegisterContinue");
        Shown(Welcome);
        // A new account shows zero for both best values, and its nick and password are saved to
        // prefs.
        Assert.Equal("0", Global.loadingManager.txtBestScore.text);
        Assert.Equal("0", Global.loadingManager.txtBestHits.text);
        Assert.Equal(nick, PlayerPrefs.GetString("UserNick", null));
        Assert.Equal(Password, PlayerPrefs.GetString("Password", null));


        // Clearing prefs stops the restart from signing in, so the register form shows and the
        // upper-case nick is expected to be refused as taken.
        PlayerPrefs.DeleteAll();
        Restart();
        Shown("animCanvas plays EnterLogin");
        Scene.Do("type inputNickRegister " + nick.ToUpper());
        Scene.Do("type inputPasswordRegister " + Password);
        Scene.Do("click BtnRegisterContinue");
        Shown("animPopup/txtSubtitle = \"Username is already in use.\"");
        Assert.DoesNotContain(lines, line => line.StartsWith("txtWelcome"));
    }

    [Fact]
    public void LoginChecksLengthsAndAWrongPasswordReloadsIntoTheLoginForm()
    {
        Register(signInAutomatically: false);
        // With automatic sign-in off, the next start opens the login form with the saved nick
        // filled in.
        Assert.Equal(1, PlayerPrefs.GetInt("TypeLogin", 0));
        Restart();
        Shown("animCanvas plays EnterLogin");
        Assert.Contains("animLogin plays RegisterToLogin", lines);
        Assert.Equal(nick, Global.loadingManager.inputNickLogin.text);

        Scene.Do("type inputNickLogin " + nick + nick);
        Scene.Do("click BtnLoginContinue");
        Shown("animPopup/txtSubtitle = \"Username must have at least 4 characters.\"");
        Shown("animPopup/btnPopupPanel/txtBtn = \"OK\"");
        Scene.Do("click btnPopupPanel");
        // 0.7 s lets the popup close before lines are cleared for the next step.
        Scene.Run(0.7f);
        lines.Clear();

        Scene.Do("type inputNickLogin " + nick);
        Scene.Do("type inputPasswordLogin quite-wrong");
        // Typing in the form leaves the saved nick in prefs unchanged.
        Assert.Equal(nick, PlayerPrefs.GetString("UserNick", null));
        Scene.Do("click BtnLoginContinue");
        Shown("animPopup/txtSubtitle = \"Invalid username or password\"");
        Shown("animPopup/btnPopupPanel/txtBtn = \"OK\"");
        lines.Clear();
        // Dismissing the wrong-password popup reloads into the login form, which prints the nick
        // field refilled with the saved nick.
        Scene.Do("click btnPopupPanel");
        Shown("animCanvas plays EnterLogin");
        Assert.Contains("inputNickLogin = \"" + nick + "\"", lines);

        Scene.Do("type inputPasswordLogin " + Password);
        Scene.Do("click BtnLoginContinue");
        Shown(Welcome);
        Shown("animCanvas plays EnterStatsAndStart");
    }

    [Fact]
    public void SignInAutomaticallyLogsInOnTheNextStartUntilKeyQ()
    {
        Register();
        // TypeLogin 2 means the next start signs in by itself, showing the "Logging..." popup.
        Assert.Equal(2, PlayerPrefs.GetInt("TypeLogin", 0));
        Restart();
        Shown(Welcome);
        Assert.Contains("animPopup/txtSubtitle = \"Logging...\"", lines);

        // After Q, 0.1 s lets the key handler run; the next start then goes back to the register
        // form with an empty login nick.
        Scene.Do("key Q");
        Scene.Run(0.1f);
        Restart();
        Shown("animCanvas plays EnterLogin");
        Assert.Contains("animLogin plays LoginToRegister", lines);
        Assert.Equal(string.Empty, Global.loadingManager.inputNickLogin.text);
    }

    [Fact]
    public void FormButtonsSwitchBetweenLoginAndRegister()
    {
        Shown("animCanvas plays EnterLogin");
        lines.Clear();
        Scene.Do("click BtnChangeRegisterToLogin");
        Scene.Do("click BtnChangeLoginToRegister");
        // Both clicks print their animation at once, in click order.
        Assert.Equal(new[] { "animLogin plays RegisterToLogin", "animLogin plays LoginToRegister" }, lines);
    }

    [Fact]
    public void PlayJoinsTheRoundAndShowsTheFirstQuestionAfterTheCountdown()
    {
        Register();
        Join();
        // The countdown prints 3, 2, 1, and the server acknowledges saveUser with an empty array
        // before the first question.
        Assert.Equal(new[] { "3", "2", "1" }, lines.Where(line => line.StartsWith("txtCountdown")).Select(line => line.Split('"')[1]));
        Assert.Contains("Socket.IO ack of saveUser: []", lines);
        // The question text carries sprite 4, and there are four distinct numbers with exactly one
        // correct.
        Assert.Contains("<sprite=4 color=#6BF6E6FF>", Global.gameManager.txtQuestion.text);
        ButtonQuestions[] answers = Global.gameManager.buttonsAnswers;
        Assert.Single(answers, answer => answer.isCorrect);
        Assert.Equal(4, answers.Select(answer => answer.txtNumber.text).Distinct().Count());
    }

    [Fact]
    public void AnswersScoreTimeBarPointsTimesComboUpToFiveAndMissesCountAsErrors()
    {
        Register();
        Join();
        GameManager game = Global.gameManager;
        int expected = 0;
        // Each right answer scores the timer bar value read just before it, times the combo capped
        // at 5. For example, bar 8 at combo 1 adds 8, then bar 7 at combo 2 adds 14. The label
        // shows the next multiplier: X2 after the first hit, X5 from the fourth on.
        for (int combo = 1; combo <= 6; combo++)
        {
            Until(() => game.buttonsAnswers[0].btn.interactable);
            expected += int.Parse(game.txtTimerBar.text) * Math.Min(combo, 5);
            Answer(true);
            Assert.Equal(expected.ToString(), game.txtScore.text);
            Assert.Equal("X" + Math.Min(combo + 1, 5), game.txtCombo.text);
        }
        Assert.Equal("6", game.txtHits.text);
        Shown("Socket.IO ack of score: []");

        // A wrong answer counts as an error and hides the combo display.
        Answer(false);
        Assert.Equal("1", game.txtErrors.text);
        Assert.False(game.animCombo.gameObject.activeSelf);
        // Leaving the next question unanswered is expected to add a second error within six
        // seconds without changing the score.
        Until(() => game.buttonsAnswers[0].btn.interactable);
        Until(() => game.txtErrors.text == "2", 6);
        Assert.Equal(expected.ToString(), game.txtScore.text);

        Answer(true);
        // The next hit after the errors starts the combo again, so the label reads X2.
        Assert.Equal("X2", game.txtCombo.text);
    }

    [Fact]
    public void LiveRankingShowsThePlayerAsYou()
    {
        Register();
        Join();
        Answer(true);
        RankingSlot first = Global.gameManager.rankingSlots[0];
        // The ranking refresh comes from the server, so the test waits for slot 0 to name the
        // player "YOU".
        Until(() => first.txtNick.text == "YOU");
        Assert.Equal("1", first.txtPosition.text);
        Assert.Equal(Global.gameManager.txtScore.text, first.txtScore.text);
    }

    [Fact]
    public void LiveRankingOutsideTheTopTenUsesTheEleventhSlot()
    {
        Shown("animCanvas plays EnterLogin");
        // Sets the player and feeds a ranking message directly, with no server: ten other players
        // score 199 down to 190, and userRank is 11.
        Global.player = new UserClass(new Dictionary<string, object> { ["nick"] = "me", ["nickToShow"] = "Me", ["_id"] = "1", ["maxScore"] = 0.0, ["maxHits"] = 0.0 });
        string rank = string.Join(",", Enumerable.Range(1, 10).Select(i => "{\"nick\":\"other" + i + "\",\"score\":" + (200 - i) + "}"));
        Global.gameManager.NewRankingGameReceived(SimpleJSON.JSON.Parse("{\"userRank\":11,\"rank\":[" + rank + "]}"));
        RankingSlot[] slots = Global.gameManager.rankingSlots;
        // The top ten fill slots 0 to 9; the player goes in the eleventh slot, where userRank 11
        // is shown as position 12.
        Until(() => slots[10].isOn);
        Assert.Equal("other10", slots[9].txtNick.text);
        Assert.Equal("12", slots[10].txtPosition.text);
        Assert.Equal("YOU", slots[10].txtNick.text);
    }

    [Fact]
    public void RoundEndLocksAnswersAndKeepsTheBestScoreOnTheServer()
    {
        Register();
        Join();
        Answer(true);
        GameManager game = Global.gameManager;
        // Round end can take up to 30 s. It locks every answer button, plays the end sound, copies
        // the score and one hit into the best values, and sends both to the server.
        Until(() => game.txtTimeLeftGame.text == "0", 30);
        Assert.All(game.buttonsAnswers, answer => Assert.False(answer.btn.interactable));
        Assert.Contains("sound plays clipEnd", lines);
        string score = game.txtScore.text;
        Assert.Equal(score, Global.loadingManager.txtBestScore.text);
        Assert.Equal("1", Global.loadingManager.txtBestHits.text);
        Shown("Socket.IO ack of maxScoreAndMaxHits: []");
        Shown("Socket.IO ack of finalScore: []");

        Scene.Do("click ButtonBackToMainMenu");
        Scene.Run(0.3f);
        // After leaving the round, the automatic sign-in on restart must bring the same best
        // values back from the server.
        Restart();
        Shown(Welcome);
        Assert.Equal(score, Global.loadingManager.txtBestScore.text);
        Assert.Equal("1", Global.loadingManager.txtBestHits.text);
    }

    [Fact]
    public void ServerTurnsToTheFinalRankingAndBackToANewGame()
    {
        Register();
        Join();
        // Answering until two seconds remain gives the player a score, so the player appears in
        // the final ranking.
        while (int.Parse(Global.gameManager.txtTimeLeftGame.text) > 2)
        {
            Answer(true);
        }
        lines.Clear();
        // The final table shows the player's nick with its bar in the ranking manager's player
        // colour, then the popup hides.
        Shown("animPopup/txtSubtitle = \"Loading rank...\"", 30);
        string slot = "holderSlotsRankingFinal/prefabSlotRankingFinal(Clone)/";
        Shown(slot + "txtNick = \"" + nick + "\"");
        Assert.Contains(slot + "imgBar colour " + Global.rankingManager.colorPlayer, lines);
        Shown("animPopup hidden");

        // After ExitRank the score resets to 0 and a new countdown starts. The first hit then
        // scores just the bar value, since the combo is back to 1.
        Shown("animRankingCanvas plays ExitRank", 10);
        Assert.Equal("0", Global.gameManager.txtScore.text);
        Shown("txtCountdown = \"3\"");
        Until(() => Global.gameManager.buttonsAnswers[0].btn.interactable);
        Assert.Contains(lines, line => line.StartsWith("txtQuestion = "));

        string points = Global.gameManager.txtTimerBar.text;
        Answer(true);
        Assert.Equal(points, Global.gameManager.txtScore.text);
        Assert.Contains("animCombo plays ComboEnter", lines);
    }

    [Fact]
    public void BackToTheMainMenuClosesTheSocketAndStopsTheRound()
    {
        Register();
        Join();
        // The first time-left line printed in the round is kept, so the rejoined round can be
        // compared with it.
        string roundStart = lines.First(line => line.StartsWith("txtTimeLeftGame = "));
        Scene.Do("click ButtonBackToMainMenu");
        Shown("animCanvas plays EnterStatsAndStartFromGame");
        Shown("Disconnect...");
        // 1.5 s lets the disconnect finish before joining again.
        Scene.Run(1.5f);

        lines.Clear();
        Join();
        // The rejoined round prints the same starting time-left line, so the earlier round did not
        // keep running.
        Assert.Equal(roundStart, lines.First(line => line.StartsWith("txtTimeLeftGame = ")));
    }

    [Fact]
    public void EmitGetFinalRankFillsTheFinalTableFromTheAck()
    {
        Register();
        Join();
        Answer(true);
        // Waits for the ranking at round end, then resets the flag so only the reply to the
        // EmitGetFinalRank click can set it again.
        Until(() => Global.rankingManager.rankingReceived, 30);
        Global.rankingManager.rankingReceived = false;
        lines.Clear();
        Scene.Do("click EmitGetFinalRank");
        Until(() => Global.rankingManager.rankingReceived);
        Assert.Contains("holderSlotsRankingFinal/prefabSlotRankingFinal(Clone)/txtNick = \"" + nick + "\"", lines);
    }

    [Fact]
    public void SendGameActionDataToServerIsAcked()
    {
        Register();
        // The countdown is not awaited; only the saveUser ack is needed before the chat-entry
        // event can be sent and acknowledged.
        Scene.Do("click ButtonPlayMainMenu");
        Shown("Socket.IO ack of saveUser: []");
        Scene.Do("click SendGameActionDataToServer");
        Shown("Socket.IO ack of entrarChat: []");
    }
}
