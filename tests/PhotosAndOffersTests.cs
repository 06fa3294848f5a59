/*
 * Checks the photos sheet and the ad-offer sheet. The photos sheet lists PTS_n.jpg files from _dir
 * newest first, loads their images only after the carousel is centred, and deletes a photo when
 * its button is tapped. The offer sheet enables its buttons from IronSource.Agent availability and
 * credits rewarded-video XP only after a delay. The credited XP is saved, and a new run over the
 * same directory loads it back.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class PhotosAndOffersTests {
    readonly string _dir;

    public PhotosAndOffersTests() {
        _dir = TestHost.Start();
    }

    [Fact]
    public void PhotosListNewestFirstLoadAfterSettlingAndDelete() {
        // One-byte files with different contents show which image ends up in which grid child.
        File.WriteAllBytes(Path.Combine(_dir, "PTS_0.jpg"), new byte[] { 0 });
        File.WriteAllBytes(Path.Combine(_dir, "PTS_1.jpg"), new byte[] { 1 });
        MenuScene scene = new MenuScene();
        PhotosSheet photos = scene.Sheet<PhotosSheet>();
        scene.Show(photos);
        Transform first = photos.Grid.transform.GetChild(0), second = photos.Grid.transform.GetChild(1);
        // PTS_1 is newest, so it is child 0, labelled 1 / 2.
        Assert.Equal("1 / 2", ((UILabel)first.GetComponent<WidgetHelper>().Widgets[0]).text);
        Assert.Equal("2 / 2", ((UILabel)second.GetComponent<WidgetHelper>().Widgets[0]).text);
        Host.Run(1f);
        // Without centring, no image is loaded even after a second.
        Assert.Null(first.GetComponent<UITexture>().mainTexture);

        // Centring on the first photo and waiting half a second loads both textures, each from its
        // own file.
        photos.CoC.CenterOn(first);
        Host.Run(0.5f);
        Assert.Equal(new byte[] { 1 }, ((Texture2D)first.GetComponent<UITexture>().mainTexture)._image);
        Assert.Equal(new byte[] { 0 }, ((Texture2D)second.GetComponent<UITexture>().mainTexture)._image);
        Assert.False(first.GetComponent<WidgetHelper>().Objects[0].activeSelf);

        // Tapping the photo's button deletes PTS_1.jpg and renumbers the remaining photo to 1 / 1.
        Host.Tap(first.gameObject.GetComponentInChildren<UIButton>());
        Assert.False(File.Exists(Path.Combine(_dir, "PTS_1.jpg")));
        Assert.Equal("1 / 1", ((UILabel)first.GetComponent<WidgetHelper>().Widgets[0]).text);
    }

    [Fact]
    public void WatchedVideoCountsUpItsXPAndAddsItOnce() {
        MenuScene scene = new MenuScene();
        LocalPlayer local = LocalPlayer.Instance();
        scene.Show(scene.Sheet<PhotosSheet>());
        // An empty photo folder gives a notification instead of a list.
        Assert.Equal("没有照片", scene.Menu.Manager.Notification.Label.text);
        Host.Run(3f);

        AdOfferSheet offer = scene.Sheet<AdOfferSheet>();
        scene.Show(offer);
        Assert.False(offer.VideoBtn.isEnabled);
        // Both buttons stay disabled until the agent reports an available video (worth 50 XP here)
        // and an offerwall.
        IronSource.Agent.SetRewardedVideo(true, 50);
        IronSource.Agent.SetOfferwall(true);
        Assert.True(offer.VideoBtn.isEnabled);
        Assert.True(offer.MoreBtn.isEnabled);

        // The tap disables the button and announces +50 XP at once, but XP is only added between 2
        // and 6 seconds later, while the shown value counts up to 50.
        Host.Tap(offer.VideoBtn);
        Assert.False(offer.VideoBtn.isEnabled);
        Assert.Equal("+50 XP", scene.Menu.Manager.Notification.Label.text);
        Host.Run(2f);
        Assert.Equal(0, local.XP);
        Host.Run(4f);
        Assert.Equal("50", offer.XP.ActiveValue.text);
        Assert.Equal(50, local.XP);
        Assert.Equal("50", offer.XPValue.text);

        // A second reward is still credited after moving to another sheet, and the total of 100 is
        // saved, as the new run's load shows.
        Host.Tap(offer.VideoBtn);
        scene.Show(scene.Sheet<CarSelectionSheet>());
        Host.Run(6f);
        Assert.Equal(100, local.XP);
        TestHost.NewRun(_dir);
        LocalPlayer.Instance().Load(TestHost.GameData());
        Assert.Equal(100, LocalPlayer.Instance().XP);
    }

    [Fact]
    public void OfferWallReturnsWithItsAvailability() {
        MenuScene scene = new MenuScene();
        AdOfferSheet offer = scene.Sheet<AdOfferSheet>();
        scene.Show(offer);
        IronSource.Agent.SetOfferwall(true);
        // Coming back from the offerwall, the button is enabled again because the agent still
        // reports it as available.
        Host.Tap(offer.MoreBtn);
        Assert.True(offer.MoreBtn.isEnabled);
    }
}
