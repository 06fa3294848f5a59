// The scenes' content, the host's part: the objects each scene's scripts need, with their fields
// set as the scene would set them.
using UnityEngine;

public static class Scenes {
    public static void Register() {
        Host.RegisterScene("Intro", Intro);
        Host.RegisterScene("LevelLoader", () => LevelLoader());
    }

    /// <summary>The logo fades in; its end is the intro's end. The title waits, stopped.</summary>
    public static void Intro() {
        IntroManager intro = new GameObject("_IntroManager_").AddComponent<IntroManager>();

        TweenAlpha title = new GameObject("Title").AddComponent<TweenAlpha>();
        title.enabled = false;
        title.onFinished.Add(new EventDelegate(intro.OnTitleFinished));
        intro.TitleTween = title;

        TweenAlpha logo = new GameObject("Logo").AddComponent<TweenAlpha>();
        logo.duration = 2f;
        logo.onFinished.Add(new EventDelegate(intro.OnIntroFinished));
    }

    public static LevelLoader LevelLoader() {
        LevelLoader loader = new GameObject("_LevelLoader_").AddComponent<LevelLoader>();
        loader.ProgressLabel = new GameObject("Progress").AddComponent<UILabel>();
        loader.Hint = new GameObject("Hint").AddComponent<UILabel>();
        loader.Picture = new GameObject("Picture").AddComponent<UISprite>();
        loader.LoadingLight = new GameObject("LoadingLight").AddComponent<Light>();
        loader.Sprites = new string[] { "loading_bus", "loading_taxi" };
        loader.HintTexts = new string[] {
            "提示：到站后先停稳再开门。",
            "提示：完成任务可以获得经验值。",
            "提示：在设置中可以更换操控方式。"
        };
        return loader;
    }
}
