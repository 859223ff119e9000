// The host's part, done here in place of the Godot engine: builds in code the node trees that
// main_menu.tscn and world.tscn hold, starts the main scene named in project.godot, steps frames
// and turns typed commands into input.
using System;
using System.Globalization;
using System.Linq;
using Godot;

public static class Host
{
    /// <summary>
    /// Seconds per frame for every frame the host steps. Wait turns seconds into a whole number of
    /// these frames, so "wait 0.3" runs 18 frames.
    /// </summary>
    public const double Delta = 1.0 / 60;
    /// <summary>
    /// Each call to Start replaces this tree, and the tests call Start again to begin afresh. Nodes
    /// reach the newest tree through SceneTree.Instance, which the SceneTree constructor sets.
    /// </summary>
    public static SceneTree Tree { get; private set; }
    public static Node Scene => Tree.CurrentScene;

    public static void Main()
    {
        Start();
        // The loop stops in three cases: a script has asked the tree to quit, standard input has
        // ended and ReadLine gives null, or Run has seen "quit". The quit request is checked
        // before the next line is read.
        while (!Tree.QuitRequested && Console.ReadLine() is { } line && Run(line)) { }
    }

    public static void Start()
    {
        // The builders must be registered before any frame runs, because the pending scene change
        // looks its builder up by path during a frame.
        SceneTree.Scenes["res://main_menu.tscn"] = MainMenuScene;
        SceneTree.Scenes["res://world.tscn"] = WorldScene;
        // Creating the tree also reloads the audio buses from the bus layout file, so every Start
        // puts all volumes back at 0 dB.
        Tree = new SceneTree();
        var project = new ConfigFile();
        project.Load("res://project.godot");
        // This only records the path; nothing is built yet.
        Tree.ChangeSceneToFile((string)project.GetValue("application", "run/main_scene"));
        // This zero-length frame builds the main scene, adds it under the root and readies it,
        // children before parents; until it runs, Scene is null. Its process calls reach only the
        // root, since the scene is added after them.
        Tree.Frame(0);
    }

    /// <summary>Runs one command line; false when it is quit.</summary>
    public static bool Run(string line)
    {
        // Splitting on single spaces and dropping empty entries makes extra spaces harmless. A
        // missing argument throws IndexOutOfRangeException, which the catch below prints.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            // A blank line has no words and matches the empty command, which does nothing.
            switch (words.Length == 0 ? "" : words[0])
            {
                case "": break;
                case "quit": return false;
                case "wait": Wait(Number(words[1])); break;
                // The action is held for exactly one frame. IsActionJustPressed is true only in
                // that frame, because each frame ends by clearing the just-pressed set.
                case "press":
                    Input.ActionPress(words[1]);
                    Tree.Frame(Delta);
                    Input.ActionRelease(words[1]);
                    break;
                // The action is held over round(seconds / Delta) frames, and it counts as just
                // pressed only in the first of them.
                case "hold":
                    Input.ActionPress(words[1]);
                    Wait(Number(words[2]));
                    Input.ActionRelease(words[1]);
                    break;
                case "wheel":
                    // The event goes at once to every node's _UnhandledInput, with no frame
                    // stepped, and only a press is sent, never a release.
                    Input.ParseInputEvent(new InputEventMouseButton
                    {
                        Pressed = true,
                        ButtonIndex = words[1] switch
                        {
                            "up" => MouseButton.WheelUp,
                            "down" => MouseButton.WheelDown,
                            _ => throw new FormatException("wheel up or down"),
                        },
                    });
                    break;
                case "click":
                    var button = Scene.GetNode<BaseButton>(words[1]);
                    // A checkbox is toggled first, which raises Toggled with its new state, and
                    // then gets Pressed. Other buttons get only Pressed, so their ButtonPressed
                    // stays as it was.
                    if (button is CheckBox) button.ButtonPressed = !button.ButtonPressed;
                    button.EmitSignal("Pressed");
                    break;
                case "hover": Scene.GetNode<Control>(words[1]).EmitSignal("MouseEntered"); break;
                case "leave": Scene.GetNode<Control>(words[1]).EmitSignal("MouseExited"); break;
                // Godot.Range is spelled out because System.Range is also in scope. Setting Value
                // raises ValueChanged.
                case "slide": Scene.GetNode<Godot.Range>(words[1]).Value = Number(words[2]); break;
                // The second path names the body that enters, and BodyEntered gets that node as
                // its argument.
                case "enter": Scene.GetNode<Area2D>(words[1]).EmitSignal("BodyEntered", Scene.GetNode<Node2D>(words[2])); break;
                case "exit": Scene.GetNode<Area2D>(words[1]).EmitSignal("BodyExited", Scene.GetNode<Node2D>(words[2])); break;
                case "finish":
                    var player = Scene.GetNode<AnimationPlayer>(words[1]);
                    // AnimationFinished is raised with whatever the player is playing now, which
                    // is the empty string after Stop, without waiting for any time to pass.
                    player.EmitSignal("AnimationFinished", player.CurrentAnimation);
                    break;
                case "get":
                    var node = Scene.GetNode<Node>(words[1]);
                    // A method of that name wins over a field or property and is called with no
                    // arguments. The result prints through Variant's string form, so a null result
                    // prints an empty line.
                    Console.WriteLine(node.HasMethod(words[2]) ? node.Call(words[2]) : node.Get(words[2]));
                    break;
                default: throw new FormatException($"unknown command: {words[0]}");
            }
        }
        catch (Exception e)
        {
            // Any failure is printed and the loop goes on: a bad number, a missing node or
            // argument, or an exception from a script's handler (which EmitSignal rethrows). Only
            // "quit" ends the loop.
            Console.Error.WriteLine($"error: {e.Message}");
        }
        return true;
    }

    /// <summary>
    /// Invariant culture makes "0.5" parse the same under any locale. Bad text throws
    /// FormatException, which Run catches.
    /// </summary>
    static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

    static void Wait(double seconds)
    {
        // The frame count is recomputed on each pass but never changes: 2.1 seconds gives 126
        // frames, and a wait shorter than half a frame runs none.
        for (var frame = 0; frame < Math.Round(seconds / Delta); frame++) Tree.Frame(Delta);
    }

    /// <summary>
    /// With adds the children in the order given and returns the parent as its own type, so
    /// builders can nest. GetNode takes the first child with a matching name, so this order decides
    /// which of two same-named siblings a path reaches.
    /// </summary>
    static T With<T>(this T parent, params Node[] children) where T : Node
    {
        foreach (var child in children) parent.AddChild(child);
        return parent;
    }

    /// <summary>
    /// A texture carries only a name. The tests tell textures apart by reference, so each call
    /// makes a distinct texture, even for the same role.
    /// </summary>
    static Texture2D Blank(string role) => new() { ResourceName = role };

    static Node MainMenuScene()
    {
        var menu = new MainMenu { Name = "MainMenu" };
        // Every public Texture2D field of MainMenu gets its own blank, named without the field's
        // first character, so _lampOn becomes lampOn. This has to run before the tree below is
        // built, because its icons read these fields.
        foreach (var role in typeof(MainMenu).GetFields().Where(f => f.FieldType == typeof(Texture2D)))
            menu.Set(role.Name, Blank(role.Name[1..]));
        var settings = new SettingsWindow { Name = "SettingsWindow", Visible = false };
        // The same texture goes both to the exported field and to Button2's first icon, so a test
        // can compare the icon with the field by reference.
        var range1600 = Blank("range1600");
        settings.Set("range1600", range1600);
        settings.Set("range1920", Blank("range1920"));
        // The paths the tests use follow this nesting, for example
        // TextureRect/SettingsWindow/HSlider3. When the scene is entered, the autostart TimerLamp
        // starts and Music begins playing.
        return menu.With(
            new TextureRect { Name = "TextureRect" }.With(
                settings.With(
                    new Sprite2D { Name = "Sprite2D" }.With(
                        new AnimationPlayer { Name = "AnimationPlayer" },
                        new PointLight2D { Name = "PointLight2D", Energy = 0 },
                        new Sprite2D { Name = "Sprite2D" }.With(
                            new Button { Name = "Button4" },
                            new Button { Name = "Button2", Text = "1600x900", Icon = range1600 })),
                    new Button { Name = "SaveButton" },
                    new CheckBox { Name = "CheckBox" },
                    new HSlider { Name = "HSlider", Value = 1 },
                    new HSlider { Name = "HSlider2", Value = 1 },
                    new HSlider { Name = "HSlider3", Value = 1 }),
                new CenterContainer { Name = "CenterContainer" }.With(new Button { Name = "PlayButton", Icon = menu._PlayStop }),
                new Button { Name = "MusicButton", Icon = menu._musicActive },
                new Button { Name = "SettingsButton", Icon = menu._SettingsStop },
                new Button { Name = "ExitButton", Icon = menu._ExitStop },
                new Button { Name = "FamilyButton", Icon = menu._FamilyStop },
                new Sprite2D { Name = "Sprite2D", Texture = menu._lampOn }.With(new PointLight2D { Name = "PointLight2D" }),
                new Timer { Name = "TimerLamp", WaitTime = 2, Autostart = true },
                new Timer { Name = "TimerDoor", WaitTime = 2, OneShot = true },
                new Timer { Name = "TimerLampSettings", WaitTime = 4, OneShot = true }),
            new AudioStreamPlayer2D { Name = "Music", Autoplay = true },
            new AudioStreamPlayer2D { Name = "SFXDoor" });
    }

    /// <summary>A door body with its sprite, collision, sound and the area that senses the player.</summary>
    static T DoorBody<T>(string name) where T : StaticBody2D, new()
    {
        // One sound node is added as a child and also stored in the _audioStreamPlayer member,
        // which Set reaches even when that member is private. Set throws ArgumentException if T
        // has no such member.
        var sound = new AudioStreamPlayer2D { Name = "AudioStreamPlayer2D" };
        var door = new T { Name = name }.With(new Area2D { Name = "Area2D" }, new AnimatedSprite2D { Name = "AnimatedSprite2D" },
            new CollisionShape2D { Name = "CollisionShape2D" }, sound);
        door.Set("_audioStreamPlayer", sound);
        return door;
    }

    static Node WorldScene()
    {
        // Day values are set as ints, and Variant.As turns an int into the member's enum type when
        // the member is an enum.
        var days = new DayManager { Name = "DayManager" };
        days.Set("CurrentDay", (int)DayManager.GameDay.Day1);
        var player = new Player { Name = "Player" }.With(
            new Node2D { Name = "DownHand", Position = new Vector2(0, 6) },
            new Node2D { Name = "UpHand", Position = new Vector2(0, -6) },
            new Node2D { Name = "LeftHand", Position = new Vector2(-6, 0) },
            new Node2D { Name = "RightHand", Position = new Vector2(6, 0) },
            new Sprite2D { Name = "Sprite2D2" },
            new AnimatedSprite2D { Name = "AnimatedSprite2D" },
            new CollisionShape2D { Name = "CollisionShape2D" },
            new CameraPlayer { Name = "Camera2D", Zoom = new Vector2(2, 2) });
        player.AddToGroup("Player");
        var lockedDoor = DoorBody<StaticBody2d2>("LockedDoor");
        lockedDoor.Set("Manager", days);
        lockedDoor.Set("ActiveDay", (int)DayManager.GameDay.Day2);
        // The panel is a child of World, not of the bed; the bed only holds a reference to it.
        var panel = new Panel { Name = "SleepPanel", Visible = false }.With(new Button { Name = "Yes" }, new Button { Name = "No" });
        panel.Set("Manager", days);
        var bed = new Bed { Name = "Bed" }.With(new Area2D { Name = "Area2D" });
        bed.Set("panel", panel);
        var lamps = new[] { new PointLight2D { Name = "Lamp1" }, new PointLight2D { Name = "Lamp2" } };
        // GetNodesInGroup searches the whole tree under the root, so these lamps are found as
        // siblings of the other nodes.
        foreach (var lamp in lamps) lamp.AddToGroup("lights_main");
        var room = new NewLight { Name = "Room" }.With(new PointLight2D { Name = "Light", Enabled = false });
        room.Set("Manager", days);
        var ending = new AnimationPlayer { Name = "AnimationPlayer" };
        // Finishing this player, for example with "finish Final/AnimationPlayer", calls
        // DayManager's GetScenePlay by name through reflection.
        ending.AnimationFinished += _ => days.Call("GetScenePlay");
        var final = new final { Name = "Final" }.With(ending);
        final.Set("Manager", days);
        final.Set("animationPlayer", ending);
        // Each frame processes these children in this order. On entry each subtree is readied
        // before its parent, so DayManager is readied first and World last.
        return new Node2D { Name = "World" }.With(days, player, DoorBody<Door>("Door"), lockedDoor, bed, panel, lamps[0], lamps[1], room, final);
    }
}
