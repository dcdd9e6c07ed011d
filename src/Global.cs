/*
 * Static registry through which the managers reach each other, plus the logged-in player, the
 * current screen code and a list shuffle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class Global
{
    public static LoadingManager loadingManager;
    public static I_RegisterLogin i_RegisterLogin;
    public static I_SocketManager i_SocketManager;
    public static GameManager gameManager;
    public static PopupManager popupManager;
    public static UserClass player;
    public static SoundManager soundManager;
    public static RankingManager rankingManager;
    private static System.Random rng = new System.Random();

    public static int playerScreen = 0;

    /// <summary>
    /// In-place Fisher–Yates shuffle: each pass swaps position n with a random index from 0 to n.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
}
