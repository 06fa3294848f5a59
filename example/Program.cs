// The start: plays the engine's part for the game's first scenes (Intro, LevelLoader, Menu) and
// prints what the game logs and shows.
using System;
using System.IO;
using UnityEngine;

public static class Program {
    public static void Main() {
        Host.SetPersistentDataPath(Path.Combine(AppContext.BaseDirectory, "persistent"));
        Host.EchoLabels = true;
        Scenes.Register();
        Boot();

        Host.Run(1f);
        LocalPlayer local = LocalPlayer.Instance();
        Debug.Log("[Host] profile '" + local.ActiveProfile.Name + "', XP " + local.XP);
        Debug.Log("[Host] menu sheet shown: " + ShownSheet());
    }

    /// <summary>Steps frames from the first scene until the menu is loaded (or the game quits).</summary>
    public static void Boot() {
        Host.LoadScene("Intro");
        while (Host.Scene != "Menu" && !Host.QuitRequested && Time.time < 60f) Host.Step();
    }

    static string ShownSheet() {
        foreach (MenuSheet sheet in Scenes.MainMenu.Sheets) {
            if (sheet.gameObject.activeSelf) return sheet.name;
        }
        return "none";
    }
}
