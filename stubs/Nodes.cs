// Stand-in for the Godot engine's C# API, not the engine: the node classes the scripts use. They draw,
// play and simulate nothing; they keep the state that the scripts and the host set.
using System;

namespace Godot;

public class CanvasItem : Node
{
    public bool Visible = true;
    public int ZIndex;
}

public class Node2D : CanvasItem
{
    public Vector2 Position;
}

public class Control : CanvasItem
{
    public event Action MouseEntered, MouseExited;
}

public class TextureRect : Control { }

public class CenterContainer : Control { }

public class Panel : Control { }

public class BaseButton : Control
{
    bool _pressed;
    public event Action Pressed;
    public event Action<bool> Toggled;

    public bool ButtonPressed
    {
        get => _pressed;
        // In this stub the setter always stores the value and raises Toggled, even when the state
        // does not change. Godot changes the state only in toggle mode and emits toggled only on a
        // real change.
        set
        {
            _pressed = value;
            EmitSignal(nameof(Toggled), value);
        }
    }

    public void SetPressedNoSignal(bool pressed) => _pressed = pressed;
}

public class Button : BaseButton
{
    public Texture2D Icon;
    public string Text = "";
}

public class CheckBox : Button { }

public class Range : Control
{
    double _value;
    public event Action<double> ValueChanged;

    public double Value
    {
        get => _value;
        // In this stub any value is stored as given, with no clamping to a minimum or maximum, and
        // ValueChanged fires even when the value is unchanged. Godot's Range clamps the value and
        // emits only on a change.
        set
        {
            _value = value;
            EmitSignal(nameof(ValueChanged), value);
        }
    }

    public void SetValueNoSignal(double value) => _value = value;
}

public class HSlider : Range { }

/// <summary>A blank texture; its name tells its role.</summary>
public class Texture2D : GodotObject
{
    public string ResourceName;
    public override string ToString() => ResourceName;
}

public class Sprite2D : Node2D
{
    public Texture2D Texture;
}

public class AnimatedSprite2D : Node2D
{
    public string Animation = "default";
    bool _playing;

    public void Play(string name)
    {
        Animation = name;
        _playing = true;
    }

    public void Stop() => _playing = false;
    public bool IsPlaying() => _playing;
}

public class AnimationPlayer : Node
{
    public string CurrentAnimation = "";
    public event Action<string> AnimationFinished;
    public void Play(string name) => CurrentAnimation = name;
    public void Stop() => CurrentAnimation = "";
}

public class Light2D : Node2D
{
    public bool Enabled = true;
    public float Energy = 1;
}

public class PointLight2D : Light2D { }

public class AudioStreamPlayer2D : Node2D
{
    public bool Playing, Autoplay;
    public void Play() => Playing = true;
    public void Stop() => Playing = false;
}

public class Camera2D : Node2D
{
    public Vector2 Zoom = new(1, 1);
}

public class Area2D : Node2D
{
    public event Action<Node2D> BodyEntered, BodyExited;
}

public class StaticBody2D : Node2D { }

/// <summary>MoveAndSlide moves by Velocity over the physics step; nothing collides.</summary>
public class CharacterBody2D : Node2D
{
    public Vector2 Velocity;

    public bool MoveAndSlide()
    {
        Position += Velocity * (float)SceneTree.Instance.PhysicsDelta;
        return false;
    }
}

public class CollisionShape2D : Node2D
{
    public bool Disabled;

    public static class PropertyName
    {
        public const string Disabled = nameof(Disabled);
    }
}

public class InputEvent : GodotObject { }

public class InputEventMouseButton : InputEvent
{
    public bool Pressed;
    public MouseButton ButtonIndex;
}

public enum MouseButton { WheelUp = 4, WheelDown = 5 }
