/*
 * Player profile read from a string-keyed dictionary, with each value converted by System.Convert;
 * GameManager raises maxScore and maxHits when a session beats them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UserClass
{
    public string nick;
    public string nickToShow;
    public string _id;
    public int maxScore;
    public int maxHits;

    public UserClass(IDictionary<string, object> dict)
    {
        nick = System.Convert.ToString(dict["nick"]);
        nickToShow = System.Convert.ToString(dict["nickToShow"]);
        _id = System.Convert.ToString(dict["_id"]);
        maxScore = System.Convert.ToInt32(dict["maxScore"]);
        maxHits = System.Convert.ToInt32(dict["maxHits"]);
    }
}
