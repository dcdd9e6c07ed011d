/*
 * Drives the startup scene from splash to login or registration, then on to the stats screen.
 * Start runs a minimum delay before I_RegisterLogin.CheckConnection. Its answer returns through
 * HasConnection, which reads TypeLogin to show registration (0), login with the saved nick (1), or
 * an immediate saved login (2). The buttons validate lengths, show a loading panel and, after 1.5
 * seconds, call I_RegisterLogin, which replies via UserCreated or UserLogged. Those store the
 * player in Global, save credentials and login mode to PlayerPrefs, and animate into the menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class LoadingManager : MonoBehaviour {

	#region PUBLIC_VARIABLES
	public Animator animLogo;
	public Animator animPanelLoading;

	public Animator animCanvas;

	public Animator animLogin;

	public TMP_InputField inputNickRegister;
	public TMP_InputField inputPasswordRegister;

	public TMP_InputField inputNickLogin;
	public TMP_InputField inputPasswordLogin;

	public GameObject canvasLogin;
	public GameObject canvasRegister;

	public GameObject imgBtnLoginSignInAuto;
	public GameObject imgBtnRegisterSignInAuto;

	public Button btnErrorPanel;

	public Toggle toggleSignAutoLogin;
	public Toggle toggleSignAutoRegister;

	public TextMeshProUGUI txtWelcome;

	public TextMeshProUGUI txtBestScore;
	public TextMeshProUGUI txtBestHits;

	public TextMeshProUGUI txtStatusConnect;
	#endregion

	#region PRIVATE_VARIABLES
	/// <summary>
	/// TypeLogin as read when the connection succeeded. While it is 0, BtnSignInAutomatically does
	/// not write the preference.
	/// </summary>
	int typeOfLogin;

	private bool isLoadingFinished;

	/// <summary>
	/// Decides whether the next successful login or registration saves TypeLogin 2 (automatic) or 1
	/// (manual). It stays true when no preference exists.
	/// </summary>
	private bool signInAutomatic = true;
	#endregion

	#region UNITY_METHODS
	void Awake(){
		// Keeps the player running while unfocused, so coroutine timers and request callbacks keep
		// advancing.
		Application.runInBackground = true;
		Global.loadingManager = this;
	}

	// Use this for initialization
	void Start () {
		StartCoroutine (LoadingTimeMininum ());
		StartCoroutine (LogoAndTitleUp());

		// Only restores the toggles, flag and saved nick here; routing waits for HasConnection.
		// Mode 0 leaves the inspector toggles untouched.
		switch (PlayerPrefs.GetInt ("TypeLogin", 0)) {
		case 0:
			
			break;
		case 1:
			//Manual
			toggleSignAutoLogin.isOn = false;
			toggleSignAutoRegister.isOn = false;

			signInAutomatic = false;

			inputNickLogin.text = PlayerPrefs.GetString ("UserNick", string.Empty);
			break;
		case 2:
			toggleSignAutoLogin.isOn = true;
			toggleSignAutoRegister.isOn = true;
			//Automatic
			signInAutomatic = true;
			break;
		default :
			break;
		}
	}

	// Update is called once per frame
	void Update () {
		// The focus checks stop a Q typed into any of the four fields from clearing every saved
		// preference, including the nick, password and login mode.
		if(Input.GetKeyDown(KeyCode.Q) && !inputNickRegister.isFocused && !inputPasswordRegister.isFocused && !inputNickLogin.isFocused && !inputPasswordLogin.isFocused){
			PlayerPrefs.DeleteAll ();
		}
	}
	#endregion

	//---

	#region PUBLIC_METHODS
	public void BtnChangeLoginToRegister()
	{
		animLogin.Play ("LoginToRegister");
	}

	public void BtnChangeRegisterToLogin()
	{
		animLogin.Play ("RegisterToLogin");
	}

	/// <summary>
	/// Sets isLoadingFinished after one scaled second. LogoAndTitleUp waits on this flag.
	/// </summary>
	IEnumerator LoadingTimeMininum(){
		isLoadingFinished = false;
		yield return new WaitForSeconds (1.0f);
		isLoadingFinished = true;
	}

	/// <summary>
	/// Polls each frame until the flag is set, either by LoadingTimeMininum or by this loop's own
	/// deltaTime sum passing 1 second, then sends the connection check.
	/// </summary>
	IEnumerator LogoAndTitleUp(){
		float timeElapsed = 0;

		while (!isLoadingFinished) {
			timeElapsed += Time.deltaTime;

			if (timeElapsed > 1.0f) {
				isLoadingFinished = true;
			}
			yield return null;
		}

		Global.i_RegisterLogin.CheckConnection ();
	}

	/// <summary>
	/// A false answer idles the logo and offers a retry. A true answer lifts the logo and title and
	/// then routes by saved login mode.
	/// </summary>
	public void HasConnection(bool hasConnection){
		if (!hasConnection) {
			animLogo.Play ("Idle");

			Global.popupManager.ShowErrorPanel("Oh my god","Ha ocurrido un error", "Reintentar",5,
				()=>{
					ButtonRetryConnection();
				});

		} else {
			animLogo.Play ("LogoUp");
			animPanelLoading.Play ("TitleUp");
			LoadTypeOfLogin ();
		}
	}


	/// <summary>
	/// Mode 2 hides both forms and logs in from PlayerPrefs. Missing keys read as empty strings,
	/// and these go straight to LoginCoroutine without the length checks of BtnLoginContinue.
	/// </summary>
	void LoadTypeOfLogin(){
		typeOfLogin = PlayerPrefs.GetInt("TypeLogin", 0);

		txtStatusConnect.text = string.Empty;

		switch (typeOfLogin) {
		case 0:
			//Registro directo
			BtnChangeLoginToRegister();
			StartCoroutine (EnterLoginRegisterCoroutine());
			break;
		case 1:
			//Login directo, recogiendo nick
			BtnChangeRegisterToLogin();
			StartCoroutine (EnterLoginRegisterCoroutine());
			break;
		case 2:
			//Login directo, recogiendo password y nick
			canvasRegister.SetActive (false);
			canvasLogin.SetActive (false);

			Global.popupManager.ShowLoadingPanel ("Logging...");
			StartCoroutine (LoginCoroutine (PlayerPrefs.GetString ("UserNick", string.Empty), PlayerPrefs.GetString ("Password", string.Empty)));
			break;
		default :
			break;
		}
	}



	IEnumerator EnterLoginRegisterCoroutine(){
		// The login or register form starts its EnterLogin animation 0.6 seconds after the logo
		// and title animations begin.
		yield return new WaitForSeconds (0.6f);
		 animCanvas.Play ("EnterLogin");
	}

	//Button
	public void BtnRegisterContinue()
	{
		Global.soundManager.PlaySoundClick ();
		// The nick needs at least 4 characters and the password at least 6. No upper bound applies
		// here, unlike the login form.
		if (inputNickRegister.text.Length < 4) {
			Global.popupManager.ShowErrorPanel ("Ups...", "Username must have at least 4 characters.", "OK", 3,true);
			return;
		}

		if (inputPasswordRegister.text.Length < 6) {
			Global.popupManager.ShowErrorPanel ("Ups...", "Password must have at least 6 characters.", "OK", 3,true);
			return;
		}

		Global.popupManager.ShowLoadingPanel ("Registering...");
		StartCoroutine (RegisterCoroutine ());
	}

	IEnumerator RegisterCoroutine(){
		// The fields are read when the delay ends, not when the button was pressed.
		yield return new WaitForSeconds (1.5f);
		Global.i_RegisterLogin.RegisterUser (inputNickRegister.text , inputPasswordRegister.text );
	}

	//Button
	public void BtnLoginContinue()
	{
		Global.soundManager.PlaySoundClick ();

		// Accepts 4 to 15 characters for the nick and 6 to 40 for the password. Values that are
		// too long show the same messages as values that are too short.
		if (inputNickLogin.text.Length < 4 || inputNickLogin.text.Length >15 ) {
			Global.popupManager.ShowErrorPanel ("Ups...", "Username must have at least 4 characters.", "OK", 3,true);
			return;
		}

		if (inputPasswordLogin.text.Length < 6 || inputPasswordLogin.text.Length >40 ) {
			Global.popupManager.ShowErrorPanel ("Ups...", "Password must have at least 6 characters.", "OK", 3,true);

			return;
		}
		Global.popupManager.ShowLoadingPanel ("Logging...");
		StartCoroutine (LoginCoroutine (inputNickLogin.text,inputPasswordLogin.text));
	}

	IEnumerator LoginCoroutine(string nick, string password){
		yield return new WaitForSeconds (1.5f);
		Global.i_RegisterLogin.LoginUser (nick , password );
	}

	/// <summary>
	/// Reruns the startup sequence from the connection check. Both timing coroutines are restarted
	/// because LogoAndTitleUp waits on the flag that LoadingTimeMininum resets.
	/// </summary>
	public void ButtonRetryConnection(){
		Global.soundManager.PlaySoundClick ();
		Global.popupManager.ClosePopup ();
		animLogo.Play ("LogoLoading");
		txtStatusConnect.text = "Connecting...";

		StartCoroutine (LoadingTimeMininum ());
		StartCoroutine (LogoAndTitleUp());


	}

	/// <summary>
	/// Wired to the auto-sign-in toggles. The preference is changed only once a login mode exists,
	/// so on first registration the choice is saved by UserCreated instead.
	/// </summary>
	public void BtnSignInAutomatically(bool enabled){
		signInAutomatic = enabled;

		if (typeOfLogin != 0) {
			if (signInAutomatic) {
				PlayerPrefs.SetInt ("TypeLogin", 2);
			} else {
				PlayerPrefs.SetInt ("TypeLogin", 1);
			}
		}

	}

	public void UserCreated(UserClass user){
		
		Global.player = user;

		PlayerPrefs.SetString ("UserNick", user.nickToShow);
		// The next start either prefills this nick (mode 1) or logs in with the nick and this
		// password (mode 2).
		PlayerPrefs.SetString ("Password", inputPasswordRegister.text);

		if (signInAutomatic) {
			PlayerPrefs.SetInt ("TypeLogin", 2);
		}else{
			PlayerPrefs.SetInt ("TypeLogin", 1);
		}

		Global.popupManager.ClosePopup ();
		animCanvas.Play ("ExitLogin");
		StartCoroutine (EnterMainMenu ());
	}

	public void UserLogged(UserClass user){
		Global.player = user;

		// On an automatic login (mode 2) the field is empty, so this check keeps the stored
		// password instead of overwriting it.
		if (inputPasswordLogin.text.Length > 3) {
			PlayerPrefs.SetString ("Password", inputPasswordLogin.text);
		}


		PlayerPrefs.SetString ("UserNick", user.nickToShow);

		if (signInAutomatic) {
			PlayerPrefs.SetInt ("TypeLogin", 2);
		}else{
			PlayerPrefs.SetInt ("TypeLogin", 1);
		}

		Global.popupManager.ClosePopup ();
		animCanvas.Play ("ExitLogin");
		StartCoroutine (EnterMainMenu ());
	}

	IEnumerator EnterMainMenu(){
		// Needs Global.player, which is set just before this coroutine starts. <#6BF6E6> is a
		// TextMeshPro colour tag closed by </color>.
		txtWelcome.text = "Welcome <#6BF6E6>" + Global.player.nickToShow + "</color>";
		txtBestScore.text = Global.player.maxScore.ToString ();
		txtBestHits.text = Global.player.maxHits.ToString ();
		yield return new WaitForSeconds (0.8f);
		animCanvas.Play ("EnterStatsAndStart");
	}

	public void RestartLoginError(){
		// Mode 1 before reloading scene 0 sends the player to the login form with the saved nick
		// rather than retrying the rejected automatic login.
		PlayerPrefs.SetInt ("TypeLogin", 1);
		SceneManager.LoadScene (0);

	}
	#endregion

	//---

	#region PRIVATE_METHODS
	#endregion
}
