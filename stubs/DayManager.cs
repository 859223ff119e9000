// Stand-in for what Godot's source generator writes for DayManager's [Signal]: the DayChanged event
// and its SignalName. The real build (Game.csproj) gets these from the generator.
using Godot;

public partial class DayManager
{
    public event DayChangedEventHandler DayChanged;

    public static class SignalName
    {
        public const string DayChanged = nameof(DayChanged);
    }
}
