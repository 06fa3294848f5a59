/*
 * Tests of program start: booting through the intro, the title waiting for a slow sign-in, Escape
 * to quit, and the level loader's hint, progress and scene switch. Each test resets the run and
 * registers the scenes so that Host.LoadScene can build them.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StartTests {
    public StartTests() {
        TestHost.Start();
        Scenes.Register();
    }

    [Fact]
    public void BootRunsFromIntroThroughLoaderToMenu() {
        // A signed-in user makes sign-in finish at once, so Boot should pass through Intro,
        // LevelLoader and Menu in that order, with the biller and the services ready.
        Host.SignedInUser = "driver";
        Program.Boot();

        LocalPlayer local = LocalPlayer.Instance();
        Assert.Equal(new List<string> { "Intro", "LevelLoader", "Menu" }, Host.LoadedScenes);
        Assert.True(PTSGlobals.BillerReady);
        Assert.True(local.Services);
        Assert.True(Time.time < 3f);  // sign-in came before the intro's end: the title did not wait
    }

    [Fact]
    public void TitleWaitsForSlowSignInThatFails() {
        Host.SignInSeconds = 5f;
        Host.LoadScene("Intro");
        LocalPlayer local = LocalPlayer.Instance();

        // With a 5 s sign-in, the test expects the intro to be still running at 5.9 s, the sign-in
        // marked complete with services off, and LevelLoader to be reached 0.3 s later.
        Host.Run(5.9f);  // intro ends at 2 s, the title plays and waits for sign-in, then plays back
        Assert.Equal("Intro", Host.Scene);
        Assert.True(local.ServiceInitializeCompleted);
        Assert.False(local.Services);

        Host.Run(0.3f);
        Assert.Equal("LevelLoader", Host.Scene);
        Assert.Equal("Menu", PTSGlobals.NextLevelName);
    }

    [Fact]
    public void EscapeQuits() {
        Host.LoadScene("Intro");
        Host.Step();
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void LoaderShowsHintAndProgressThenLoadsNextLevel() {
        LevelLoader loader = null;
        // The factory keeps a reference to the loader it builds, so the test can read its labels.
        Host.RegisterScene("LevelLoader", () => loader = Scenes.LevelLoader());
        Host.SetScreen(2400, 1080);
        LocalPlayer local = LocalPlayer.Instance();  // low quality: the default
        local.LoadAdOnLevelLoad = true;
        PTSGlobals.NextLevelName = "Menu";

        Host.LoadScene("LevelLoader");
        // At the default low quality, 2400x1080 is expected to become 1600x720, each side divided
        // by 1.5.
        Assert.Equal(1600, Screen.width);
        Assert.Equal(720, Screen.height);
        Assert.Equal(new List<string> { "StaticInterop.loadMainAd" }, AndroidJavaObject.Calls);
        Assert.False(local.LoadAdOnLevelLoad);

        Host.Step();
        Assert.Contains(loader.Hint.text, loader.HintTexts);
        Assert.Equal("加载中... 0%", loader.ProgressLabel.text);
        Host.Run(0.5f);
        Assert.Null(PTSGlobals.NextLevelName);

        List<string> shown = new List<string>();
        while (Host.Scene == "LevelLoader") {
            Host.Step();
            // The loader is destroyed when the scene changes; a destroyed Unity object converts to
            // false, so only the labels of a live loader are collected.
            if (loader) shown.Add(loader.ProgressLabel.text);
        }
        Assert.Contains("加载中... 50%", shown);
        Assert.Equal("Menu", Host.Scene);
    }
}
