// The host's part of the engine: what the game's scene holds, each object named after the field it
// fills, wired as the scene wires it, and the typed lines that stand for a player's acts.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// Maps a name to the first object created under it in the current scene, so that Do can find
    /// what a typed line names; a later object with the same name is never stored here.
    /// </summary>
    private static readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();

    /// <summary>
    /// Registers the scene as scene 0 and loads it at the next frame.
    /// </summary>
    public static void Start()
    {
        SceneManager.RegisterScene(0, Build);
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Runs frames, about sixty a second, for that many seconds.
    /// </summary>
    public static void Run(float seconds)
    {
        // The loop is a do-while, so even Run(0) runs exactly one frame. Each pass sleeps 15 ms,
        // so Run(0.05f) from the main loop gives about three or four frames.
        var clock = Stopwatch.StartNew();
        do
        {
            Application.RunFrame();
            Thread.Sleep(15);
        }
        while (clock.Elapsed.TotalSeconds < seconds);
    }

    /// <summary>
    /// One typed line: "type FIELD TEXT" (an input field), "click NAME" (a button or a toggle),
    /// "key Q" or "wait SECONDS".
    /// </summary>
    public static void Do(string line)
    {
        // Splitting into at most three parts keeps the spaces in the typed text: "type inputNick
        // Big Bob" gives "type", "inputNick" and "Big Bob".
        string[] words = line.Trim().Split(' ', 3);
        // Target is null when the line has no second word or names no registered object. The ?. in
        // each case guard then makes the case fail, and the line falls through to the usage
        // message.
        GameObject target = words.Length > 1 && objects.TryGetValue(words[1], out GameObject found) ? found : null;
        switch (words[0])
        {
            case "type" when target?.GetComponent<TMP_InputField>() is TMP_InputField input:
                // As in the engine, the typed letters are keys down in a frame in which the field has the focus.
                input.text = words.Length > 2 ? words[2] : string.Empty;
                // Lowercasing makes 'Q' (81) into 'q' (113), the code of KeyCode.Q. Characters
                // whose code matches no KeyCode member are skipped rather than pressed.
                foreach (char letter in input.text.ToLowerInvariant())
                {
                    if (Enum.IsDefined(typeof(KeyCode), (int)letter))
                    {
                        Input.PressKey((KeyCode)letter);
                    }
                }
                // The field has focus only for the single frame of Run(0), which is the frame in
                // which the pressed keys are down.
                input.isFocused = true;
                Run(0);
                input.isFocused = false;
                break;
            // The Toggle case is tried before the Button case, so an object with both components
            // is toggled and its button is not clicked.
            case "click" when target?.GetComponent<Toggle>() is Toggle toggle:
                toggle.isOn = !toggle.isOn;
                break;
            case "click" when target?.GetComponent<Button>() is Button button:
                // An inactive object is reported as "not shown" even if its button is also not
                // interactable. Only an active but non-interactable button is reported as
                // "locked".
                if (!target.activeInHierarchy || !button.interactable)
                {
                    Console.WriteLine(words[1] + " is " + (target.activeInHierarchy ? "locked" : "not shown"));
                    break;
                }
                button.onClick.Invoke();
                break;
            case "key" when words.Length > 1 && Enum.TryParse(words[1], true, out KeyCode key):
                Input.PressKey(key);
                break;
            // The invariant culture makes "0.5" parse the same under any system locale.
            case "wait" when words.Length > 1 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                Run(seconds);
                break;
            default:
                Console.WriteLine("Type one of: type FIELD TEXT, click NAME, key Q, wait SECONDS");
                break;
        }
    }

    private static void Build()
    {
        // The dictionary is cleared so that names from an earlier load of the scene point at none
        // of the old objects.
        objects.Clear();
        var managers = new GameObject("Managers");
        PopupManager popup = managers.AddComponent<PopupManager>();
        SoundManager sound = managers.AddComponent<SoundManager>();
        LoadingManager loading = managers.AddComponent<LoadingManager>();
        I_RegisterLogin registerLogin = managers.AddComponent<I_RegisterLogin>();
        I_SocketManager socket = managers.AddComponent<I_SocketManager>();
        GameManager game = managers.AddComponent<GameManager>();
        RankingManager ranking = managers.AddComponent<RankingManager>();
        // All managers share one root object and are wired with a null parent, so their field
        // objects sit at the root.
        foreach (Component manager in new Component[] { popup, sound, loading, registerLogin, socket, game, ranking })
        {
            Wire(manager, null);
        }

        // The popup's button, texts and logo are moved under animPopup, which then starts
        // inactive. The button's label is moved under the button.
        foreach (Component part in new Component[] { popup.btnPopupPanel, popup.txtTitle, popup.txtSubtitle, popup.animLogo })
        {
            part.transform.parent = popup.animPopup.transform;
        }
        popup.txtBtn.transform.parent = popup.btnPopupPanel.transform;
        popup.animPopup.gameObject.SetActive(false);

        // The prefab slot's own fields are created as children of the prefab.
        Wire(ranking.prefabSlotRankingFinal.AddComponent<RankingGeneralSlot>(), ranking.prefabSlotRankingFinal.transform);
        ranking.colorPrimary = new Color(0.2f, 0.2f, 0.25f);
        ranking.colorSecondary = new Color(0.3f, 0.3f, 0.35f);
        ranking.colorPlayer = new Color(0.42f, 0.96f, 0.9f);
        game.whiteColor = new Color(1f, 1f, 1f);
        game.greyColor = new Color(0.6f, 0.6f, 0.6f);
        // Index 10 is the last of the eleven slots that Wire creates for the array.
        game.rankingSlots[10].txtNick.text = "YOU";

        // Both toggles are wired to the same handler.
        loading.toggleSignAutoLogin.onValueChanged.AddListener(loading.BtnSignInAutomatically);
        loading.toggleSignAutoRegister.onValueChanged.AddListener(loading.BtnSignInAutomatically);
        var buttons = new Dictionary<string, UnityAction>
        {
            ["BtnRegisterContinue"] = loading.BtnRegisterContinue,
            ["BtnLoginContinue"] = loading.BtnLoginContinue,
            ["BtnChangeLoginToRegister"] = loading.BtnChangeLoginToRegister,
            ["BtnChangeRegisterToLogin"] = loading.BtnChangeRegisterToLogin,
            ["ButtonPlayMainMenu"] = game.ButtonPlayMainMenu,
            ["ButtonBackToMainMenu"] = game.ButtonBackToMainMenu,
            ["EmitGetFinalRank"] = socket.EmitGetFinalRank,
            ["SendGameActionDataToServer"] = socket.SendGameActionDataToServer
        };
        // Each button object is named after the handler it calls, so "click BtnLoginContinue" runs
        // loading.BtnLoginContinue.
        foreach (KeyValuePair<string, UnityAction> button in buttons)
        {
            NewObject(button.Key, null).AddComponent<Button>().onClick.AddListener(button.Value);
        }
    }

    /// <summary>
    /// Fills each empty public field that holds a scene object: a new object named after the field
    /// (under parent), with the field's component; a clip of that name; the four answer buttons and
    /// the eleven ranking slots, each wired the same way.
    /// </summary>
    private static void Wire(Component owner, Transform parent)
    {
        foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            Type type = field.FieldType;
            // A field that already holds a value keeps it. Parts that Build has set before, or
            // that a field initializer made, are therefore left alone.
            if (field.GetValue(owner) != null)
            {
                continue;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                field.SetValue(owner, NewObject(field.Name, parent).AddComponent(type));
            }
            else if (type == typeof(GameObject))
            {
                field.SetValue(owner, NewObject(field.Name, parent));
            }
            else if (type == typeof(AudioClip))
            {
                field.SetValue(owner, new AudioClip { name = field.Name });
            }
            else if (type.IsArray && typeof(Component).IsAssignableFrom(type.GetElementType()))
            {
                // Only ButtonQuestions arrays get four items; every other component array gets
                // eleven.
                Array items = Array.CreateInstance(type.GetElementType(), type == typeof(ButtonQuestions[]) ? 4 : 11);
                for (int i = 0; i < items.Length; i++)
                {
                    // Items are numbered from one: a field named rankingSlots gives rankingSlots1
                    // through rankingSlots11.
                    GameObject item = NewObject(field.Name + (i + 1), parent);
                    var component = item.AddComponent(type.GetElementType());
                    if (component is ButtonQuestions answer)
                    {
                        // Each answer button starts non-interactable, and clicking it calls that
                        // answer's ButtonClicked.
                        answer.btn = item.AddComponent<Button>();
                        answer.btn.interactable = false;
                        answer.btn.onClick.AddListener(answer.ButtonClicked);
                    }
                    // Each item's own fields are made as its children. Items of the same type
                    // therefore create children with the same names, and only the first of each
                    // name can be reached by Do.
                    Wire(component, item.transform);
                    items.SetValue(component, i);
                }
                field.SetValue(owner, items);
            }
        }
    }

    private static GameObject NewObject(string name, Transform parent)
    {
        var created = new GameObject(name);
        created.transform.parent = parent;
        // TryAdd keeps the first object of a name, so a duplicate name does not throw.
        objects.TryAdd(name, created);
        return created;
    }
}
