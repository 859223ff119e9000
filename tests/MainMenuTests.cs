using System.IO;
using Godot;
using Xunit;

// Engine state is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MainMenuTests
{
    static MainMenu Menu => (MainMenu)Host.Scene;
    static T Node<T>(string path) where T : class => Host.Scene.GetNode<T>(path);
    static float BusDb(string bus) => AudioServer.GetBusVolumeDb(AudioServer.GetBusIndex(bus));

    public MainMenuTests()
    {
        var settings = ProjectSettings.GlobalizePath("user://settings.cfg");
        if (File.Exists(settings)) File.Delete(settings);
        Host.Start();
    }

    [Fact]
    public void TimerLampSwitchesTheLampOffAndOnAgain()
    {
        var light = Node<PointLight2D>("TextureRect/Sprite2D/PointLight2D");
        Host.Run("wait 2.1");
        Assert.False(light.Enabled);
        Assert.Same(Menu._lampOff, Node<Sprite2D>("TextureRect/Sprite2D").Texture);
        Assert.Same(Menu._FamilyActive, Node<Button>("TextureRect/FamilyButton").Icon);
        Host.Run("wait 4.8");
        Assert.False(light.Enabled);
        Host.Run("wait 0.3");
        Assert.True(light.Enabled);
        Assert.Same(Menu._lampOn, Node<Sprite2D>("TextureRect/Sprite2D").Texture);
        Assert.Same(Menu._FamilyStop, Node<Button>("TextureRect/FamilyButton").Icon);
    }

    [Fact]
    public void SavedMasterVolumeComesBackOnTheNextStart()
    {
        Host.Run("slide TextureRect/SettingsWindow/HSlider3 0.5");
        Host.Run("slide TextureRect/SettingsWindow/HSlider 0.2");
        Host.Run("click TextureRect/SettingsWindow/SaveButton");
        Host.Start();
        Assert.Equal(0.5, Node<HSlider>("TextureRect/SettingsWindow/HSlider3").Value);
        Assert.Equal(-6.02f, BusDb("Master"), 2);
        Assert.Equal(0, BusDb("Music"));
    }

    [Fact]
    public void WithoutSettingsTheDefaultsStay()
    {
        Assert.Equal(1, Node<HSlider>("TextureRect/SettingsWindow/HSlider3").Value);
        Assert.Equal(0, BusDb("Master"));
        Assert.False(Node<CheckBox>("TextureRect/SettingsWindow/CheckBox").ButtonPressed);
    }

    [Fact]
    public void PlaySwitchesPlayingMusicOff()
    {
        Host.Run("click TextureRect/CenterContainer/PlayButton");
        Assert.False(Node<AudioStreamPlayer2D>("Music").Playing);
        Assert.Same(Menu._musicStop, Node<Button>("TextureRect/MusicButton").Icon);
    }

    [Fact]
    public void PlayLeavesMutedMusicOff()
    {
        Host.Run("click TextureRect/MusicButton");
        Host.Run("click TextureRect/CenterContainer/PlayButton");
        Assert.False(Node<AudioStreamPlayer2D>("Music").Playing);
    }
}
