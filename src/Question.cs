/*
 * Turns a server question into display form: the operation string o becomes the question text, and
 * r, the right result, is mixed with three nearby wrong results.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Question
{
    public string o;
    public int r;
    public string question;
    public int[] answers;

    public void CreateQuestion()
    {
        // o is split on '|', each token is mapped and joined with single spaces, and the trailing
        // space is then dropped.
        var splitOperator = o.Split('|');
        question = string.Empty;
        for (int i = 0; i < splitOperator.Length; i++)
        {
            question += ReturnTypeOfSimbol(splitOperator[i]);
            question += " ";
        }
        question = question.Remove(question.Length - 1);

        CreateAnswers();
    }

    private void CreateAnswers()
    {
        List<int> list = new List<int>();
        list.Add(r);

        for (int i = 0; i < 3; i++)
        {
            // Unity's integer Range excludes its upper end, so r = 7 draws from 4 to 9; redraws
            // keep all four values distinct.
            int num = UnityEngine.Random.Range(r - 3, r + 3);
            while (list.IndexOf(num) != -1)
            {
                num = UnityEngine.Random.Range(r - 3, r + 3);
            }
            list.Add(num);
        }
        list.Shuffle();
        answers = list.ToArray();
    }

    private string ReturnTypeOfSimbol(string symbol)
    {
        switch (symbol)
        {
            case "a":
                return "<sprite=0 color=#6BF6E6FF>";

            case "b":
                return "<sprite=1 color=#6BF6E6FF>";

            case "c":
                return "<sprite=2 color=#6BF6E6FF>";

            case "d":
                return "<sprite=3 color=#6BF6E6FF>";

            case "e":
                return "<sprite=4 color=#6BF6E6FF>";

            case "f":
                return "<sprite=5 color=#9C9C9CFF>";

            default:
                break;
        }
        // Tokens a to f become TextMeshPro sprite tags; anything else is shown as written.
        return symbol;
    }

}
