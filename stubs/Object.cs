// Stand-in for the Godot engine's C# API, not the engine: the object model. Signals are C# events
// raised by name, ToSignal waits for one, and Set, Get and Call reach members by name, private ones
// too, as the engine does when it applies a scene's exported values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Godot;

public class GodotObject
{
    const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    readonly Dictionary<string, List<SignalAwaiter>> _awaiters = new();

    T Find<T>(Func<Type, T> lookup) where T : MemberInfo
    {
        for (var type = GetType(); type != null; type = type.BaseType)
            if (lookup(type) is { } member) return member;
        return null;
    }

    /// <summary>
    /// Here an unknown name makes Set and Get throw ArgumentException. Godot's Set ignores an
    /// unknown property, and its Get returns null.
    /// </summary>
    MemberInfo Member(string name) => Find<MemberInfo>(t => (MemberInfo)t.GetField(name, Declared) ?? t.GetProperty(name, Declared))
        ?? throw new ArgumentException($"{GetType().Name} has no property {name}");

    MethodInfo Method(string name) => Find(t => t.GetMethods(Declared).FirstOrDefault(m => m.Name == name));

    static object[] Arguments(MethodInfo method, Variant[] args) =>
        method.GetParameters().Select((p, i) => args[i].As(p.ParameterType)).ToArray();

    public void Set(string property, Variant value)
    {
        switch (Member(property))
        {
            case FieldInfo field: field.SetValue(this, value.As(field.FieldType)); break;
            case PropertyInfo info: info.SetValue(this, value.As(info.PropertyType)); break;
        }
    }

    public Variant Get(string property) => Variant.From(Member(property) switch
    {
        FieldInfo field => field.GetValue(this),
        PropertyInfo info => info.GetValue(this),
        _ => null,
    });

    public bool HasMethod(string method) => Method(method) != null;

    public Variant Call(string method, params Variant[] args)
    {
        var info = Method(method) ?? throw new ArgumentException($"{GetType().Name} has no method {method}");
        return Variant.From(info.Invoke(this, Arguments(info, args)));
    }

    public void SetDeferred(string property, Variant value) => SceneTree.Instance.Defer(() => Set(property, value));

    /// <summary>
    /// This stub returns Error.Ok even for a signal the type does not declare, whereas Godot
    /// reports an error.
    /// </summary>
    public Error EmitSignal(string signal, params Variant[] args)
    {
        if (Find(t => t.GetField(signal, Declared))?.GetValue(this) is Delegate handlers)
        {
            try { handlers.DynamicInvoke(Arguments(handlers.GetType().GetMethod("Invoke"), args)); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(e.InnerException); }
        }
        if (_awaiters.Remove(signal, out var waiting))
            foreach (var awaiter in waiting) awaiter.Resume(args);
        return Error.Ok;
    }

    public SignalAwaiter ToSignal(GodotObject source, string signal)
    {
        var awaiter = new SignalAwaiter();
        if (!source._awaiters.TryGetValue(signal, out var waiting)) source._awaiters[signal] = waiting = new();
        waiting.Add(awaiter);
        return awaiter;
    }
}

public class SignalAwaiter : INotifyCompletion
{
    Action _continuation;
    Variant[] _result;
    public SignalAwaiter GetAwaiter() => this;
    public bool IsCompleted => _result != null;
    public void OnCompleted(Action continuation) => _continuation = continuation;
    public Variant[] GetResult() => _result;

    internal void Resume(Variant[] result)
    {
        _result = result;
        _continuation?.Invoke();
    }
}

public readonly struct Variant
{
    public object Obj { get; }
    Variant(object obj) => Obj = obj;
    public static Variant From<T>(T from) => new(from);
    public static implicit operator Variant(bool from) => new(from);
    public static implicit operator Variant(int from) => new(from);
    public static implicit operator Variant(float from) => new(from);
    public static implicit operator Variant(double from) => new(from);
    public static implicit operator Variant(string from) => new(from);
    public static implicit operator Variant(GodotObject from) => new(from);
    public static explicit operator bool(Variant from) => Convert.ToBoolean(from.Obj, CultureInfo.InvariantCulture);
    public static explicit operator float(Variant from) => Convert.ToSingle(from.Obj, CultureInfo.InvariantCulture);
    public static explicit operator string(Variant from) => Convert.ToString(from.Obj, CultureInfo.InvariantCulture);
    public override string ToString() => (string)this;

    internal object As(Type type) => Obj == null || type.IsInstanceOfType(Obj) ? Obj
        : type.IsEnum ? Enum.ToObject(type, Obj) : Convert.ChangeType(Obj, type, CultureInfo.InvariantCulture);
}

public enum Error { Ok, FileNotFound = 7 }

public class ExportAttribute : Attribute { }

public class SignalAttribute : Attribute { }
