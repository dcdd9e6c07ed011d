/*
 * Data for one session: id, screen status, seconds and questions.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;

[Serializable]
public class GameInfo
{
    public int gameId;
    public string statusGame;
    public int timeGame;
    public Question[] questions;
}
