/*
 * Each test checks one behaviour of the built scene. It drives the scene through Run with text
 * commands (click, tilt, type, key, call), moves time on with Frames or waits with Until, and then
 * asserts on components found by path with At, on Unity statics, or on the text collected in Log.
 * Build is called again where a setting must survive a restart, and with --no-gyro to start
 * without a gyroscope. Two tests reach outside the scene: one serves a PNG from a local
 * HttpListener, and one reads files back from Application.persistentDataPath.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class BasicsTests : SceneTest
{
    [Fact]
    public void ModeButtonCyclesInfoIdentMarker()
    {
        // The mode button lives in the option list, so the options button opens that list first.
        Run("click Canvas/Toolbar/OptionsButton");
        ARMode mode = Scene.Core.GetComponent<ARMode>();
        // The mode is recorded after each of four clicks. The expected order shows a cycle of
        // three, ident, marker, info, which comes back to ident on the fourth click.
        var seen = new ARMode.ModeType[4];
        for (int i = 0; i < 4; i++)
        {
            Run("click Canvas/OptionList/ModeButton");
            seen[i] = mode.CurrentMode;
        }
        Assert.Equal(new[] { ARMode.ModeType.ident, ARMode.ModeType.marker, ARMode.ModeType.info, ARMode.ModeType.ident }, seen);
    }

    [Fact]
    public void OptionsButtonShowsAndHidesTheList()
    {
        Run("click Canvas/Toolbar/OptionsButton");
        // One toolbar button toggles the list: the first click shows it and the second hides it.
        Assert.True(At("Canvas/OptionList").activeSelf);
        Run("click Canvas/Toolbar/OptionsButton");
        Assert.False(At("Canvas/OptionList").activeSelf);
    }

    [Fact]
    public void SubMenuOpensACopyUnderTheInfoParent()
    {
        // The parent is set to scale 2, so a copy that kept its world scale would end up at 0.5
        // locally. The asserts below require local scale one and position zero under the parent.
        At("Canvas/InfoParent").transform.localScale = new Vector3(2, 2, 2);
        Run("click Canvas/Toolbar/OptionsButton");
        Run("click Canvas/OptionList/SubMenuButton");
        Transform menu = At("Canvas/InfoParent/SubMenu(Clone)").transform;
        Assert.True(menu.gameObject.activeInHierarchy);
        Assert.Equal(Vector3.zero, menu.localPosition);
        Assert.Equal(Vector3.one, menu.localScale);
        Assert.Equal("Sub Menu", menu.Find("Title").GetComponent<Text>().text);
    }

    [Fact]
    public void TheGroupButtonAsksForANameInTheTextEntryPopupWhichCancelCloses()
    {
        PopupTextEntry popup = At<PopupTextEntry>("Canvas/TextEntryPopup");
        // The field is filled with text first, which checks that opening the popup for a group
        // name clears it.
        popup.EntryField.text = "old";
        Run("click Canvas/Toolbar/CollabButton");
        Run("click Canvas/Collaboration/Icons/GroupButton");
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal("Enter a new Group Name:", At<Text>("Canvas/TextEntryPopup/Panel/Heading").text);
        Assert.Equal("Group Name Here", At<Text>("Canvas/TextEntryPopup/Panel/EntryField/Placeholder").text);
        Assert.Equal("", popup.EntryField.text);
        // The entry field must hold the UI selection so that typed text goes into it.
        Assert.Same(popup.EntryField.gameObject, EventSystem.current.currentSelectedGameObject);
        // Cancel throws the typed text away. Only the closing of the popup is asserted.
        Run("type Canvas/TextEntryPopup/Panel/EntryField Ignored");
        Run("click Canvas/TextEntryPopup/Panel/Cancel");
        Assert.False(popup.gameObject.activeSelf);
    }

    [Fact]
    public void TheScriptsCancelAsksInTheConfirmPopupAndNoKeepsTheScript()
    {
        // The script creates an indicator named Ind with an animation, which brings up the script
        // UI and its Cancel button.
        ScriptSystem2.Run(null, "<script><indicator name=\"Ind\"/><animate target=\"Ind\" positionframes=\"10,1,0,0\"/></script>", "file://" + Dir);
        Run("click Canvas/ScriptUI/Cancel");
        Assert.Equal("Are you sure you wish to cancel?", At<Text>("Canvas/ScriptConfirm/Panel/Heading").text);
        // A pivot of (0, 1) places the confirm panel's origin at its top-left corner.
        Assert.Equal(new Vector2(0, 1), ((RectTransform)At("Canvas/ScriptConfirm/Panel").transform).pivot);
        Run("click Canvas/ScriptConfirm/Panel/No");
        // One frame passes before the popup is checked. Answering No must leave the indicator Ind
        // still attachable.
        Frames(1);
        Assert.False(At("Canvas/ScriptConfirm").activeSelf);
        Assert.NotNull(ScriptAddonAttach.GetAttachableByName("Ind"));
    }

    /// <summary>
    /// The rows map the glove's x tilt to an outcome. A tilt of 0.3 or -0.3 scrolls by 0.5 or -0.5,
    /// and 0.05 falls in a dead zone and gives 0. A tilt of 0.7 sets Unlock and -0.7 sets LockDown,
    /// both with no scroll.
    /// </summary>
    [Theory]
    [InlineData(0.3f, 0.5f, false, false)]
    [InlineData(-0.3f, -0.5f, false, false)]
    [InlineData(0.05f, 0f, false, false)]
    [InlineData(0.7f, 0f, false, true)]
    [InlineData(-0.7f, 0f, true, false)]
    public void TiltBecomesScrollLockOrUnlock(float x, float scroll, bool lockDown, bool unlock)
    {
        // Tracking stays off until the glove button is clicked (the next test shows this), so any
        // tilt before the click would be ignored.
        Run("click Canvas/Toolbar/GloveButton");
        // Invariant formatting keeps a decimal point in the tilt values under cultures that would
        // write a comma.
        Run(FormattableString.Invariant($"tilt {x} 0 -0.9"));
        Frames(1);
        GloveController glove = At<GloveController>("Glove");
        // The scroll amount is compared to three decimal places.
        Assert.Equal(scroll, glove.ScrollAmount, 3);
        Assert.Equal(lockDown, glove.LockDown);
        Assert.Equal(unlock, glove.Unlock);
    }

    [Fact]
    public void GloveToggleSwitchesTrackingAndKeepsItAcrossARestart()
    {
        // Tracking is not yet switched on, so a tilt that would otherwise scroll by 0.5 leaves
        // ScrollAmount at zero.
        Run("tilt 0.3 0 -0.9");
        Frames(1);
        Assert.Equal(0, At<GloveController>("Glove").ScrollAmount);
        Run("click Canvas/Toolbar/GloveButton");
        Assert.True(At<GloveController>("Glove").Track);
        Assert.Equal("Tracking", At<Image>("Canvas/Toolbar/GloveButton").sprite.name);

        // This Build acts as a restart. Tracking and the button sprite must come back as they
        // were, and switching tracking off must persist across the next restart too.
        Build();
        Assert.True(At<GloveController>("Glove").Track);
        Assert.Equal("Tracking", At<Image>("Canvas/Toolbar/GloveButton").sprite.name);
        Run("click Canvas/Toolbar/GloveButton");
        Assert.Equal("NotTracking", At<Image>("Canvas/Toolbar/GloveButton").sprite.name);
        Build();
        Assert.False(At<GloveController>("Glove").Track);
    }

    [Fact]
    public void WithoutAGyroscopeTheGloveButtonIsNotInteractable()
    {
        // With --no-gyro the glove button cannot be pressed, and the reason is written to the log.
        Build("--no-gyro");
        Assert.False(At<Button>("Canvas/Toolbar/GloveButton").interactable);
        Assert.Contains("does not support a gyroscope", Log.ToString());
    }

    [Fact]
    public void TabSelectsTheNextFieldBelow()
    {
        EventSystem.current.SetSelectedGameObject(At("Canvas/Form/FirstField"));
        // One frame lets Tab move the selection. The field below must then be both selected and
        // focused.
        Run("key Tab");
        Frames(1);
        Assert.Same(At("Canvas/Form/SecondField"), EventSystem.current.currentSelectedGameObject);
        Assert.True(At<InputField>("Canvas/Form/SecondField").isFocused);
    }

    [Fact]
    public void NoticeDestroysItselfAfterItsTimeout()
    {
        // The timeout is half a second. The asserts hold only if ten frames fall short of it and
        // twenty reach it, and by then the object is gone from the scene.
        Run("call Canvas/Notice SelfDestruct.SetTimeout 0.5");
        Frames(10);
        Assert.NotNull(GameObject.Find("Notice"));
        Frames(10);
        Assert.Null(GameObject.Find("Notice"));
    }

    [Fact]
    public void StayAwakeAndUprightRoll()
    {
        // The scene keeps the screen from sleeping.
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
        Transform upright = At("Upright").transform;
        // Within one frame, Upright keeps the pitch and yaw of the rotation set on it and zeroes
        // the roll, so Euler (10, 20, 30) becomes (10, 20, 0).
        upright.rotation = Quaternion.Euler(10, 20, 30);
        Frames(1);
        Vector3 e = upright.rotation.eulerAngles;
        Assert.Equal(10, e.x, 2);
        Assert.Equal(20, e.y, 2);
        Assert.Equal(0, e.z, 2);
    }

    [Fact]
    public void WebSpriteLoaderLoadsFilesAndHttpAndCachesPerUrl()
    {
        // The texture is 3 by 2, so the width check and the height check tell the file sprite
        // apart from the HTTP one.
        Texture2D tex = new Texture2D(3, 2);
        string png = Path.Combine(Dir, "icon.png");
        File.WriteAllBytes(png, tex.EncodeToPNG());
        var listener = new HttpListener();
        // The port is picked at random from 20000 to 39999. The callback handles one request only,
        // which is the single HTTP fetch below.
        int port = 20000 + new System.Random().Next(20000);
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        listener.BeginGetContext(r =>
        {
            var ctx = listener.EndGetContext(r);
            byte[] body = File.ReadAllBytes(png);
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }, null);
        try
        {
            Image image = At<Image>("Canvas/WebImage");
            WebSpriteLoader loader = At<WebSpriteLoader>("Canvas/WebImage");
            loader.Add(image, "file://" + png);
            Until(() => image.sprite != null);
            Sprite fromFile = image.sprite;
            Assert.Equal(3, fromFile.texture.width);
            loader.Add(image, "http://127.0.0.1:" + port + "/icon.png");
            // The HTTP load yields a different sprite object, and Until detects it by reference.
            Until(() => image.sprite != fromFile);
            Assert.Equal(2, image.sprite.texture.height);
            // Adding the file URL again gives back the first sprite at once, with no frame in
            // between, which shows that sprites are cached per URL.
            loader.Add(image, "file://" + png);
            Assert.Same(fromFile, image.sprite);

            // Nothing listens on port 1, so this download fails. The failure is logged with its
            // URL and the image keeps its current sprite.
            loader.Add(image, "http://127.0.0.1:1/none.png");
            Until(() => Log.ToString().Contains("Couldn't Download Texture - http://127.0.0.1:1/none.png"));
            Assert.Same(fromFile, image.sprite);
        }
        finally
        {
            listener.Close();
        }
    }

    [Fact]
    public void GallerySaverWritesUnderTheDataFolderAddingPng()
    {
        // A name without an extension gets .png added. A name that already ends in .png is written
        // under that name.
        GallerySaver.SavePictureToGallery(new byte[] { 1, 2 }, "shot");
        GallerySaver.SavePictureToGallery(new byte[] { 3 }, "other.png");
        Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "shot.png")));
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "other.png")));
    }

    [Fact]
    public void KeyboardHidesAboutASecondAfterCloseUnlessReopened()
    {
        // Open, coming 15 frames after Close, must cancel the pending hide, so nothing is logged
        // during the 30 frames that follow.
        Run("call Canvas/Keyboard OnScreenKeyboard.Open");
        Run("call Canvas/Keyboard OnScreenKeyboard.Close");
        Frames(15);
        Run("call Canvas/Keyboard OnScreenKeyboard.Open");
        Frames(30);
        Assert.DoesNotContain("keyboard hidden", Log.ToString());
        // After the second Close the hide has not happened within 25 frames but has within 35. The
        // shorter search text in DoesNotContain matches any hide message.
        Run("call Canvas/Keyboard OnScreenKeyboard.Close");
        Frames(25);
        Assert.DoesNotContain("keyboard hidden", Log.ToString());
        Frames(10);
        Assert.Contains("On-screen keyboard hidden", Log.ToString());
    }
}
