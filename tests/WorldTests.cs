/*
 * xUnit tests that drive the world scene through text commands sent to Host and check movement,
 * camera zoom, doors, sleeping, day changes, lights and the ending. Each test gets a fresh host
 * from the constructor, which clicks the menu's play button and waits 2.1 seconds before the test
 * body runs. The static helpers look nodes up by path in Host.Scene on every call, so they read
 * the scene that is current at that moment, including after a scene change.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using Xunit;

public class WorldTests
{
    /// <summary>
    /// Every helper resolves its node again on each call instead of caching it, which keeps the
    /// lookups valid after a scene reload.
    /// </summary>
    static T Node<T>(string path) where T : class => Host.Scene.GetNode<T>(path);
    static DayManager Days => Node<DayManager>("DayManager");
    static bool Lit(string light) => Node<PointLight2D>(light).Enabled;
    static string Animation(string sprite) => Node<AnimatedSprite2D>(sprite + "/AnimatedSprite2D").Animation;

    public WorldTests()
    {
        Host.Start();
        Host.Run("click TextureRect/CenterContainer/PlayButton");
        Host.Run("wait 2.1");
    }

    [Theory]
    [InlineData("move_right", "go_right", "RightHand", 3)]
    [InlineData("move_left", "go_left", "LeftHand", -1)]
    [InlineData("move_up", "go_back", "UpHand", 0)]
    [InlineData("move_down", "go_down", "DownHand", 3)]
    public void EachDirectionMovesAndTurnsThePlayer(string action, string walk, string hand, int zIndex)
    {
        Host.Run($"hold {action} 0.5");
        // The hand node's position serves as the facing offset for the expected movement and for
        // the held item's placement.
        var (player, item, direction) = (Node<Player>("Player"), Node<Sprite2D>("Player/Sprite2D2"), Node<Node2D>("Player/" + hand).Position);
        // Traced through the formula, a hand offset of 6 on X expects 6 / 6 * 50 = 50 pixels after
        // the half-second hold, to one decimal place.
        Assert.Equal(direction.X / 6 * 50, player.Position.X, 1);
        Assert.Equal(direction.Y / 6 * 50, player.Position.Y, 1);
        Assert.Equal(walk, Animation("Player"));
        // Exactly one of the four hand nodes may be visible, and it must be the one for the
        // pressed direction.
        Assert.Equal(new[] { hand }, new[] { "DownHand", "UpHand", "LeftHand", "RightHand" }.Where(h => Node<Node2D>("Player/" + h).Visible));
        Assert.Equal((direction, zIndex), (item.Position, item.ZIndex));
    }

    [Fact]
    public void HorizontalWinsOnADiagonalAndNoInputStopsTheWalk()
    {
        Input.ActionPress("move_left");
        Input.ActionPress("move_down");
        Host.Run("wait 0.5");
        Input.ActionRelease("move_left");
        Input.ActionRelease("move_down");
        // With left and down both held for 0.5 seconds, the player has moved on both axes, to
        // (-50, 50).
        Assert.Equal(-50, Node<Player>("Player").Position.X, 1);
        Assert.Equal(50, Node<Player>("Player").Position.Y, 1);
        Assert.Equal("go_left", Animation("Player"));
        Assert.True(Node<Node2D>("Player/LeftHand").Visible);
        // The extra 0.1 seconds after the release lets the walk animation stop.
        Host.Run("wait 0.1");
        Assert.False(Node<AnimatedSprite2D>("Player/AnimatedSprite2D").IsPlaying());
    }

    [Fact]
    public void WheelStepsMoveTheZoomWithinItsRange()
    {
        var camera = Node<Camera2D>("Player/Camera2D");
        Host.Run("wheel up");
        Host.Run("wait 0.017");
        // After one frame of about 1/60 second, zoom is expected at 2 + 0.1 * 8 / 60 ≈ 2.0133.
        Assert.Equal(2 + 0.1 * 8 / 60, camera.Zoom.X, 4);
        // Ten further steps up settle at 2.5 and ten steps down settle at 2, so zoom stays within
        // that range.
        for (var step = 0; step < 10; step++) Host.Run("wheel up");
        Host.Run("wait 2");
        Assert.Equal(2.5, camera.Zoom.X, 3);
        for (var step = 0; step < 10; step++) Host.Run("wheel down");
        Host.Run("wait 2");
        Assert.Equal(2, camera.Zoom.X, 3);
    }

    [Fact]
    public void InteractNearTheDoorOpensAndClosesIt()
    {
        var shape = Node<CollisionShape2D>("Door/CollisionShape2D");
        // A body other than the player entering the area must not let interact open the door.
        Host.Run("enter Door/Area2D Bed");
        Host.Run("press interact");
        Assert.Equal("Close", Animation("Door"));
        Host.Run("enter Door/Area2D Player");
        Host.Run("press interact");
        Assert.Equal("Open", Animation("Door"));
        Assert.True(Node<AudioStreamPlayer2D>("Door/AudioStreamPlayer2D").Playing);
        Assert.False(shape.Disabled);
        // The collision shape is still enabled right after opening and is disabled only once 0.3
        // seconds have passed.
        Host.Run("wait 0.3");
        Assert.True(shape.Disabled);
        Host.Run("press interact");
        Host.Run("wait 0.3");
        Assert.Equal("Close", Animation("Door"));
        Assert.False(shape.Disabled);
        // Once the player has left the area, interact has no effect on the closed door.
        Host.Run("exit Door/Area2D Player");
        Host.Run("press interact");
        Assert.Equal("Close", Animation("Door"));
    }

    [Fact]
    public void SleepingOnYesAdvancesTheDayAndNoKeepsIt()
    {
        var panel = Node<Panel>("SleepPanel");
        Host.Run("enter Bed/Area2D Player");
        Host.Run("press interact");
        Assert.True(panel.Visible);
        // Choosing No hides the panel and leaves the day at Day1.
        Host.Run("click SleepPanel/No");
        Assert.Equal((false, DayManager.GameDay.Day1), (panel.Visible, Days.CurrentDay));
        Host.Run("press interact");
        Host.Run("click SleepPanel/Yes");
        Assert.Equal((false, DayManager.GameDay.Day2), (panel.Visible, Days.CurrentDay));
        Host.Run("exit Bed/Area2D Player");
        Host.Run("press interact");
        Assert.False(panel.Visible);
    }

    [Fact]
    public void AdvanceDaySignalsPrintsAndDarkensTheLampsOnlyOnDayTwo()
    {
        var signalled = new List<int>();
        Days.DayChanged += signalled.Add;
        // The first advance goes from Day1 to Day2 and turns both lamps off.
        Assert.Contains("Наступил день: 2", MainMenuTests.Printed(Days.AdvanceDay));
        Assert.False(Lit("Lamp1") || Lit("Lamp2"));
        Node<PointLight2D>("Lamp1").Enabled = true;
        // These two advances reach Day3 and Day4, and Lamp1, re-enabled by hand, stays lit, so
        // lamps darken only on reaching Day2.
        Days.AdvanceDay();
        Days.AdvanceDay();
        Assert.True(Lit("Lamp1"));
        Assert.Contains("Это последний день!", MainMenuTests.Printed(Days.AdvanceDay));
        // Four advance calls raise only three signals, and the day stays at Day4, so advancing on
        // Day4 prints the final message without changing the day or signalling.
        Assert.Equal(new[] { 1, 2, 3 }, signalled);
        Assert.Equal(DayManager.GameDay.Day4, Days.CurrentDay);
    }

    [Fact]
    public void TheLockedDoorOpensWhenItsDayComes()
    {
        Assert.Equal("Close", Animation("LockedDoor"));
        Days.AdvanceDay();
        Assert.Equal("Open", Animation("LockedDoor"));
        Assert.True(Node<AudioStreamPlayer2D>("LockedDoor/AudioStreamPlayer2D").Playing);
        Host.Run("wait 0.017");
        Assert.True(Node<CollisionShape2D>("LockedDoor/CollisionShape2D").Disabled);
    }

    [Fact]
    public void TheLockedDoorStartsOpenOnItsDay()
    {
        var build = SceneTree.Scenes["res://world.tscn"];
        // Wraps the stored scene factory so the rebuilt world starts on Day2, setting the property
        // by name with its integer value.
        SceneTree.Scenes["res://world.tscn"] = () =>
        {
            var world = build();
            world.GetNode<DayManager>("DayManager").Set("CurrentDay", (int)DayManager.GameDay.Day2);
            return world;
        };
        Host.Tree.ChangeSceneToFile("res://world.tscn");
        Host.Run("wait 0.017");
        Assert.Equal("Open", Animation("LockedDoor"));
    }

    [Fact]
    public void OnDayOneThePlayerEnteringTheRoomSwitchesToItsLights()
    {
        Host.Run("enter Room Bed");
        Assert.Equal((true, false), (Lit("Lamp1"), Lit("Room/Light")));
        Host.Run("enter Room Player");
        Assert.Equal((false, false, true), (Lit("Lamp1"), Lit("Lamp2"), Lit("Room/Light")));
        // On Day2 the lights are reset by hand, and entering the room again must leave them as
        // set.
        Days.AdvanceDay();
        (Node<PointLight2D>("Lamp1").Enabled, Node<PointLight2D>("Room/Light").Enabled) = (true, false);
        Host.Run("enter Room Player");
        Assert.Equal((true, false), (Lit("Lamp1"), Lit("Room/Light")));
    }

    [Fact]
    public void TheEndingPlaysOnDayFourAndReturnsToTheMenu()
    {
        var ending = Node<AnimationPlayer>("Final/AnimationPlayer");
        Host.Run("enter Final Door");
        // Before Day4, a Door entering Final starts no animation.
        Assert.Equal("", ending.CurrentAnimation);
        // Three advances take the day from Day1 to Day4.
        for (var day = 0; day < 3; day++) Days.AdvanceDay();
        Host.Run("enter Final Door");
        Assert.Equal("RESET", ending.CurrentAnimation);
        Host.Run("finish Final/AnimationPlayer");
        Host.Run("wait 0.017");
        // Finishing the ending animation replaces the world with the main menu scene.
        Assert.IsType<MainMenu>(Host.Scene);
    }
}
