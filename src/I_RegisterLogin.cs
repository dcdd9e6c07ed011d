/*
 * Sends the HTTP calls for the connection check, registration and login, and routes each outcome
 * to the loading screen or the error popup. Each request method builds a BestHTTP request with a
 * 5-second timeout. Its callback switches on the final request state. A successful Finished
 * response is decoded as a JSON object, and one recognised key is handed to Global.loadingManager.
 * A failed status or a transport failure opens Global.popupManager's error panel. Awake registers
 * the instance in Global, and Start picks the base URL from the production flag, so requests
 * belong after Start.
 */
using BestHTTP;
using BestHTTP.JSON;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class I_RegisterLogin : MonoBehaviour
{	
	#region PUBLIC_VARIABLE
	/// <summary>
	/// Read by this class's Start and by I_SocketManager.Start. True keeps the remote server
	/// address, and false switches both the HTTP and socket URLs to localhost port 3000.
	/// </summary>
	public bool production;
	#endregion

	//---

	#region PRIVATE_VARIABLES
	string urlServer = "http://203.0.113.10:3000/" ;
	/// <summary>
	/// Byte lengths used by Hash: a 16-byte random salt followed by a 20-byte derived key, 36 bytes
	/// in all before Base64 encoding.
	/// </summary>
	private const int SaltSize = 16;
	private const int HashSize = 20;
	#endregion

	//---

	#region UNITY_METHODS
	private void Awake()
	{
		// Assigned in Awake so that Start methods elsewhere, such as I_SocketManager's, can
		// already reach this instance through Global.
		Global.i_RegisterLogin = this;
	}

	private void Start ()
	{
		// The base URL ends in a slash, so endpoint names like "login" are appended directly.
		urlServer = production ? urlServer : "http://localhost:3000/";
	}
	#endregion

	//---

	#region PUBLIC_METHODS

	public void CheckConnection()
	{
		// GETs the connection endpoint. Only an "ok" entry in the reply is acted on, and its value
		// is passed as a bool to HasConnection; a reply without that key triggers nothing.
		HTTPRequest request = new HTTPRequest (new Uri (urlServer + "connection"), HTTPMethods.Get, (req, resp) => {
			string txt = string.Empty;

			switch (req.State) {
			// The request finished without any problem.
			case HTTPRequestStates.Finished:
				if (resp.IsSuccess) {
					Dictionary<string,object> d = Json.Decode( resp.DataAsText ) as Dictionary<string,object>;
					foreach(KeyValuePair<string,object> kvp in d){
						if(kvp.Key == "ok")
						{
							Global.loadingManager.HasConnection((bool)kvp.Value);
						}
					}
				}
				else {
					txt = string.Format ("Request Finished Successfully, but the server sent an error. Status Code: {0}-{1} Message: {2}",
						resp.StatusCode,
						resp.Message,
						resp.DataAsText);

					// Every failure branch here offers ButtonRetryConnection, which waits out the
					// loading delay and calls CheckConnection again.
					Global.popupManager.ShowErrorPanel("Error!!!",txt, "REtry",5,()=>{ Global.loadingManager.ButtonRetryConnection(); });
				}
				break;

				// The request finished with an unexpected error. The request's Exception property may contain more info about the error.
			case HTTPRequestStates.Error:
				txt = "Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message) : "No Exception");

				Global.popupManager.ShowErrorPanel("Error!!!",txt, "REtry",5,()=>{ Global.loadingManager.ButtonRetryConnection(); });
				break;

				// The request aborted, initiated by the user.
			case HTTPRequestStates.Aborted:
				txt = "Request Aborted!";

				Global.popupManager.ShowErrorPanel("Error!!!",txt, "REtry",5,()=>{ Global.loadingManager.ButtonRetryConnection(); });
				break;

				// Ceonnecting to the server is timed out.
			case HTTPRequestStates.ConnectionTimedOut:
				txt = "Connection Timed Out!";

				Global.popupManager.ShowErrorPanel("Error!!!",txt, "REtry",5,()=>{ Global.loadingManager.ButtonRetryConnection(); });
				break;

				// The request didn't finished in the given time.
			case HTTPRequestStates.TimedOut:
				txt = "Processing the request Timed Out!";

				Global.popupManager.ShowErrorPanel("Error!!!",txt, "REtry",5,()=>{ Global.loadingManager.ButtonRetryConnection(); });
				break;
			}
        });
		// Timeout bounds the whole request, so a reply slower than 5 seconds ends in the TimedOut
		// case.
		request.Timeout = TimeSpan.FromSeconds(5);
		request.Send();
	}

	/// <summary>
	/// Maps a request state to a short message. Only Aborted has its own text, and every other
	/// state yields the default string.
	/// </summary>
	private string ReturnStringError(HTTPRequestStates state){
		switch (state) {
		// The request aborted, initiated by the user.
		case HTTPRequestStates.Aborted:
			return "Request Aborted!";
		}

		return "Error default";
	}


	/// <summary>
	/// POSTs the account to the user endpoint. On success the "user" object from the reply becomes
	/// a UserClass passed to UserCreated.
	/// </summary>
	public void RegisterUser(string nick, string password)
	{

		HTTPRequest request = new HTTPRequest (new Uri (urlServer+"user"), HTTPMethods.Post, (req, resp) => {
			string txt = string.Empty;

			switch (req.State) {
			// The request finished without any problem.
			case HTTPRequestStates.Finished:
				if (resp.IsSuccess) {
					
					Dictionary<string,object> d = Json.Decode( resp.DataAsText ) as Dictionary<string,object>;
					foreach(KeyValuePair<string,object> kvp in d){
						if(kvp.Key == "user")
						{
							
							UserClass newUserInfo = new UserClass((IDictionary<string,object>)kvp.Value);
							Global.loadingManager.UserCreated(newUserInfo);
						}
					}
				}
				else {
					txt = string.Format ("Request Finished Successfully, but the server sent an error. Status Code: {0}-{1} Message: {2}",
						resp.StatusCode,
						resp.Message,
						resp.DataAsText);
					// The formatted status text is replaced, so any non-success status is shown to
					// the player as a taken username. The bool overload attaches no follow-up
					// action.
					txt = "Username is already in use.";

					Global.popupManager.ShowErrorPanel("Ups...",txt, "OK",3,true);
				}
				break;

				// The request finished with an unexpected error. The request's Exception property may contain more info about the error.
			case HTTPRequestStates.Error:
				txt = "Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message) : "No Exception");

				Global.popupManager.ShowErrorPanel("Error!!!",txt, "OK",5,()=>{ Global.loadingManager.ButtonRetryConnection(); });
				break;

				// The request aborted, initiated by the user.
			case HTTPRequestStates.Aborted:
				txt = "Request Aborted!";

				Global.popupManager.ShowErrorPanel("Error!!!",txt, "OK",5,()=>{ Global.loadingManager.ButtonRetryConnection(); });
				break;

				// Ceonnecting to the server is timed out.
			case HTTPRequestStates.ConnectionTimedOut:
				txt = "Connection Timed Out!";

				Global.popupManager.ShowErrorPanel("Error!!!",txt, "OK",5,()=>{ Global.loadingManager.ButtonRetryConnection(); });
				break;

				// The request didn't finished in the given time.
			case HTTPRequestStates.TimedOut:
				txt = "Processing the request Timed Out!";

				Global.popupManager.ShowErrorPanel("Error!!!",txt, "OK",5,()=>{ Global.loadingManager.ButtonRetryConnection(); });
				break;
			}
		});

		// The nick is sent twice: lower-cased as the lookup key, and as typed for display. For
		// example, "Alex" is stored as "alex" with nickToShow "Alex", and a later login typed
		// "ALEX" also sends "alex".
		request.AddField("nick", nick.ToLower());
		request.AddField("nickToShow", nick);
		request.AddField("password", password);
		request.Timeout = TimeSpan.FromSeconds(5);
		request.Send();
	}

	public void LoginUser(string nick, string password)
	{
		// Same flow as RegisterUser against the login endpoint, sending only the lower-cased nick.
		// Success passes the "user" object to UserLogged. Any non-success status shows an
		// invalid-credentials panel whose action, RestartLoginError, switches to manual login and
		// reloads scene 0.
		HTTPRequest request = new HTTPRequest (new Uri (urlServer+"login"), HTTPMethods.Post, (req, resp) => {
			string txt = string.Empty;

			switch (req.State) {
			// The request finished without any problem.
			case HTTPRequestStates.Finished:
				if (resp.IsSuccess) {

					Dictionary<string,object> d = Json.Decode( resp.DataAsText ) as Dictionary<string,object>;

					foreach(KeyValuePair<string,object> kvp in d){
						if(kvp.Key == "user")
						{
							UserClass newUserInfo = new UserClass((IDictionary<string,object>)kvp.Value);
							Global.loadingManager.UserLogged(newUserInfo);
						}
					}
				}
				else {
					txt = string.Format ("Request Finished Successfully, but the server sent an error. Status Code: {0}-{1} Message: {2}",
						resp.StatusCode,
						resp.Message,
						resp.DataAsText);
					txt = "Username is already in use.";

					Global.popupManager.ShowErrorPanel("Ups...","Invalid username or password", "OK",3, ()=>{ Global.loadingManager.RestartLoginError(); });
				}
				break;

				// The request finished with an unexpected error. The request's Exception property may contain more info about the error.
			case HTTPRequestStates.Error:
				txt = "Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message) : "No Exception");

				// Transport failures restart from the connection check rather than resending the
				// login.
				Global.popupManager.ShowErrorPanel("Error!!!",txt, "OK",5,()=>{ Global.loadingManager.ButtonRetryConnection(); });
				break;

				// The request aborted, initiated by the user.
			case HTTPRequestStates.Aborted:
				txt = "Request Aborted!";

				Global.popupManager.ShowErrorPanel("Error!!!",txt, "OK",5,()=>{ Global.loadingManager.ButtonRetryConnection(); });
				break;

				// Ceonnecting to the server is timed out.
			case HTTPRequestStates.ConnectionTimedOut:
				txt = "Connection Timed Out!";

				Global.popupManager.ShowErrorPanel("Error!!!",txt, "OK",5,()=>{ Global.loadingManager.ButtonRetryConnection(); });
				break;

				// The request didn't finished in the given time.
			case HTTPRequestStates.TimedOut:
				txt = "Processing the request Timed Out!";

				Global.popupManager.ShowErrorPanel("Error!!!",txt, "OK",5,()=>{ Global.loadingManager.ButtonRetryConnection(); });
				break;
			}
		});
		request.AddField("nick", nick.ToLower());
		request.AddField("password", password);
		request.Timeout = TimeSpan.FromSeconds(5);
		request.Send();
	}

	/// <summary>
	/// Derives a PBKDF2 key with Rfc2898DeriveBytes from the password and a fresh random salt. Two
	/// calls with the same password and iterations therefore give different strings, and derivation
	/// time grows with iterations.
	/// </summary>
	public static string Hash(string password, int iterations)
	{
		//Create Salt
		RNGCryptoServiceProvider csprng = new RNGCryptoServiceProvider();
		byte[] salt = new byte[SaltSize];
		csprng.GetBytes(salt);

		//Create Hash
		var rfc = new Rfc2898DeriveBytes(password, salt, iterations);
		byte[] hash = rfc.GetBytes(HashSize);

		//combine salt and hash
		byte[] hashBytes = new byte[SaltSize + HashSize];
		// The salt fills bytes 0 to 15 so that a verifier can split it back off, and the key fills
		// bytes 16 to 35.
		Array.Copy(salt, 0, hashBytes, 0, SaltSize);
		Array.Copy(hash, 0, hashBytes, SaltSize, HashSize);

		//convert to base64
		string base64Hash = Convert.ToBase64String(hashBytes);


		// The result is "$MYHASH$V1$", the iteration count, "$", then 48 Base64 characters: 36
		// bytes make 12 groups of 3, each giving 4 characters with no padding. For 10000
		// iterations the string begins "$MYHASH$V1$10000$".
		return string.Format("$MYHASH$V1${0}${1}", iterations, base64Hash);
	}


	#endregion

	#region PRIVATE_METHODS
	#endregion
}
