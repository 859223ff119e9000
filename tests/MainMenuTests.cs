/*
 * xUnit tests that drive the main menu through Host.Run commands, just as typed input would, then
 * check node state, bus volumes, window mode and the current scene. The constructor runs before
 * each test: it deletes the saved settings file and calls Host.Start, so each test begins on a
 * fresh main menu with default settings. Menu and Node read Host.Scene at each use, so they follow
 * any later Start or scene change. Printed captures what a command writes, for tests that expect
 * an error message.
 */
using System;
using System.IO;
using Godot;
using Xunit;

// Engine state is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MainMenuTests
{
    const string Settings = "TextureRect/SettingsWindow", Play = "TextureRect/CenterContainer/PlayButton";
    static MainMenu Menu => (MainMenu)Host.Scene;
    static T Node<T>(string path) where T : class => Host.Scene.GetNode<T>(path);
    static float BusDb(string bus) => AudioServer.GetBusVolumeDb(AudioServer.GetBusIndex(bus));
    static bool Music => Node<AudioStreamPlayer2D>("Music").Playing;

    /// <summary>What the action prints, to standard output or error.</summary>
    public static string Printed(Action action)
    {
        // Standard output and error go to the same writer, so both GD.PrintErr and the messages
        // from Run's catch are captured.
        var (output, error, printed) = (Console.Out, Console.Error, new StringWriter());
        Console.SetOut(printed);
        Console.SetError(printed);
        action();
        Console.SetOut(output);
        Console.SetError(error);
        return printed.ToString();
    }

    static void AssertLamp(bool lit)
    {
        // The lamp's light, its sprite texture and the family button's icon change together: lit
        // pairs _lampOn with _FamilyStop, and unlit pairs _lampOff with _FamilyActive.
        Assert.Equal(lit, Node<PointLight2D>("TextureRect/Sprite2D/PointLight2D").Enabled);
        Assert.Same(lit ? Menu._lampOn : Menu._lampOff, Node<Sprite2D>("TextureRect/Sprite2D").Texture);
        Assert.Same(lit ? Menu._FamilyStop : Menu._FamilyActive, Node<Button>("TextureRect/FamilyButton").Icon);
    }

    public MainMenuTests()
    {
        // Deleting the file keeps settings saved by one test from reaching the next.
        var settings = ProjectSettings.GlobalizePath("user://settings.cfg");
        if (File.Exists(settings)) File.Delete(settings);
        Host.Start();
    }

    [Fact]
    public void TimerLampSwitchesTheLampOffAndOnAgain()
    {
        // The checks fall at 2.1, 6.9 and 7.2 seconds after start, which are 126, 414 and 432
        // frames.
        Host.Run("wait 2.1");
        AssertLamp(false);
        Host.Run("wait 4.8");
        AssertLamp(false);
        Host.Run("wait 0.3");
        AssertLamp(true);
    }

    [Fact]
    public void SavedSettingsComeBackOnTheNextStart()
    {
        // At these values, 20·log10(0.5) gives -6.02 dB for Master and 20·log10(0.2) gives -13.98
        // dB for Music.
        Host.Run($"slide {Settings}/HSlider3 0.5");
        Host.Run($"slide {Settings}/HSlider 0.2");
        Host.Run($"click {Settings}/CheckBox");
        Host.Run($"click {Settings}/SaveButton");
        // Clicking the checkbox again after saving makes the live state differ from the saved one.
        // The fullscreen checks after Start therefore prove the file was read back, because window
        // mode is static and survives Start.
        Host.Run($"click {Settings}/CheckBox");
        Host.Start();
        Assert.Equal(0.5, Node<HSlider>(Settings + "/HSlider3").Value);
        Assert.Equal(0.2, Node<HSlider>(Settings + "/HSlider").Value, 6);
        Assert.Equal(-6.02f, BusDb("Master"), 2);
        Assert.Equal(-13.98f, BusDb("Music"), 2);
        Assert.True(Node<CheckBox>(Settings + "/CheckBox").ButtonPressed);
        Assert.Equal(DisplayServer.WindowMode.ExclusiveFullscreen, DisplayServer.WindowGetMode());
    }

    [Fact]
    public void WithoutSettingsTheDefaultsStay()
    {
        // These are the builder's slider value of 1 and the 0 dB that each Start gives the buses.
        Assert.Equal(1, Node<HSlider>(Settings + "/HSlider3").Value);
        Assert.Equal(0, BusDb("Master"));
        Assert.False(Node<CheckBox>(Settings + "/CheckBox").ButtonPressed);
    }

    [Theory]
    [InlineData(Play, "_PlayActive", "_PlayStop")]
    [InlineData("TextureRect/SettingsButton", "_SettingsActive", "_SettingsStop")]
    [InlineData("TextureRect/ExitButton", "_ExitActive", "_ExitStop")]
    public void HoverSwitchesTheButtonIcon(string path, string active, string stop)
    {
        Host.Run("hover " + path);
        // Get reads the MainMenu field by name, and Assert.Same compares the blank textures by
        // reference.
        Assert.Same(Menu.Get(active).Obj, Node<Button>(path).Icon);
        Host.Run("leave " + path);
        Assert.Same(Menu.Get(stop).Obj, Node<Button>(path).Icon);
    }

    [Fact]
    public void MusicButtonStopsAndStartsTheMusic()
    {
        Host.Run("click TextureRect/MusicButton");
        Assert.False(Music);
        Assert.Same(Menu._musicStop, Node<Button>("TextureRect/MusicButton").Icon);
        Host.Run("click TextureRect/MusicButton");
        Assert.True(Music);
        Assert.Same(Menu._musicActive, Node<Button>("TextureRect/MusicButton").Icon);
    }

    [Fact]
    public void PlayDarkensTheLampPlaysTheDoorAndLoadsTheWorld()
    {
        // Hovering first shows that the click itself puts the stop icon back.
        Host.Run("hover " + Play);
        Host.Run("click " + Play);
        Assert.Same(Menu._PlayStop, Node<Button>(Play).Icon);
        Assert.False(Music);
        AssertLamp(false);
        Assert.True(Node<AudioStreamPlayer2D>("SFXDoor").Playing);
        Assert.True(Node<Timer>("TextureRect/TimerLamp").IsStopped());
        // At 1.9 seconds the menu is still the scene. By 2.1 seconds the change has happened,
        // because a requested scene is swapped in at the end of that frame.
        Host.Run("wait 1.9");
        Assert.IsType<MainMenu>(Host.Scene);
        Host.Run("wait 0.2");
        Assert.Equal("World", Host.Scene.Name);
    }

    [Fact]
    public void PlayLeavesMutedMusicOff()
    {
        Host.Run("click TextureRect/MusicButton");
        Host.Run("click " + Play);
        Assert.False(Music);
    }

    [Fact]
    public void SettingsPanelPausesTheFlickerAndLightsTheFire()
    {
        // The player is fetched before the clicks, so both checks read the same node.
        var fire = Node<AnimationPlayer>(Settings + "/Sprite2D/AnimationPlayer");
        Host.Run("click TextureRect/SettingsButton");
        Assert.True(Node<TextureRect>(Settings).Visible);
        Assert.True(Node<Timer>("TextureRect/TimerLamp").IsStopped());
        AssertLamp(false);
        Assert.Equal("fire", fire.CurrentAnimation);
        Host.Run("wait 0.1");
        // The builder starts this light at energy 0, so a value of 1 after 6 frames shows that it
        // was raised.
        Assert.Equal(1, Node<PointLight2D>(Settings + "/Sprite2D/PointLight2D").Energy);
        Host.Run("click TextureRect/SettingsButton");
        Assert.False(Node<TextureRect>(Settings).Visible);
        Assert.False(Node<Timer>("TextureRect/TimerLamp").IsStopped());
        AssertLamp(true);
        Assert.Equal("", fire.CurrentAnimation);
    }

    [Fact]
    public void ExitQuits()
    {
        Host.Run("click TextureRect/ExitButton");
        Assert.True(Host.Tree.QuitRequested);
    }

    [Fact]
    public void FullscreenCheckboxSwitchesTheWindowModeBothWays()
    {
        Host.Run($"click {Settings}/CheckBox");
        Assert.Equal(DisplayServer.WindowMode.ExclusiveFullscreen, DisplayServer.WindowGetMode());
        Host.Run($"click {Settings}/CheckBox");
        Assert.Equal(DisplayServer.WindowMode.Windowed, DisplayServer.WindowGetMode());
    }

    [Fact]
    public void VolumeSlidersSetTheirBuses()
    {
        Host.Run($"slide {Settings}/HSlider 0.5");
        Host.Run($"slide {Settings}/HSlider2 0.25");
        Host.Run($"slide {Settings}/HSlider3 0.1");
        // With 20·log10 of the slider value, 0.5 gives -6.02 dB, 0.25 gives -12.04 dB and 0.1
        // gives -20 dB.
        Assert.Equal(-6.02f, BusDb("Music"), 2);
        Assert.Equal(-12.04f, BusDb("SFX"), 2);
        Assert.Equal(-20f, BusDb("Master"), 2);
    }

    [Fact]
    public void ABusTheLayoutLacksPrintsAnErrorAndChangesNothing()
    {
        var layout = ProjectSettings.GlobalizePath("res://default_bus_layout.tres");
        var text = File.ReadAllText(layout);
        // The layout copied beside the program is rewritten so that Start loads Master, Music and
        // Voice with no SFX bus. The finally block restores the file even if Start throws.
        File.WriteAllText(layout, text.Replace("SFX", "Voice"));
        try { Host.Start(); }
        finally { File.WriteAllText(layout, text); }
        Assert.Contains("'SFX'", Printed(() => Host.Run($"slide {Settings}/HSlider2 0.5")));
        // All three buses still at 0 dB shows that the failed slide changed no other bus.
        Assert.All(new[] { "Master", "Music", "Voice" }, bus => Assert.Equal(0, BusDb(bus)));
    }

    [Fact]
    public void ResolutionButtonSwapsTheWindowSize()
    {
        // The label is fetched once. Two clicks on Button4 switch it to 1920x1080 and back to
        // 1600x900, each with the matching exported texture as its icon.
        var label = Node<Button>(Settings + "/Sprite2D/Sprite2D/Button2");
        Host.Run($"click {Settings}/Sprite2D/Sprite2D/Button4");
        Assert.Equal("1920x1080", label.Text);
        Assert.Same(Node<SettingsWindow>(Settings).Get("range1920").Obj, label.Icon);
        Assert.Equal(new Vector2I(1920, 1080), DisplayServer.WindowGetSize());
        Host.Run($"click {Settings}/Sprite2D/Sprite2D/Button4");
        Assert.Equal("1600x900", label.Text);
        Assert.Same(Node<SettingsWindow>(Settings).Get("range1600").Obj, label.Icon);
        Assert.Equal(new Vector2I(1600, 900), DisplayServer.WindowGetSize());
    }
}
