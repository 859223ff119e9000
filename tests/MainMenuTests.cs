using Godot;
using Xunit;

// Engine state is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MainMenuTests
{
    static MainMenu Menu => (MainMenu)Host.Scene;
    static T Node<T>(string path) where T : class => Host.Scene.GetNode<T>(path);

    public MainMenuTests() => Host.Start();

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
}
