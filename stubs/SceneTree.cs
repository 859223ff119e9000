// Stand-in for the Godot engine's C# API, not the engine: Node and the SceneTree that the host steps
// frame by frame. Scenes are not loaded from files: the host registers a builder for each res://
// path, and ChangeSceneToFile swaps in what that builder makes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot;

public class Node : GodotObject
{
    readonly List<Node> _children = new();
    readonly HashSet<string> _groups = new();
    public string Name;

    public Node() => Name = GetType().Name;

    public virtual void _Ready() { }
    public virtual void _Process(double delta) { }
    public virtual void _PhysicsProcess(double delta) { }
    public virtual void _UnhandledInput(InputEvent @event) { }

    public void AddChild(Node node) => _children.Add(node);
    public void RemoveChild(Node node) => _children.Remove(node);
    public List<Node> GetChildren() => new(_children);
    public void AddToGroup(string group) => _groups.Add(group);
    public bool IsInGroup(string group) => _groups.Contains(group);
    public SceneTree GetTree() => SceneTree.Instance;
    public Window GetWindow() => SceneTree.Instance.Root;

    /// <summary>Follows a path of child names, "A/B/C"; "." is the node itself.</summary>
    public T GetNode<T>(string path) where T : class
    {
        var node = this;
        foreach (var name in path.Split('/').Where(n => n != "."))
            node = node._children.Find(c => c.Name == name) ?? throw new ArgumentException($"{Name} has no node {path}");
        return (T)(object)node;
    }

    internal IEnumerable<Node> Subtree() => _children.SelectMany(c => c.Subtree()).Prepend(this);
}

public class Window : Node
{
    public Vector2I MinSize;
}

public class SceneTree : GodotObject
{
    internal static SceneTree Instance;

    /// <summary>The host's builders of the scenes, by res:// path.</summary>
    public static readonly Dictionary<string, Func<Node>> Scenes = new();

    readonly List<SceneTreeTimer> _timers = new();
    readonly List<Action> _deferred = new();
    string _nextScene;
    internal double PhysicsDelta;

    public Window Root { get; } = new() { Name = "root" };
    public Node CurrentScene { get; private set; }
    public bool QuitRequested { get; private set; }

    public SceneTree()
    {
        Instance = this;
        AudioServer.Load();
    }

    public Error ChangeSceneToFile(string path)
    {
        GD.Print($"change scene: {path}");
        _nextScene = path;
        return Error.Ok;
    }

    public void Quit()
    {
        GD.Print("quit");
        QuitRequested = true;
    }

    public List<Node> GetNodesInGroup(string group) => Root.Subtree().Where(n => n.IsInGroup(group)).ToList();

    public SceneTreeTimer CreateTimer(double timeSec)
    {
        var timer = new SceneTreeTimer { TimeLeft = timeSec };
        _timers.Add(timer);
        return timer;
    }

    internal void Defer(Action action) => _deferred.Add(action);

    /// <summary>
    /// One frame: _PhysicsProcess, then _Process, on every node; then timers, deferred sets and a
    /// pending scene change.
    /// </summary>
    public void Frame(double delta)
    {
        PhysicsDelta = delta;
        var nodes = Root.Subtree().ToList();
        nodes.ForEach(n => n._PhysicsProcess(delta));
        nodes.ForEach(n => n._Process(delta));
        nodes.OfType<Timer>().ToList().ForEach(t => t.Tick(delta));
        foreach (var timer in _timers.ToList())
        {
            if ((timer.TimeLeft -= delta) > 0) continue;
            _timers.Remove(timer);
            timer.EmitSignal(SceneTreeTimer.SignalName.Timeout);
        }
        var deferred = _deferred.ToList();
        _deferred.Clear();
        deferred.ForEach(set => set());
        Input.EndFrame();
        if (_nextScene == null) return;
        if (CurrentScene != null) Root.RemoveChild(CurrentScene);
        CurrentScene = Scenes[_nextScene]();
        _nextScene = null;
        Root.AddChild(CurrentScene);
        Enter(CurrentScene);
    }

    static void Enter(Node node)
    {
        node.GetChildren().ForEach(Enter);
        if (node is Timer { Autostart: true } timer) timer.Start();
        if (node is AudioStreamPlayer2D { Autoplay: true } player) player.Play();
        node._Ready();
    }
}

public class SceneTreeTimer : GodotObject
{
    public double TimeLeft;

    public static class SignalName
    {
        public const string Timeout = "Timeout";
    }
}

public class Timer : Node
{
    public double WaitTime = 1;
    public bool OneShot, Autostart;
    public double TimeLeft { get; private set; }
    bool _stopped = true;
    public event Action Timeout;

    public void Start(double timeSec = -1)
    {
        if (timeSec > 0) WaitTime = timeSec;
        TimeLeft = WaitTime;
        _stopped = false;
    }

    public void Stop()
    {
        _stopped = true;
        TimeLeft = 0;
    }

    public bool IsStopped() => _stopped;

    /// <summary>A repeating timer restarts after its handlers ran, so a WaitTime they set counts at once.</summary>
    internal void Tick(double delta)
    {
        if (_stopped || (TimeLeft -= delta) > 0) return;
        if (OneShot) Stop();
        EmitSignal(nameof(Timeout));
        if (!_stopped && TimeLeft <= 0) TimeLeft = WaitTime;
    }
}
