/*
 * Holds the game's Socket.IO connection and bridges it to the game, ranking and player objects
 * reached through Global. ConnectToSocket builds a SocketManager over WebSocket with manual
 * connect and up to three reconnection attempts one second apart. It registers the handlers and
 * then opens the connection. The Emit methods use mySocket, so they need that setup first.
 * Incoming game events are parsed from the packet text, and element 1 is forwarded to the matching
 * manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;
using BestHTTP.SocketIO;
using BestHTTP.SocketIO.Events;
using SimpleJSON;

public class I_SocketManager : MonoBehaviour
{

	#region PUBLIC_VARIABLES
	[HideInInspector]
	public string namespaceForCurrentPlayer;

	[HideInInspector]
	public SocketManager socketManagerRef;

	[HideInInspector]
	public Socket mySocket;
	#endregion

	/// <summary>
	/// Socket.IO endpoint; Start replaces it with the local address when production is off.
	/// </summary>
	string urlServer = "http://203.0.113.10:3000/socket.io/";

	SocketOptions options;

	#region UNITY_METHODS
	void Awake ()
	{
		Global.i_SocketManager = this;
	}

	// Use this for initialization
	void Start ()
	{
		// Relies on Global.i_RegisterLogin, which I_RegisterLogin assigns in its Awake before
		// Start methods run.
		urlServer = Global.i_RegisterLogin.production ? urlServer : "http://localhost:3000/socket.io/";

	}

	// Update is called once per frame
	void Update ()
	{

	}
	#endregion

	//---

	#region PUBLIC_METHODS
	public void CreateSocketRef ()
	{
		// Each call creates fresh options and a new SocketManager, replacing the previous
		// references. AutoConnect is false, so nothing connects until Open, and all handlers below
		// are attached before any event can arrive.
		options = new SocketOptions ();
		options.ReconnectionAttempts = 3;
		options.AutoConnect = false;
		options.ReconnectionDelay = TimeSpan.FromMilliseconds (1000);
		options.ConnectWith = BestHTTP.SocketIO.Transports.TransportTypes.WebSocket;

		//Initialize the SocketManager
		socketManagerRef = new SocketManager (new Uri (urlServer), options);

		//Subscribe to various Socket.IO events
		socketManagerRef.Socket.On (SocketIOEventTypes.Error, OnError);

		mySocket = socketManagerRef.Socket;
		// The connection-lifecycle events are only logged.
		mySocket.On ("connect", OnConnect);
		mySocket.On ("reconnect", OnReConnect);
		mySocket.On ("reconnecting", OnReConnecting);
		mySocket.On ("reconnect_attempt", OnReConnectAttempt);
		mySocket.On ("reconnect_failed", OnReConnectFailed);
		mySocket.On ("disconnect", OnDisconnect);

		// Game events: each handler reads the first argument the server sends with the event.
		mySocket.On ("gameInfo", GameInfoReceived);
		mySocket.On ("changeScreen", ChangeScreenReceived);
		mySocket.On ("questions", QuestionsReceived);
		mySocket.On ("time", TimeReceived);

		mySocket.On ("rankingGame", RankingReceived);
		mySocket.On ("finalRanking", FinalRankingReceived);
	}

	public void ConnectToSocket(){
		// Building the manager before Open keeps the handler registration ahead of the connection.
		CreateSocketRef ();
		socketManagerRef.Open();
	}

	public void SendGameActionDataToServer ()
	{
		// Emits a fixed name and room pair on the entrarChat event; the acknowledgement callback
		// is empty.
		Dictionary<string, object> tempDictionaryToSend = new Dictionary<string, object> ();

		tempDictionaryToSend.Add ("nombre", "Jugador");
		tempDictionaryToSend.Add ("sala", "Juegos");

		mySocket.Emit ("entrarChat", OnSendEmitDataToServerCallBack, tempDictionaryToSend);
	}

	public void EmitSaveUser(){
		Dictionary<string, object> dict = new Dictionary<string, object> ();

		// Reads Global.player, which UserCreated or UserLogged sets, so it needs a completed
		// login.
		dict.Add ("idMongo", Global.player._id);
		dict.Add ("nick", Global.player.nickToShow);

		mySocket.Emit ("saveUser", SaveUserCallback, dict);
	}

	void SaveUserCallback(Socket socket, Packet packet, params object[] args){
	}

	public void EmitScore(int score){
		Dictionary<string, object> dict = new Dictionary<string, object> ();

		dict.Add ("score", score);

		// The acknowledgement callbacks for the score emits have empty bodies, so replies to them
		// are ignored.
		mySocket.Emit ("score", ScoreCallback, dict);
	}

	void ScoreCallback(Socket socket, Packet packet, params object[] args){
	}

	public void EmitFinalScore(int fails, int hits, int score){
		Dictionary<string, object> dict = new Dictionary<string, object> ();

		dict.Add ("nick", Global.player.nickToShow);
		dict.Add ("fails", fails);
		dict.Add ("hits", hits);
		dict.Add ("score", score);

		mySocket.Emit ("finalScore", FinalScoreCallback, dict);
	}

	void FinalScoreCallback(Socket socket, Packet packet, params object[] args){
	}

	public void EmitMaxScoreAndMaxHits(int score, int hits){
		Dictionary<string, object> dict = new Dictionary<string, object> ();

		dict.Add ("idMongo", Global.player._id);
		dict.Add ("maxScore", score);
		dict.Add ("maxHits", hits);

		mySocket.Emit ("maxScoreAndMaxHits", MaxScoreCallback, dict);
	}
	void MaxScoreCallback(Socket socket, Packet packet, params object[] args){
	}

	public void EmitGetFinalRank(){
		// Sends the literal "data" as the argument. The reply's element 1 goes to rankingManager,
		// the same target as the finalRanking event.
		mySocket.Emit ("getFinalRanking", GetFinalRankCallback, "data");
	}

	void GetFinalRankCallback(Socket socket, Packet packet, params object[] args){
		// The packet text is parsed as a JSON array. For an event the name sits at index 0, so
		// data[1] is the first argument.
		JSONNode data = JSON.Parse(packet.ToString());
		Global.rankingManager.FinalRankingReceived (data[1]);
	}
	#endregion

	#region SOCKETS_PRIVATE_METHODS
	void OnSendEmitDataToServerCallBack (Socket socket, Packet packet, params object[] args)
	{
	}

	void OnError (Socket socket, Packet packet, params object[] args)
	{
		// args[0] is the error object BestHTTP passes with the Error event.
		Debug.Log (string.Format ("--ERROR: {0} --\n", args [0]));
	}

	void GameInfoReceived (Socket socket, Packet packet, params object[] args){
		JSONNode data = JSON.Parse(packet.ToString());
		Global.gameManager.ConnectionToSocketSuccess(data[1]);
	}

	void RankingReceived (Socket socket, Packet packet, params object[] args){
		JSONNode data = JSON.Parse(packet.ToString());
		Global.gameManager.NewRankingGameReceived (data [1]);
	}

	void FinalRankingReceived (Socket socket, Packet packet, params object[] args){
		JSONNode data = JSON.Parse(packet.ToString());
		Global.rankingManager.FinalRankingReceived (data [1]);
	}

	void ChangeScreenReceived (Socket socket, Packet packet, params object[] args){
		JSONNode data = JSON.Parse(packet.ToString());
		Global.gameManager.ChangeToScreenFromServer (data [1]);
	}

	void QuestionsReceived (Socket socket, Packet packet, params object[] args){
		JSONNode data = JSON.Parse(packet.ToString());
		Global.gameManager.NewQuestionsReceived (data [1]);
	}

	void TimeReceived (Socket socket, Packet packet, params object[] args){
		JSONNode data = JSON.Parse(packet.ToString());
		// For example, a packet reading ["time",30] gives data[1] = 30, which AsInt turns into the
		// int passed on.
		Global.gameManager.NewTimeReceived (data [1].AsInt);
	}

	// Reconnection events
	void OnConnect (Socket socket, Packet packet, params object[] args) {
		Debug.Log ("Connect...");
	}

	void OnReConnect (Socket socket, Packet packet, params object[] args) {
		Debug.Log ("Re-Connect...");
	}

	void OnReConnecting (Socket socket, Packet packet, params object[] args) {
		Debug.Log ("Re-Connecting...");
	}

	void OnReConnectAttempt (Socket socket, Packet packet, params object[] args) {
		Debug.Log ("Re-Connect Attempt...");
	}
	void OnReConnectFailed (Socket socket, Packet packet, params object[] args) {
		Debug.Log ("Re-ConnectFailed...");
	}
	void OnDisconnect (Socket socket, Packet packet, params object[] args) {
		Debug.Log ("Disconnect...");
	}
	#endregion
}
